/*
 * Shows a fixed, borderless yellow note with one red message. The caller places it, since
 * StartPosition is Manual.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Galsator.Common.UI
{
    /// <summary>
    /// Borderless note that follows the cursor while a document too large to drag is dragged.
    /// </summary>
    public class frmWarning : Form
    {
        private Label lblWarning;

        public frmWarning()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning true shows the note without taking focus from the window that is active.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        private void InitializeComponent()
        {
            lblWarning = new Label();
            SuspendLayout();
            // 
            // lblWarning
            // 
            lblWarning.Dock = DockStyle.Fill;
            lblWarning.ForeColor = Color.DarkRed;
            lblWarning.Name = "lblWarning";
            lblWarning.TabIndex = 0;
            lblWarning.Text = "This file is too large to drag and drop.";
            lblWarning.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // frmWarning
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.LightYellow;
            ClientSize = new Size(230, 30);
            Controls.Add(lblWarning);
            FormBorderStyle = FormBorderStyle.None;
            Name = "frmWarning";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            ResumeLayout(false);
        }
    }
}
