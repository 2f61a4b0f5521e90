/*
 * A borderless pop-up that collects filter text for projects, tasks or appointments and start and
 * due dates, and hands them back through public properties. Each box shows a gray bracketed hint
 * until it gets focus, and gets the hint back when left empty. The Filter button turns hints and
 * partly typed dates into empty strings and sets applyFilter. The close button and losing
 * activation instead clear every value and leave applyFilter false. A caller name of
 * "Appointments" relabels the dialog and hides the due date.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaRio
{
    public class FilterDialog : Form
    {
        /// <summary>
        /// The caller reads these properties after the dialog closes; an empty string means no
        /// criterion was given for that field.
        /// </summary>
        public string projectName { get; set; }
        public string taskName { get; set; }
        public string startDate { get; set; }
        public string dueDate { get; set; }
        /// <summary>
        /// True only after the Filter button ran.
        /// </summary>
        public bool applyFilter { get; set; }

        /// <summary>
        /// Compared with "Appointments" in Load and in txtTaskName_Leave; any other value keeps the
        /// task wording.
        /// </summary>
        private string callerName;
        private Panel panel1;
        private Label lblMain;
        private Button cbFilter;
        private CheckBox cbActive;
        private TextBox txtProjectName;
        private Microsoft.VisualBasic.PowerPacks.ShapeContainer shapeContainer1;
        private Microsoft.VisualBasic.PowerPacks.LineShape lineShape1;
        private MaskedTextBox txtDueDate;
        private MaskedTextBox txtStartDate;
        private Label label3;
        private TextBox txtTaskName;
        private Button closeButton;

        // Hints
        private const string PROJECT_NAME_HINT = "[Project Name]";
        /// <summary>
        /// Every hint starts with "[", which is how cbFilter_Click tells an untouched box from
        /// typed text; real input beginning with "[" is also read as empty.
        /// </summary>
        private const string TASK_NAME_HINT = "[Task Description]";
        private const string APPOINTMENT_NAME_HINT = "[Appointment Description]";
        private const string START_DATE_HINT = "[Start Date MM/dd/yyyy]";
        private const string DUE_DATE_HINT = "[Due Date MM/dd/yyyy]";
        private System.ComponentModel.IContainer components = null;


        public FilterDialog(string callerName)
        {
            InitializeComponent();
            this.callerName = callerName;
        }

        /// <summary>
        /// Losing focus counts as a cancel: values are cleared and applyFilter is false, as with
        /// the close button. The dialog also loses focus as it closes, which is no cancel.
        /// </summary>
        private void FilterDialog_Leave(object sender, EventArgs e)
        {
            if (DialogResult != DialogResult.None) return;
            projectName = string.Empty;
            taskName = string.Empty;
            startDate = string.Empty;
            dueDate = string.Empty;
            applyFilter = false;
            Close();
        }

        private void FilterDialog_Load(object sender, EventArgs e)
        {
            // Replace edits the designer text, so "Filter Tasks" becomes "Filter Appointments".
            // The due date box stays hidden with its hint, so dueDate comes back empty.
            if (callerName == "Appointments")
            {
                lblMain.Text = lblMain.Text.Replace("Tasks", "Appointments");
                cbActive.Text = cbActive.Text.Replace("Tasks", "Appointments");
                txtTaskName.Text = APPOINTMENT_NAME_HINT;
                txtDueDate.Visible = false;
            }
        }

        private void cbFilter_Click(object sender, EventArgs e)
        {
            // A box still showing "[Project Name]" yields "".
            projectName = txtProjectName.Text.StartsWith("[") ? "" : txtProjectName.Text;
            taskName = txtTaskName.Text.StartsWith("[") ? "" : txtTaskName.Text;
            // A partly typed masked date counts as empty, as on leaving its box (Enter clicks
            // Filter without leaving it).
            startDate = txtStartDate.Text.StartsWith("[") || (txtStartDate.Mask.Length > 0 && !txtStartDate.MaskFull) ? "" : txtStartDate.Text;
            dueDate = txtDueDate.Text.StartsWith("[") || (txtDueDate.Mask.Length > 0 && !txtDueDate.MaskFull) ? "" : txtDueDate.Text;
            applyFilter = true;
            Close();
        }

        private void txtProjectName_Enter(object sender, EventArgs e)
        {
            if (txtProjectName.Text == PROJECT_NAME_HINT)
            {
                txtProjectName.Text = "";
                txtProjectName.ForeColor = Color.Black;
            }
        }

        private void txtProjectName_Leave(object sender, EventArgs e)
        {
            if (txtProjectName.Text == "")
            {
                txtProjectName.Text = PROJECT_NAME_HINT;
                txtProjectName.ForeColor = Color.Gray;
            }
        }

        private void txtStartDate_Enter(object sender, EventArgs e)
        {
            if (txtStartDate.Text == START_DATE_HINT)
            {
                txtStartDate.Text = "";
                txtStartDate.ForeColor = Color.Black;
                // The mask is set only after the hint is cleared, because the hint text does not
                // fit "##/##/####". ResetText then leaves just the mask prompt for typing.
                txtStartDate.Mask = "##/##/####";
                txtStartDate.ResetText();
            }
        }

        private void txtStartDate_Leave(object sender, EventArgs e)
        {
            // A partial entry such as "12/3_/____" is not MaskFull, so it is thrown away and the
            // hint returns.
            if (txtStartDate.Text == "" || (txtStartDate.Mask.Length > 0 && !txtStartDate.MaskFull))
            {
                // The mask must be removed before the hint is written, or the masked box would not
                // hold the hint text.
                txtStartDate.Mask = "";
                txtStartDate.Text = START_DATE_HINT;
                txtStartDate.ForeColor = Color.Gray;
            }
        }

        private void txtDueDate_Enter(object sender, EventArgs e)
        {
            if (txtDueDate.Text == DUE_DATE_HINT)
            {
                txtDueDate.Text = "";
                txtDueDate.ForeColor = Color.Black;
                txtDueDate.Mask = "##/##/####";
                txtDueDate.ResetText();
            }
        }

        private void txtDueDate_Leave(object sender, EventArgs e)
        {
            if (txtDueDate.Text == "" || (txtDueDate.Mask.Length > 0 && !txtDueDate.MaskFull))
            {
                txtDueDate.Mask = "";
                txtDueDate.Text = DUE_DATE_HINT;
                txtDueDate.ForeColor = Color.Gray;
            }
        }

        private void txtTaskName_Enter(object sender, EventArgs e)
        {
            // Either hint may be showing, depending on which caller opened the dialog.
            if (txtTaskName.Text == TASK_NAME_HINT || txtTaskName.Text == APPOINTMENT_NAME_HINT)
            {
                txtTaskName.Text = "";
                txtTaskName.ForeColor = Color.Black;
            }
        }

        private void txtTaskName_Leave(object sender, EventArgs e)
        {
            if (txtTaskName.Text == "")
            {
                txtTaskName.Text = callerName == "Appointments" ? APPOINTMENT_NAME_HINT : TASK_NAME_HINT;
                txtTaskName.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// Clears the same way as the deactivation handler, but without its DialogResult check.
        /// </summary>
        private void closeButton_Click(object sender, EventArgs e)
        {
            projectName = string.Empty;
            taskName = string.Empty;
            startDate = string.Empty;
            dueDate = string.Empty;
            applyFilter = false;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton makes Enter run cbFilter_Click. Deactivate is wired to FilterDialog_Leave,
        /// so clicking outside the dialog counts as a cancel. Every input box starts gray with its
        /// hint text.
        /// </summary>
        private void InitializeComponent()
        {
            panel1 = new Panel();
            closeButton = new Button();
            txtTaskName = new TextBox();
            txtDueDate = new MaskedTextBox();
            txtStartDate = new MaskedTextBox();
            label3 = new Label();
            txtProjectName = new TextBox();
            lblMain = new Label();
            cbFilter = new Button();
            cbActive = new CheckBox();
            shapeContainer1 = new Microsoft.VisualBasic.PowerPacks.ShapeContainer();
            lineShape1 = new Microsoft.VisualBasic.PowerPacks.LineShape();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.BackColor = Color.White;
            panel1.Controls.Add(closeButton);
            panel1.Controls.Add(txtTaskName);
            panel1.Controls.Add(txtDueDate);
            panel1.Controls.Add(txtStartDate);
            panel1.Controls.Add(label3);
            panel1.Controls.Add(txtProjectName);
            panel1.Controls.Add(lblMain);
            panel1.Controls.Add(cbFilter);
            panel1.Controls.Add(cbActive);
            panel1.Controls.Add(shapeContainer1);
            panel1.Location = new Point(1, 1);
            panel1.Name = "panel1";
            panel1.Size = new Size(347, 257);
            panel1.TabIndex = 0;
            // 
            // closeButton
            // 
            closeButton.BackgroundImage = Properties.Resources.close_new;
            closeButton.FlatStyle = FlatStyle.Flat;
            closeButton.Image = Properties.Resources.close_new;
            closeButton.Location = new Point(328, 5);
            closeButton.Name = "closeButton";
            closeButton.Size = new Size(13, 14);
            closeButton.TabIndex = 10;
            closeButton.UseVisualStyleBackColor = true;
            closeButton.Click += closeButton_Click;
            // 
            // txtTaskName
            // 
            txtTaskName.ForeColor = Color.Gray;
            txtTaskName.Location = new Point(14, 122);
            txtTaskName.Name = "txtTaskName";
            txtTaskName.Size = new Size(317, 20);
            txtTaskName.TabIndex = 3;
            txtTaskName.Text = TASK_NAME_HINT;
            txtTaskName.Enter += txtTaskName_Enter;
            txtTaskName.Leave += txtTaskName_Leave;
            // 
            // txtDueDate
            // 
            txtDueDate.ForeColor = Color.Gray;
            txtDueDate.Location = new Point(175, 149);
            txtDueDate.Name = "txtDueDate";
            txtDueDate.Size = new Size(156, 20);
            txtDueDate.TabIndex = 5;
            txtDueDate.Text = DUE_DATE_HINT;
            txtDueDate.Enter += txtDueDate_Enter;
            txtDueDate.Leave += txtDueDate_Leave;
            // 
            // txtStartDate
            // 
            txtStartDate.ForeColor = Color.Gray;
            txtStartDate.Location = new Point(14, 149);
            txtStartDate.Name = "txtStartDate";
            txtStartDate.Size = new Size(156, 20);
            txtStartDate.TabIndex = 4;
            txtStartDate.Text = START_DATE_HINT;
            txtStartDate.Enter += txtStartDate_Enter;
            txtStartDate.Leave += txtStartDate_Leave;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new Font("Calibri", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label3.Location = new Point(11, 74);
            label3.Name = "label3";
            label3.Size = new Size(59, 14);
            label3.TabIndex = 0;
            label3.Text = "Advanced";
            // 
            // txtProjectName
            // 
            txtProjectName.ForeColor = Color.Gray;
            txtProjectName.Location = new Point(14, 96);
            txtProjectName.Name = "txtProjectName";
            txtProjectName.Size = new Size(317, 20);
            txtProjectName.TabIndex = 2;
            txtProjectName.Text = PROJECT_NAME_HINT;
            txtProjectName.Enter += txtProjectName_Enter;
            txtProjectName.Leave += txtProjectName_Leave;
            // 
            // lblMain
            // 
            lblMain.AutoSize = true;
            lblMain.Font = new Font("Calibri", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblMain.ForeColor = Color.SteelBlue;
            lblMain.Location = new Point(7, 10);
            lblMain.Name = "lblMain";
            lblMain.Size = new Size(124, 29);
            lblMain.TabIndex = 2;
            lblMain.Text = "Filter Tasks";
            // 
            // cbFilter
            // 
            cbFilter.FlatStyle = FlatStyle.Popup;
            cbFilter.Font = new Font("Calibri", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cbFilter.Location = new Point(136, 223);
            cbFilter.Name = "cbFilter";
            cbFilter.Size = new Size(75, 23);
            cbFilter.TabIndex = 5;
            cbFilter.Text = "Filter";
            cbFilter.UseVisualStyleBackColor = true;
            cbFilter.Click += cbFilter_Click;
            // 
            // cbActive
            // 
            cbActive.AutoSize = true;
            cbActive.Checked = true;
            cbActive.CheckState = CheckState.Checked;
            cbActive.Enabled = false;
            cbActive.Font = new Font("Calibri", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cbActive.Location = new Point(14, 48);
            cbActive.Name = "cbActive";
            cbActive.Size = new Size(190, 19);
            cbActive.TabIndex = 1;
            cbActive.Text = "Show only Projects with Tasks";
            cbActive.UseVisualStyleBackColor = true;
            // 
            // shapeContainer1
            // 
            shapeContainer1.Location = new Point(0, 0);
            shapeContainer1.Margin = new Padding(0);
            shapeContainer1.Name = "shapeContainer1";
            shapeContainer1.Shapes.AddRange(new Microsoft.VisualBasic.PowerPacks.Shape[] { lineShape1 });
            shapeContainer1.Size = new Size(347, 257);
            shapeContainer1.TabIndex = 4;
            shapeContainer1.TabStop = false;
            // 
            // lineShape1
            // 
            lineShape1.Name = "lineShape1";
            lineShape1.X1 = 77;
            lineShape1.X2 = 327;
            lineShape1.Y1 = 81;
            lineShape1.Y2 = 81;
            // 
            // FilterDialog
            // 
            AcceptButton = cbFilter;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.SteelBlue;
            ClientSize = new Size(349, 259);
            ControlBox = false;
            Controls.Add(panel1);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FilterDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.Manual;
            Text = "FilterDialog";
            Load += FilterDialog_Load;
            Deactivate += FilterDialog_Leave;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
