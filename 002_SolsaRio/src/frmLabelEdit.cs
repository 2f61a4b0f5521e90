/*
 * Prefills the box with the first selected item's text, so the list must have a selection when the
 * form is built; the caller gives the width, and the height is one text line. Enter commits a
 * trimmed, non-empty, changed name through editFileName on the list's form, which must be a
 * frmProjects. It then reloads documents for the node given at construction.
 */
using Galsator.Common.Rest.Service;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaRio
{
    /// <summary>
    /// Borderless edit box laid over the selected document's name. Enter renames the document
    /// through the documents pane and reloads its list; Escape or leaving the box closes it
    /// unchanged.
    /// </summary>
    public class frmLabelEdit : Form
    {
        private DocumentList list;
        private Action<TreeNode> loadDocuments;
        private TreeNode selectedNode;

        private TextBox txtName;

        public frmLabelEdit(ProjectTree tree, int width, DocumentList list, Action<TreeNode> loadDocuments, TreeNode selectedNode, IOfficeService officeService)
        {
            this.list = list;
            this.loadDocuments = loadDocuments;
            this.selectedNode = selectedNode;
            InitializeComponent();
            ClientSize = new Size(width, txtName.Height);
            txtName.Text = list.SelectedItems[0].Text;
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Marks the key as handled so Enter raises no KeyPress, and the single-line text
                // box does not sound its beep.
                e.SuppressKeyPress = true;
                string name = txtName.Text.Trim();
                // A blank name, or one equal to the current text after trimming, changes nothing
                // and only closes the box; for example, " Report " typed over "Report" renames
                // nothing.
                if (name != "" && name != list.SelectedItems[0].Text)
                {
                    ((frmProjects)list.FindForm()).editFileName(name);
                    loadDocuments(selectedNode);
                }
                Close();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        private void frmLabelEdit_Deactivate(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            txtName = new TextBox();
            SuspendLayout();
            // 
            // txtName
            // 
            txtName.Dock = DockStyle.Fill;
            txtName.Name = "txtName";
            txtName.TabIndex = 0;
            txtName.KeyDown += txtName_KeyDown;
            // 
            // frmLabelEdit
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(txtName);
            FormBorderStyle = FormBorderStyle.None;
            Name = "frmLabelEdit";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            Deactivate += frmLabelEdit_Deactivate;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
