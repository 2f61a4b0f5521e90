/*
 * Provides a tree control that lists matter, entity and invoice type folders, draws its own hover
 * and search-match highlights, and accepts drops of documents, files and Outlook items. initialize
 * must run first: it stores the owning form, installs the node sorter and builds the type nodes
 * through TreeBuilder. OnDragDrop moves dragged FileObject lists with DocumentMover and hands any
 * other data to processDrop. processDrop turns each dropped file or mail into an upload
 * description and starts one bulk upload. When the upload finishes, completeFileTransfer reselects
 * and re-expands the target node so the new documents show.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Galsator.Common.UI;
using System.Drawing;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using System.Data;
using Galsator.Common;
using System.IO;
using log4net;
using log4net.Layout.Pattern;
using System.Runtime.InteropServices;
using Galsator.Common.Utility;
using Galsator.Common.Rest.Service;

namespace SolsaRio
{
    public class ProjectTree : System.Windows.Forms.TreeView
    {
        /// <summary>
        /// Shared cache whose refreshProjects flag is raised on every reloadTree.
        /// </summary>
        private Manager.CacheManager cacheManager;
        /// <summary>
        /// Owning form, null until initialize runs; its loadDocuments is called after drops and
        /// uploads.
        /// </summary>
        private frmProjects form;
        private DocumentList documentListView;
        public static string selected;
        private Dictionary<string, TreeNode> searchNodes;

        /// <summary>
        /// Falls back to the shared OfficeServiceImpl instance.
        /// </summary>
        public ProjectTree() : this(OfficeServiceImpl.GetInstance()) { }

        IOfficeService officeService;
        SettingsManager settings;
        /// <summary>
        /// The settings manager is built from the same service that every later call uses.
        /// </summary>
        public ProjectTree(IOfficeService officeService)
        {
            this.officeService = officeService;
            settings = new SettingsManager(officeService);
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);
        /// <summary>
        /// TV_FIRST (0x1100) plus the offsets of the set and get extended-style messages;
        /// TVS_EX_DOUBLEBUFFER makes the native control paint through a back buffer.
        /// </summary>
        private const int TVM_SETEXTENDEDSTYLE = 0x1100 + 44;
        private const int TVM_GETEXTENDEDSTYLE = 0x1100 + 45;
        private const int TVS_EX_DOUBLEBUFFER = 0x0004;

        protected override void OnHandleCreated(EventArgs e)
        {
            // wParam is the style mask and lParam the value, so passing the flag in both turns on
            // only double buffering. It needs the native handle, which is why this runs here and
            // before base raises HandleCreated.
            SendMessage(this.Handle, TVM_SETEXTENDEDSTYLE, (IntPtr)TVS_EX_DOUBLEBUFFER, (IntPtr)TVS_EX_DOUBLEBUFFER);
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// Brushes and format flags are static, so every ProjectTree shares them.
        /// </summary>
        static Brush highlightBrush = new SolidBrush(Color.Peru);
        static Brush hoveredBrush = new SolidBrush(Color.LightBlue);
        static TextFormatFlags flags = TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
        static TextFormatFlags noPaddingFlags = flags | TextFormatFlags.NoPadding;
        /// <summary>
        /// Integer division makes padding / 2 equal 4.
        /// </summary>
        static int padding = 9;
        /// <summary>
        /// Compared against lower-cased node text without being lowered itself, so only lower-case
        /// search text can match.
        /// </summary>
        string searchText;
        /// <summary>
        /// Current drop target drawn in light blue; set in OnDragOver, cleared on drag leave and
        /// after a drop.
        /// </summary>
        TreeNode hoveredNode;
        const int invoicesImageIndex = 16;
        const int mattersImageIndex = 16;
        const int entitiesImageIndex = 16;
        const int searchImageIndex = 17;
        const int folderImageIndex = 18;

        
        bool dragIsMove = false;
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            // The hover fill is painted first so the search highlight and the text are drawn over
            // it.
            if (hoveredNode != null && e.Node == hoveredNode)
            {
                e.Graphics.FillRectangle(hoveredBrush, e.Bounds);
            }

            if (!string.IsNullOrWhiteSpace(searchText) && e.Node.Text.ToLower().Contains(searchText))
            {
                var nodeText = e.Node.Text;
                var nodeBounds = e.Bounds;
                var textPosition = nodeText.ToLower().IndexOf(searchText);
                // Remove(textPosition) keeps only the text before the first match.
                var beforeText = nodeText.Remove(textPosition);
                var middleText = nodeText.Substring(textPosition, searchText.Length);

                // Example: text "Smith Matter" with searchText "mat" gives position 6, before text
                // "Smith " and middle "Mat". The highlight starts at the width of "Smith " minus 4
                // and is as wide as "Mat" measured without padding. A match at the start uses an
                // offset of 2.
                var offsetX = nodeBounds.Left + (beforeText.Length > 0 ? TextRenderer.MeasureText(e.Graphics, beforeText, Font, nodeBounds.Size, flags).Width - padding / 2 : padding / 2 - 2);
                var width = TextRenderer.MeasureText(e.Graphics, middleText, Font, nodeBounds.Size, noPaddingFlags).Width;
                var highlightRectangle = new Rectangle(offsetX, nodeBounds.Top, width, nodeBounds.Height);
                e.Graphics.FillRectangle(highlightBrush, highlightRectangle);
            }
            Rectangle bounds;
            // Each '&' widens the rectangle by 6 pixels, so "R&D & Co" gains 12; text without
            // ampersands uses the node bounds unchanged.
            var ampersandCount = e.Node.Text.Count(f => f == '&');
            if (ampersandCount>0)
            {
                bounds=new Rectangle(e.Bounds.Left,e.Bounds.Top,e.Bounds.Width+(ampersandCount*6),e.Bounds.Height);
            }
            else
            {
                bounds = e.Bounds;
            }
            // NoPrefix draws '&' literally instead of as a mnemonic underline, and the empty back
            // colour leaves the highlights visible.
            TextRenderer.DrawText(e.Graphics,e.Node.Text, Font, bounds, SystemColors.WindowText, Color.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            base.OnDrawNode(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            // Drag coordinates are in screen space, so they are converted to client space before
            // hit testing.
            var node = GetNodeAt(PointToClient(new Point(e.X, e.Y)));
            TreeBuilder tb = new TreeBuilder(officeService);
            // A read-only target refuses the drop and shows no hover highlight.
            if(tb.isNodeReadOnly(node))
            {
                hoveredNode = null;
                e.Effect = DragDropEffects.None;
            }
            else
            {
                hoveredNode = node;
                e.Effect = DragDropEffects.Copy | DragDropEffects.Move;
            }
            
            // The whole tree is repainted on each drag-over so the hover highlight follows the
            // cursor.
            Refresh();
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            hoveredNode = null;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            var node = GetNodeAt(PointToClient(new Point(e.X, e.Y)));
            FolderObject targetFolder = null;
            // Matter and Entity tags resolve to their folder by FolderId through the office
            // service, and a FolderObject tag is used directly. Any other tag leaves targetFolder
            // null.
            if (node.Tag is Matter)
            {
                targetFolder = officeService.GetFolder(((Matter)node.Tag).FolderId);
            }
            else if (node.Tag is Entity)
            {
                targetFolder = officeService.GetFolder(((Entity)node.Tag).FolderId);
            }
            else if (node.Tag is FolderObject)
            {
                targetFolder = node.Tag as FolderObject;
            }
            // Drags of documents within the application are recognised by a data format whose name
            // contains the generic List type name.
            var listFormat = e.Data.GetFormats().FirstOrDefault(f => f.Contains("System.Collections.Generic.List"));
            // With no such format or no resolvable folder, the drop goes to processDrop instead.
            if (!string.IsNullOrWhiteSpace(listFormat) && targetFolder != null)
            {
                object data = e.Data.GetData(listFormat);
                List<FileObject> draggedDocuments = new List<FileObject>();
                // List data of any other element type is ignored.
                if (data is List<FileObject>)
                {
                    bool hasError = false;
                    var dataList = (List<FileObject>)data;
                    foreach (var item in dataList)
                    {
                        try
                        {
                            draggedDocuments.Add(item);
                        }
                        catch
                        {
                            hasError = true;
                            break;
                        }
                    }

                    // On error the drop is refused and the documents of the selected node are
                    // reloaded.
                    if (hasError)
                    {
                        MessageBox.Show("One or more of the selected documents no longer exists. The folder will be refreshed. Please select from the updated list.");
                        e.Effect = DragDropEffects.None;
                        form.loadDocuments(SelectedNode);
                    }
                    else
                    {
                        DocumentMover documentMover = new DocumentMover();
                        // form.loadDocuments is passed as the callback, together with the drop
                        // node.
                        documentMover.moveDocuments(officeService, draggedDocuments, targetFolder, false, form.loadDocuments, node,true);
                        e.Effect = DragDropEffects.None;
                        dragIsMove = true;
                    }
                }
            }
            else
            {
                // The source is explorer only when the allowed effects are exactly Copy, Move and
                // Link and a FileGroupDescriptor is present; otherwise it is undefined.
                processDrop(e, targetFolder, null, e.AllowedEffect == (DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link) && e.Data.GetDataPresent("FileGroupDescriptor") ? sources.explorer : sources.undefined);
            }
            hoveredNode = null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Any button selects the node under the cursor, and empty space selects nothing.
            SelectedNode = GetNodeAt(e.X, e.Y);
        }

        //Helps process drops from all sources
        public void processDrop(System.Windows.Forms.DragEventArgs e, FolderObject targetFolder, string filename = null, sources source = sources.undefined)
        {
            var dataObject = e.Data;
            // Wraps the drag data so the virtual file names and contents can be read.
            OutlookDataObject od = new OutlookDataObject(dataObject);
            // A drop outside the tree, as on the document list, goes to the node the list shows.
            var point = PointToClient(new Point(e.X, e.Y));
            var node = (ClientRectangle.Contains(point) ? GetNodeAt(point) : null) ?? SelectedNode;

            // Upload descriptions are gathered here and sent as a single bulk upload at the end.
            List<FileTransferManager.IFileUploadInfo> filesToUpload = new List<FileTransferManager.IFileUploadInfo>();

            if (dataObject.GetDataPresent("FileDrop"))
            {
                string[] files = (string[])dataObject.GetData("FileDrop");
                foreach (string file in files)
                {
                    // The first '.' is searched in the whole path, so only a path with no dot at
                    // all (or one at index 0) is refused, e.g. "C:\Temp\notes".
                    int period = file.IndexOf(".");
                    if (period > 0)
                    {
                        // A null result from addToFolder is left out of the upload.
                        var item = addToFolder(file, targetFolder, filename);
                        if (item != null)
                        {
                            filesToUpload.Add(item);
                        }
                    }
                    else
                    {
                        Global.ShowError("Action not allowed.");
                    }
                }
            }
            else if (dataObject.GetDataPresent("FileGroupDescriptor"))
            {
                // Names and contents come back as parallel arrays: stream i holds the bytes of
                // file name i.
                string[] filenames = (string[])od.GetData("FileGroupDescriptor");
                MemoryStream[] filestreams = (MemoryStream[])od.GetData("FileContents");
                for (int i = 0; i < filenames.Length; i++)
                {
                    // Virtual files are written to a "Galsator" folder under the working path,
                    // then deleted after being added.
                    string tempPath = Global.WorkingPath + "Galsator\\";
                    string file = tempPath + Path.GetFileName(filenames[i]);
                    // Dragged messages are taken from the explorer's current selection, not from
                    // the streams. The break leaves the whole for loop, so the selection is
                    // processed once however many messages were dragged.
                    if (file.EndsWith(".msg") && source == sources.explorer)
                    {
                        Microsoft.Office.Interop.Outlook.Explorer outlookExplorer = Integration.GetInstance().application.ActiveExplorer();
                        foreach (object item in outlookExplorer.Selection)
                        {
                            var srcFilesToUpload = processDraggedItem(item, targetFolder);
                            if (srcFilesToUpload != null)
                            {
                                filesToUpload.Add(srcFilesToUpload);
                            }
                            if (item is Microsoft.Office.Interop.Outlook.MailItem)
                            {
                                var mail = (Microsoft.Office.Interop.Outlook.MailItem)item;
                                // Subjects that are not Unicode keep only letters, digits and
                                // spaces, e.g. "Re: Q3 plan!" becomes "Re Q3 plan". An empty
                                // result becomes "No Subject".
                                string fileName = mail.Subject;

                                bool isUnicode = SolsaRio.Manager.MailManager.isUnicodeChecker(fileName);
                                if (!string.IsNullOrWhiteSpace(mail.Subject) && !isUnicode)
                                {
                                    fileName = Regex.Replace(mail.Subject, @"[^ 0-9a-zA-Z]+", "");
                                }
                                try
                                {
                                    if(string.IsNullOrEmpty(fileName))
                                    {
                                        fileName = "No Subject";
                                    }
                                    // File.Delete does not throw for a missing file; other delete
                                    // errors are reported and the loop continues.
                                    File.Delete(tempPath + fileName + ".msg");
                                    File.Delete(tempPath + fileName + ".eml");
                                    File.Delete(tempPath + "Temp.msg");
                                }
                                catch (Exception exception)
                                {
                                    Global.HandleError(exception);
                                }
                            }
                        }
                        break; //do not proceed to the generic file import code
                    }

                    FileStream fs = null;
                    MemoryStream ms = null;
                    try
                    {
                        ms = filestreams[i];
                        // The stream is read from position 0 into one buffer, then written to the
                        // temp file. FileMode.Create overwrites any earlier file of the same name.
                        byte[] data = new byte[ms.Length];
                        ms.Position = 0;
                        ms.Read(data, 0, (int)ms.Length);
                        fs = new FileStream(file, FileMode.Create);
                        fs.Write(data, 0, data.Length);
                        fs.Close();
                        var item = addToFolder(file, targetFolder, filename);
                        if (item != null)
                        {
                            filesToUpload.Add(item);
                        }
                    }
                    catch (Exception exception)
                    {
                        Global.HandleError(exception);
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            fs.Close();
                        }
                        if (ms != null)
                        {
                            ms.Close();
                        }
                    }
                    try
                    {
                        // The temp file is deleted whether the copy succeeded or not.
                        File.Delete(file);
                    }
                    catch (Exception exception)
                    {
                        Global.HandleError(exception);
                    }
                }
            }

            if (filesToUpload.Count>0) {
                // The target node is the only callback argument; completeFileTransfer reads it
                // back as the first element.
                List<object> callbackArguments = new List<object>
                {
                    node
                };
                FileTransferManager.GetInstance().startBulkFileUploads(filesToUpload, completeFileTransfer,callbackArguments);
            }
        }

        private void completeFileTransfer(object sender, FileTransferManager.FileUploadEventArgs e)
        {
            var node = (TreeNode)((List<object>)e.callbackArguments).First();
            if (node!=null) {
                // A node with no children first gets its child folder nodes built, using the
                // tree's ImageIndex.
                if (node.Nodes.Count == 0)
                {
                    TreeBuilder tb = new TreeBuilder(officeService);
                    tb.CreateChildFolderNodes(node, node.Tag as FolderObject, ImageIndex);
                }
                SelectedNode = node;
                // Collapsing before expanding makes the node expand again even if it was already
                // open. A node without child folders does not expand, so its documents are loaded.
                if (SelectedNode.Nodes.Count == 0)
                {
                    form.loadDocuments(node);
                }
                else if (SelectedNode.IsExpanded)
                {
                    SelectedNode.Collapse();
                }
                SelectedNode.Expand();
            }
            else
            {
                // Without a node nothing is refreshed, and the error is only reported.
                Global.HandleError("CompleteFileTransfer() - Node is null, Tree manual refresh is needed.");
            }
        }

        private FileTransferManager.CreateFileUploadInfo processDraggedItem(object item, FolderObject targetFolder)
        {
            // Mail items go through MailManager and FileObjects through DocumentManager. Anything
            // else gives null, which the caller skips.
            if (item is Microsoft.Office.Interop.Outlook.MailItem)
                return addToFolder((Microsoft.Office.Interop.Outlook.MailItem)item, targetFolder);
            else if (item is FileObject)
                return addToFolder((FileObject)item, targetFolder);
            return null;
        }

        /// <summary>
        /// Each overload creates a fresh manager on the current service for each call.
        /// </summary>
        private FileTransferManager.CreateFileUploadInfo addToFolder(Microsoft.Office.Interop.Outlook.MailItem mailItem, FolderObject targetFolder)
        {
            Manager.MailManager MailManager = new SolsaRio.Manager.MailManager(officeService);
            return MailManager.addToFolder(mailItem, targetFolder);
        }

        private FileTransferManager.CreateFileUploadInfo addToFolder(FileObject file, FolderObject targetFolder)
        {
            DocumentManager DocumentManager = new Galsator.Common.Utility.DocumentManager(officeService);
            return DocumentManager.addToFolder(file, targetFolder, null);
        }

        private FileTransferManager.CreateFileUploadInfo addToFolder(string filePath, FolderObject targetFolder, string filename)
        {
            DocumentManager DocumentManager = new Galsator.Common.Utility.DocumentManager(officeService);
            return DocumentManager.addToFolder(filePath, targetFolder, filename);
        }

        #region COOL under the hood stuff
        /// <summary>
        /// StrCmpLogicalW compares in Windows natural order, treating digit runs as numbers, so
        /// "Item 2" sorts before "Item 10".
        /// </summary>
        internal static class StringLogicalCompare
        {
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
            public static extern int StrCmpLogicalW(string psz1, string psz2);
        }
        #endregion

        private class NodeSorter : IComparer
        {
            /// <summary>
            /// Outlook Folder tags sort before other nodes, and the paging nodes ("next", "previous")
            /// sort last. Any other pair keeps the order in which the nodes were added, so no
            /// alphabetical ordering happens here. Mono sorts a node list again, unstably, after each
            /// addition, so the order of adding is the order in which nodes are first compared: the
            /// node just added is the only one not compared yet.
            /// </summary>
            public int Compare(object tn1, object tn2)
            {
                TreeNode node1 = tn1 as TreeNode;
                TreeNode node2 = tn2 as TreeNode;

                // Both are numbered on every comparison, so a node is numbered when it is added
                // whatever its rank.
                int addedOrder = added(node1) - added(node2);
                int sortOrder = rank(node1) - rank(node2);
                return sortOrder != 0 ? sortOrder : addedOrder;
            }

            private static int rank(TreeNode node)
            {
                // Outlook Folder tags rank 0, "next" and "previous" (in any case) rank 2, and
                // everything else ranks 1. So "previous" against "Smith" gives 2 - 1 = 1, and
                // Smith comes first.
                return node.Tag is Microsoft.Office.Interop.Outlook.Folder ? 0 : node.Text.ToLower() == "next" || node.Text.ToLower() == "previous" ? 2 : 1;
            }

            /// <summary>
            /// Keyed by node identity; the weak table numbers nodes without keeping removed nodes
            /// alive, and count only grows.
            /// </summary>
            private readonly System.Runtime.CompilerServices.ConditionalWeakTable<TreeNode, object> order = new System.Runtime.CompilerServices.ConditionalWeakTable<TreeNode, object>();
            private int count;

            private int added(TreeNode node)
            {
                // GetValue assigns a number only on a node's first lookup. Post-increment makes
                // the first node 0, the next 1, and so on.
                return (int)order.GetValue(node, n => count++);
            }
        }

        /// <summary>
        /// OnDragDrop passes only explorer or undefined, and processDrop treats explorer alone
        /// specially.
        /// </summary>
        public enum sources
        {
            desktop,
            explorer,
            inspector,
            documentListView,
            undefined
        }

        public static List<string> expanded = new List<string>();

        /// <summary>
        /// Must run before any drop, since drops call the form. The sorter is installed before
        /// reloadTree so the type nodes are ordered as they are added.
        /// </summary>
        public void initialize(frmProjects form)
        {
            this.form = form;
            this.cacheManager = SolsaRio.Manager.CacheManager.getInstance();
            this.documentListView = form.documentListView;
            this.TreeViewNodeSorter = new NodeSorter();
            if(officeService == null){
                officeService = OfficeServiceImpl.GetInstance();
            }
            reloadTree();
        }
      
        public void reloadTree()
        {
            // Without settings the tree is left unchanged. BeginUpdate and EndUpdate suppress
            // redrawing while the nodes are rebuilt.
            if (officeService.GetSettings() != null)
            {
                BeginUpdate();
                cacheManager.refreshProjects = true;
                createTypeNodes();
                EndUpdate();
            }
        }

        //Check every ancestor of the TreeNode to visibility.        
        private void checkParents(TreeNode node)
        {
            // Checks the node, then recurses to the parent while it is unchecked; checking the
            // parent ends the loop.
            node.Checked = true;
            while (node.Parent != null && !node.Parent.Checked)
            {
                checkParents(node.Parent);
            }
        }

        public void createTypeNodes()
        {
            // Matter, entity and invoice folders are added in that order, which NodeSorter keeps
            // because they share a rank.
            Nodes.Clear();

            TreeBuilder treeBuilder = new TreeBuilder(officeService);

            treeBuilder.CreateMatterTypeFolders(this, mattersImageIndex);
            treeBuilder.CreateEntityTypeFolders(this, entitiesImageIndex);
            treeBuilder.CreateInvoiceTypeFolders(this, invoicesImageIndex);
            this.Refresh();
        }
    }
}
