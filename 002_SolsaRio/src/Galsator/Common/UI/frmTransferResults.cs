/*
 * Shows a read-only report of a transfer batch. The constructor turns each
 * FileTransferManager.FileTransferResult into one row of file name and outcome text. The Close
 * button is both the accept and the cancel button, so Enter and Escape also dismiss the form with
 * OK.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Galsator.Common.Utility;

namespace Galsator.Common.UI
{
    /// <summary>
    /// Lists each file of a finished transfer batch with its outcome; failures give the reason.
    /// </summary>
    public class frmTransferResults : Form
    {
        private ListView lvResults;
        private ColumnHeader colFile;
        private ColumnHeader colResult;
        private Button btnClose;

        public frmTransferResults(List<FileTransferManager.FileTransferResult> results)
        {
            InitializeComponent();
            foreach (FileTransferManager.FileTransferResult result in results)
            {
                ListViewItem item = new ListViewItem(new string[] { result.fileName, result.success ? "Transferred" : "Failed: " + result.message });
                // Failed rows are drawn in dark red, while successful rows keep the system window
                // text colour.
                item.ForeColor = result.success ? SystemColors.WindowText : Color.DarkRed;
                lvResults.Items.Add(item);
            }
        }

        private void InitializeComponent()
        {
            lvResults = new ListView();
            colFile = new ColumnHeader();
            colResult = new ColumnHeader();
            btnClose = new Button();
            SuspendLayout();
            // 
            // lvResults
            // 
            lvResults.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvResults.Columns.AddRange(new ColumnHeader[] { colFile, colResult });
            lvResults.FullRowSelect = true;
            lvResults.Location = new Point(12, 12);
            lvResults.Name = "lvResults";
            lvResults.Size = new Size(560, 250);
            lvResults.TabIndex = 0;
            lvResults.UseCompatibleStateImageBehavior = false;
            lvResults.View = View.Details;
            // 
            // colFile
            // 
            colFile.Text = "File";
            colFile.Width = 220;
            // 
            // colResult
            // 
            colResult.Text = "Result";
            colResult.Width = 330;
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.DialogResult = DialogResult.OK;
            btnClose.Location = new Point(497, 270);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(75, 23);
            btnClose.TabIndex = 1;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            // 
            // frmTransferResults
            // 
            AcceptButton = btnClose;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnClose;
            ClientSize = new Size(584, 305);
            Controls.Add(lvResults);
            Controls.Add(btnClose);
            Name = "frmTransferResults";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "File Transfer Results";
            ResumeLayout(false);
        }
    }
}
