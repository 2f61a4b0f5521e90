/*
 * Lists a folder's files as list view rows and accepts a single Outlook item dropped onto a row as
 * new content for that file. loadDocuments builds each row from a per-file field dictionary
 * matched to the column headers, picks an icon by extension and sorts by the leftmost column. On a
 * drop, the target file is fetched again through the office service. If it is checked out, the
 * item is uploaded as a separately numbered file through the project tree. Otherwise its bytes,
 * converted from .msg to .eml when the target is an .eml, go to a version dialog.
 * initialize(frmProjects) supplies the project tree and must run before a drop onto a checked-out
 * file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Galsator.Common.Helpers;
using Redemption;

using System.Runtime.InteropServices;
using Galsator.Common.Rest.Service;
using Galsator.Common.UI;
using Galsator.Common.Rest.Model;

namespace SolsaRio
{
    [System.ComponentModel.DesignerCategory("Code")]
    public class DocumentList : AbstractDocumentList
    {
        /// <summary>
        /// Set only by initialize(frmProjects); only the checked-out branch of OnDragDrop uses it.
        /// </summary>
        private ProjectTree projectTreeView;
        /// <summary>
        /// Its file list is queried for taken names when a drop targets a checked-out file.
        /// </summary>
        public FolderObject Folder { get; set; }
        private IOfficeService officeService;

        /// <summary>
        /// Uses the shared office service instance; the other constructor lets a different service
        /// be supplied.
        /// </summary>
        public DocumentList() : this(OfficeServiceImpl.GetInstance()) { }
        public DocumentList(IOfficeService officeService)
        {
            this.officeService = officeService;
        }

        /// <summary>
        /// Passed to the Outlook explorer call when an item is activated; it starts empty.
        /// </summary>
        private string currentProjectID = String.Empty;
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            // if the last item hovered is not null, then we set its background color to transparent
            // this is done to eliminate the highlighted background color when exiting the listview
            if (this.previousHoveredItem != null)
            {
                previousHoveredItem.BackColor = Color.Empty;
            }
            // if the last subitem hovered is not null and the cursor is not within the subitem boundaries
            // then we close the tooltip
            if (this.previousHoveredSubItem != null)
            {
                // The cursor position is converted from screen to client coordinates, so the
                // tooltip closes only once the cursor is outside the subitem.
                if (!this.previousHoveredSubItem.Bounds.Contains(this.PointToClient(MousePosition)))
                {
                    this.listViewTip.Hide(this);
                }
            }

            if(this.TopItem != null)
            {
                // The area runs from the top item's position to the control's bottom-right corner;
                // a cursor outside it also hides the tooltip.
                if (!new Rectangle(new System.Drawing.Point(this.TopItem.Position.X, this.TopItem.Position.Y), new Size((this.Width - this.TopItem.Position.X), (this.Height - this.TopItem.Position.Y))).Contains(this.PointToClient(Control.MousePosition)))
                {
                    this.listViewTip.Hide(this);
                }
            }
        }

        protected override int countNewDraggedFiles(IDataObject data)
        {
            // Outlook drags carry item names under FileGroupDescriptor, so the count is the number
            // of names; any other drag counts as 0, which OnDragDrop rejects.
            if (data.GetDataPresent("FileGroupDescriptor"))
            {
                string[] files = new OutlookDataObject(data).GetData("FileGroupDescriptor") as String[];

                return files.Length;
            }

            return 0;
        }

        /// <summary>
        /// Tries "name (1).ext", then "name (2).ext" and so on until a name is free. For example,
        /// "Report.docx" with "Report (1).docx" taken gives "Report (2).docx". The counter starts
        /// at 1 even when the plain name is unused.
        /// </summary>
        private string getValidFilename(string desiredFilename, List<string> existingFilenames)
        {
            string ext = System.IO.Path.GetExtension(desiredFilename);
            string basename = desiredFilename.Substring(0, desiredFilename.Length - ext.Length);

            int i = 1;
            while (existingFilenames.Contains($"{basename} ({i}){ext}")) ++i;
            return $"{basename} ({i}){ext}";
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            
            // Drop coordinates are screen coordinates; the row under them is the target, and its
            // Tag holds the FileObject.
            ListViewItem selection = screenPointToItem(e.X, e.Y);

            // If no file or more than one file is being dragged, return
            if (selection == null || countNewDraggedFiles(e.Data) != 1)
            {
                return;
            }


            // The target is fetched again from the service by the Id in the row's Tag, and this
            // copy's CheckedOut value picks the branch below.
            FileObject file = officeService.GetFile((selection.Tag as FileObject).Id, false);
            if (file == null)
            {
                Global.HandleError("File was null");
            }
            else if (file.CheckedOut == true)
            {
                // The folder's names feed getValidFilename so that the upload gets an unused name;
                // an empty list is reported as an error and ends the drop.
                List<FileObject> files = officeService.GetFiles(Folder);
                if (files.Count == 0)
                {
                    Global.HandleError("No files were found in the List");
                    return;
                }
                string uploadedFileName = getValidFilename(file.Name, files.Select(n => n.Name).ToList());

                DialogResult result = MessageBox.Show($"This document is already checked out by {file.CheckedOutBy}. Would you like to upload this file as \"{uploadedFileName}\"?", "File already checked out", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    // The item goes to the project tree as a new file in the same folder under the
                    // numbered name, not as a version of the checked-out file.
                    projectTreeView.processDrop(e, Folder, uploadedFileName, ProjectTree.sources.explorer);
                }
                else
                {
                    return;
                }
            }
            else
            {
                string existingFileName = file.Name;
                // Name and bytes come from the first FileGroupDescriptor and FileContents entries;
                // the earlier count check guaranteed there is exactly one item.
                string attemptedUploadFileName = getFileName(e.Data);

                // Both extensions are lowercased, so ".MSG" and ".msg" count as equal.
                string existingFileExt = Path.GetExtension(existingFileName).ToLower();
                string attemptedUploadFileExt = Path.GetExtension(attemptedUploadFileName).ToLower();
                byte[] contents = getFileContents(e.Data);

                if (existingFileExt != attemptedUploadFileExt)
                {
                    // When attempt to dragndrop a .msg into a .eml, we can convert it into a .eml before we upload
                    if (attemptedUploadFileExt == ".msg" && existingFileExt == ".eml")
                    {
                        // A failed conversion returns null, which reaches the "Null file contents"
                        // error below instead of the version dialog.
                        contents = convertMsgtoEml(contents);
                    }

                    else
                    {
                        DialogResult result = MessageBox.Show("The file extensions do not match, would you like to continue?", "Mismatched extensions", MessageBoxButtons.YesNo);
                        if (result != DialogResult.Yes)
                        {
                            return;
                        }
                    }
                }

                if (contents != null)
                {
                    // The dialog receives the row's Tag object rather than the refetched file,
                    // together with the new bytes, and runs modally over the parent.
                    frmVersion uploadVersionWindow = new frmVersion(officeService, selection.Tag as FileObject, contents);
                    uploadVersionWindow.StartPosition = FormStartPosition.CenterScreen;
                    uploadVersionWindow.ShowDialog(this.Parent);
                }
                else
                {
                    Global.HandleError("Null file contents");
                }

            }
        }

        private static byte[] convertMsgtoEml(byte[] contents)
        {
            // The .msg and .eml temporary files share one base path in the working folder, so each
            // call overwrites the previous call's files.
            string tempFilePath = Global.WorkingPath + @"\tmp";
            byte[] eml = null;
            RDOSession session = null;
            RDOMail mail = null;

            try
            {
                // Write the .msg data into a file
                File.WriteAllBytes(tempFilePath + ".msg", contents);
                // Using Redemption, we load the .msg file, then call SaveAs to convert it into a .eml file
                session = RedemptionLoader.new_RDOSession();
                mail = session.GetMessageFromMsgFile(tempFilePath + ".msg", false);
                // olRFC822 saves the message as an RFC 822 MIME message, which is the .eml format.
                mail.SaveAs(tempFilePath + ".eml", rdoSaveAsType.olRFC822);
                // And now we can read the .eml file back into a byte array
                eml = File.ReadAllBytes(tempFilePath + ".eml");
            }
            catch
            {
                // Any exception is reported and eml stays null, so the caller gets null rather
                // than an exception.
                Global.HandleError(".msg to .eml conversion failed");
            }
            finally
            {
                // The COM objects are released whether or not the conversion succeeded.
                if (mail != null)
                    if (Marshal.IsComObject(mail)) Marshal.ReleaseComObject(mail);
                if (session != null)
                    if (Marshal.IsComObject(session)) Marshal.ReleaseComObject(session);
            }
            return eml;
        }

        private string getFileName(IDataObject data)
        {
            return (new OutlookDataObject(data).GetData("FileGroupDescriptor") as String[]).First();
        }

        private byte[] getFileContents(IDataObject data)
        {
            return (new OutlookDataObject(data).GetData("FileContents") as MemoryStream[]).First().ToArray();
        }

        // Initializations that do not require a ParentForm property be set
        public void initialize()
        {
            // Sets the inherited DoubleBuffered property directly to reduce flicker when rows
            // repaint.
            DoubleBuffered = true;
        }

        public void initialize(frmProjects form)
        {
            this.projectTreeView = form.tvProject;
            initialize();
        }


        public override void loadDocuments(List<FileObject> versions)
        {
            // BeginUpdate and EndUpdate let the list redraw once, after all rows are added and
            // sorted.
            base.BeginUpdate();
            Items.Clear();

            foreach (FileObject file in versions)
            {
                ext = Path.GetExtension(file.Name);

                Dictionary<string, string> fileFieldsDict = new FileFieldDictionaryBuilder(file, Columns).Build();

                List<string> llvi = createLvsiList(fileFieldsDict);

                // An email with at least one attachment gets a key such as ".msg attach", which
                // selects a separate icon; a null EmailInfo fails the comparison and keeps the
                // plain key.
                if (ext == ".eml" || ext == ".msg")
                    if (file.EmailInfo?.Attachments > 0)
                        ext += " attach";

                int foundIndex;
                // When the key is missing, foundIndex stays 0, so unknown extensions show the
                // image at index 0.
                frmProjects.extensionIndex.TryGetValue(ext.ToLower(), out foundIndex);

                ListViewItem lvi = new ListViewItem(llvi.ToArray(), foundIndex);
                lvi.Tag = file;
                Items.Add(lvi);
            }

            // Sort the documents by the first displayed column
            sort(Columns.OfType<ColumnHeaderExt>().FirstOrDefault(c => c.DisplayIndex.Equals(0)).Index, true);
            base.EndUpdate();
        }
        protected override void OnItemActivate(EventArgs e)
        {
            base.OnItemActivate(e);

            // Activation opens a file only when exactly one row is selected.
            if (SelectedItems.Count != 1) return;

            try
            {
                Integration.GetInstance().ShowDocumentInOutlookExplorer((FileObject)SelectedItems[0].Tag, this.currentProjectID);
            }
            catch (Exception x)
            {
                // A null-reference message from the Outlook call is taken as a sign that the file
                // was deleted, so the user is told to refresh instead of seeing a generic error.
                if (x.Message.Contains("not set to an instance"))
                {
                    Global.ShowError(@"This file may have been deleted from System. Please refresh your System view.", x);
                }
                else
                {
                    Global.HandleError(x);
                }
            }
        }

        private List<string> createLvsiList(Dictionary<string, string> docFields)
        {
            List<string> llvi = new List<string>();

            // Produces one string per column in Columns order, so the subitems line up with the
            // headers; fields are matched by header text.
            foreach (ColumnHeaderExt ch in Columns)
            {
                string ValueForCol = null;

                // If an item in the listview is also in the columns list, we add it
                // otherwise we pass an empty string
                if (docFields.ContainsKey(ch.Text)) ValueForCol = docFields[ch.Text];
                else ValueForCol = " ";

                llvi.Add(ValueForCol);
            }

            return llvi;
        }
    }
}
