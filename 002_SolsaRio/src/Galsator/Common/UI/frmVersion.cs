/*
 * Collects a version name and notes for new contents of an existing file and sends them through
 * IOfficeService. The caller passes the service, the target FileObject and the bytes. Check In or
 * Enter runs a check-out followed by a check-in for the same file, then closes with OK. Cancel or
 * Escape closes the form without any server call.
 */
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galsator.Common.UI
{
    /// <summary>
    /// Uploads dropped contents as a new version of an existing document: the document is checked
    /// out, then checked in with the contents, the version name and the notes.
    /// </summary>
    public class frmVersion : Form
    {
        private IOfficeService officeService;
        private FileObject existingFile;
        private byte[] contents;

        private Label lblVersionName;
        private TextBox txtVersionName;
        private Label lblNotes;
        private TextBox txtNotes;
        private Button cbCheckIn;
        private Button cbCancel;

        public frmVersion(IOfficeService officeService, FileObject existingFile, byte[] contents)
        {
            this.officeService = officeService;
            this.existingFile = existingFile;
            this.contents = contents;
            InitializeComponent();
            Text = SolsaRio.Properties.Resources.CheckInKey + " - " + existingFile.Name;
        }

        private void cbCheckIn_Click(object sender, EventArgs e)
        {
            // Check-out always comes before check-in here; if either call throws, the line that
            // sets DialogResult is not reached.
            officeService.CheckOut(existingFile);
            officeService.CheckIn(new FileCheckIn
            {
                Content = new FileContent { FileId = existingFile.Id, Content = contents },
                VersionName = txtVersionName.Text,
                Notes = txtNotes.Text
            });
            // When the form is shown with ShowDialog, setting DialogResult closes it and returns
            // OK to the caller.
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            lblVersionName = new Label();
            txtVersionName = new TextBox();
            lblNotes = new Label();
            txtNotes = new TextBox();
            cbCheckIn = new Button();
            cbCancel = new Button();
            SuspendLayout();
            // 
            // lblVersionName
            // 
            lblVersionName.AutoSize = true;
            lblVersionName.Location = new Point(12, 15);
            lblVersionName.Name = "lblVersionName";
            lblVersionName.Text = SolsaRio.Properties.Resources.VersionNameKey;
            // 
            // txtVersionName
            // 
            txtVersionName.Location = new Point(100, 12);
            txtVersionName.Name = "txtVersionName";
            txtVersionName.Size = new Size(272, 20);
            txtVersionName.TabIndex = 0;
            // 
            // lblNotes
            // 
            lblNotes.AutoSize = true;
            lblNotes.Location = new Point(12, 41);
            lblNotes.Name = "lblNotes";
            lblNotes.Text = SolsaRio.Properties.Resources.NotesKey;
            // 
            // txtNotes
            // 
            txtNotes.Location = new Point(100, 38);
            txtNotes.Multiline = true;
            txtNotes.Name = "txtNotes";
            txtNotes.Size = new Size(272, 80);
            txtNotes.TabIndex = 1;
            // 
            // cbCheckIn
            // 
            cbCheckIn.Location = new Point(216, 128);
            cbCheckIn.Name = "cbCheckIn";
            cbCheckIn.Size = new Size(75, 23);
            cbCheckIn.TabIndex = 2;
            cbCheckIn.Text = SolsaRio.Properties.Resources.CheckInKey;
            cbCheckIn.Click += cbCheckIn_Click;
            // 
            // cbCancel
            // 
            cbCancel.DialogResult = DialogResult.Cancel;
            cbCancel.Location = new Point(297, 128);
            cbCancel.Name = "cbCancel";
            cbCancel.Size = new Size(75, 23);
            cbCancel.TabIndex = 3;
            cbCancel.Text = SolsaRio.Properties.Resources.CancelKey;
            // 
            // frmVersion
            // 
            AcceptButton = cbCheckIn;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cbCancel;
            ClientSize = new Size(384, 163);
            Controls.Add(lblVersionName);
            Controls.Add(txtVersionName);
            Controls.Add(lblNotes);
            Controls.Add(txtNotes);
            Controls.Add(cbCheckIn);
            Controls.Add(cbCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmVersion";
            ShowIcon = false;
            ShowInTaskbar = false;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
