/*
 * Shows a document's earlier versions and lets the user open one. The constructor copies the
 * caller's column headers and small image list into a DocumentList. On Load the versions are
 * fetched from IOfficeService and listed; when there are none, a notice shows and Open is
 * disabled. Open fetches the selected version again with its content and writes it to a local
 * folder, then starts it. If that fetch returns null, the caller's loadDocuments callback runs on
 * the caller's selected tree node.
 */
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using SolsaRio;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Galsator.Common.UI
{
    /// <summary>
    /// Lists the checked-in versions of a document in the document list's columns. Open downloads
    /// the selected version to TempDownload and opens it in its program.
    /// </summary>
    public class frmVersions : Form
    {
        private FileObject file;
        private Action<TreeNode> loadDocuments;
        private TreeNode selectedNode;
        private IOfficeService officeService;

        private DocumentList versionList;
        private Label lblEmpty;
        private Button cbOpen;
        private Button cbClose;

        public frmVersions(FileObject file, ListView.ColumnHeaderCollection columns, Action<TreeNode> loadDocuments, TreeNode selectedNode, IOfficeService officeService)
        {
            this.file = file;
            this.loadDocuments = loadDocuments;
            this.selectedNode = selectedNode;
            this.officeService = officeService;
            InitializeComponent();

            // The versions show in clones of the document list's own columns and icons.
            foreach (ColumnHeaderExt column in columns)
            {
                // The foreach casts each header to ColumnHeaderExt, so a source column of any
                // other type throws here.
                versionList.Columns.Add((ColumnHeaderExt)column.Clone());
            }
            if (columns.Count > 0)
            {
                // The icons come from the ListView that owns the first header; when there are no
                // columns, the version list gets no image list.
                versionList.SmallImageList = columns[0].ListView.SmallImageList;
            }
        }

        private void frmVersions_Load(object sender, EventArgs e)
        {
            Text = SolsaRio.Properties.Resources.ShowPreviousVersionKey + " - " + file.Name;
            List<FileObject> versions = officeService.GetPreviousVersions(file);
            versionList.loadDocuments(versions);
            lblEmpty.Visible = versions.Count == 0;
            cbOpen.Enabled = versions.Count > 0;
        }

        private void cbOpen_Click(object sender, EventArgs e)
        {
            // Open does nothing without a selection; MultiSelect is off, so at most one row can be
            // selected.
            if (versionList.SelectedItems.Count == 0)
            {
                return;
            }
            // The row's Tag holds a FileObject, but only its Id is used; the name and content come
            // from the freshly fetched object.
            FileObject version = officeService.GetFile(((FileObject)versionList.SelectedItems[0].Tag).Id, true);
            if (version == null)
            {
                // The version, or the document itself, is gone from the server, so the document
                // list is reloaded.
                Global.ShowWarning(SolsaRio.Properties.Resources.VersionNotExistsKey);
                loadDocuments(selectedNode);
                return;
            }
            try
            {
                // WorkingPath is joined by plain concatenation, so it must already end with a path
                // separator.
                string folder = Global.WorkingPath + @"TempDownload\";
                Directory.CreateDirectory(folder);
                // Invalid file-name characters are removed by splitting on them and joining the
                // pieces, so "a:b?.docx" becomes "ab.docx"; an existing file with that name is
                // overwritten.
                string path = folder + string.Concat(version.Name.Split(Path.GetInvalidFileNameChars()));
                // A version with no content object, or with null bytes, is written as an empty
                // file.
                File.WriteAllBytes(path, version.Content?.Content ?? new byte[0]);
                Process.Start(path);
            }
            catch (Exception ex)
            {
                // Failures in creating the folder, writing the file or starting it are reported
                // here instead of being thrown.
                Global.ShowError(ex.Message, ex);
            }
        }

        private void InitializeComponent()
        {
            versionList = new DocumentList(officeService);
            lblEmpty = new Label();
            cbOpen = new Button();
            cbClose = new Button();
            SuspendLayout();
            // 
            // versionList
            // 
            versionList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            versionList.FullRowSelect = true;
            versionList.HideSelection = false;
            versionList.Location = new Point(12, 12);
            versionList.MultiSelect = false;
            versionList.Name = "versionList";
            versionList.Size = new Size(660, 300);
            versionList.TabIndex = 0;
            versionList.View = View.Details;
            // 
            // lblEmpty
            // 
            lblEmpty.AutoSize = true;
            lblEmpty.Location = new Point(12, 325);
            lblEmpty.Name = "lblEmpty";
            lblEmpty.Text = SolsaRio.Properties.Resources.VersionHistoryKey;
            lblEmpty.Visible = false;
            // 
            // cbOpen
            // 
            cbOpen.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cbOpen.Location = new Point(516, 320);
            cbOpen.Name = "cbOpen";
            cbOpen.Size = new Size(75, 23);
            cbOpen.TabIndex = 1;
            cbOpen.Text = SolsaRio.Properties.Resources.OpenKey;
            cbOpen.Click += cbOpen_Click;
            // 
            // cbClose
            // 
            cbClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cbClose.DialogResult = DialogResult.Cancel;
            cbClose.Location = new Point(597, 320);
            cbClose.Name = "cbClose";
            cbClose.Size = new Size(75, 23);
            cbClose.TabIndex = 2;
            cbClose.Text = "Close";
            cbClose.Click += (s, e) => Close();
            // 
            // frmVersions
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cbClose;
            ClientSize = new Size(684, 355);
            Controls.Add(versionList);
            Controls.Add(lblEmpty);
            Controls.Add(cbOpen);
            Controls.Add(cbClose);
            MinimizeBox = false;
            Name = "frmVersions";
            ShowIcon = false;
            Load += frmVersions_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
