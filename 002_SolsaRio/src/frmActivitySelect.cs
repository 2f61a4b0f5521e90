/*
 * Lists the server's task activities and reports the user's pick through two public fields, which
 * the caller reads after the form closes. isCancelled starts true and becomes false only when an
 * item is taken by a click or by Enter. Escape, or closing the window, leaves newSelection unset.
 */
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaRio
{
    /// <summary>
    /// Chooses a task activity among the server's activities; the previous one starts selected.
    /// </summary>
    public class frmActivitySelect : Form
    {
        public bool isCancelled = true;
        public Activity newSelection;

        private ListBox lstActivities;

        public frmActivitySelect(Activity previous, IOfficeService officeService)
        {
            InitializeComponent();
            foreach (Activity activity in officeService.GetTaskActivities())
            {
                lstActivities.Items.Add(activity);
                // The previous activity is matched by Id rather than by reference. When previous
                // is null, nothing starts selected; when several activities share the Id, the last
                // one stays selected.
                if (previous != null && previous.Id == activity.Id)
                {
                    lstActivities.SelectedItem = activity;
                }
            }
        }

        /// <summary>
        /// A click or Enter takes the selected activity; Escape closes without a choice.
        /// </summary>
        private void lstActivities_Click(object sender, EventArgs e)
        {
            // A click with nothing selected is ignored, so the form stays open and isCancelled
            // stays true.
            if (lstActivities.SelectedItem == null)
            {
                return;
            }
            newSelection = (Activity)lstActivities.SelectedItem;
            isCancelled = false;
            Close();
        }

        private void lstActivities_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                lstActivities_Click(sender, e);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        private void InitializeComponent()
        {
            lstActivities = new ListBox();
            SuspendLayout();
            // 
            // lstActivities
            // 
            lstActivities.DisplayMember = "Description";
            lstActivities.Dock = DockStyle.Fill;
            lstActivities.Name = "lstActivities";
            lstActivities.TabIndex = 0;
            lstActivities.Click += lstActivities_Click;
            lstActivities.KeyDown += lstActivities_KeyDown;
            // 
            // frmActivitySelect
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(260, 186);
            Controls.Add(lstActivities);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Name = "frmActivitySelect";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Activity";
            ResumeLayout(false);
        }
    }
}
