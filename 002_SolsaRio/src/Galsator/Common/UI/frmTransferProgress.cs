/*
 * Runs a progress window alongside a loop that holds the UI thread: construct it before the loop,
 * call update once per item, then call close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galsator.Common.UI
{
    /// <summary>
    /// Progress window for a loop that runs on the UI thread: it shows itself when created, and
    /// each update names the current item, advances by the step and repaints at once.
    /// </summary>
    public class frmTransferProgress : Form
    {
        private int step;

        private Label lblItem;
        private ProgressBar progressBar;

        public frmTransferProgress(string caption, FormStartPosition position, int stepPercent)
        {
            InitializeComponent();
            Text = caption;
            StartPosition = position;
            step = stepPercent;
            Show();
            // Refresh paints the window now, because the busy loop leaves no chance for queued
            // paint messages to be handled.
            Refresh();
        }

        public void update(string itemName)
        {
            lblItem.Text = itemName;
            // The value is clamped, because setting ProgressBar.Value above Maximum (100 by
            // default) throws; a step of 30 gives 30, 60, 90 and then 100 on the fourth call.
            progressBar.Value = Math.Min(progressBar.Maximum, progressBar.Value + step);
            Refresh();
        }

        public void close()
        {
            Close();
        }

        private void InitializeComponent()
        {
            lblItem = new Label();
            progressBar = new ProgressBar();
            SuspendLayout();
            // 
            // lblItem
            // 
            lblItem.AutoEllipsis = true;
            lblItem.Location = new Point(12, 12);
            lblItem.Name = "lblItem";
            lblItem.Size = new Size(360, 18);
            lblItem.TabIndex = 0;
            // 
            // progressBar
            // 
            progressBar.Location = new Point(12, 36);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(360, 20);
            progressBar.TabIndex = 1;
            // 
            // frmTransferProgress
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(384, 68);
            ControlBox = false;
            Controls.Add(lblItem);
            Controls.Add(progressBar);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "frmTransferProgress";
            ShowInTaskbar = false;
            TopMost = true;
            ResumeLayout(false);
        }
    }
}
