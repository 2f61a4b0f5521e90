/*
 * Runs the document-browsing panel of an Outlook add-in: a tree of matter types, filters, matters,
 * entities, invoices and folders above a list of the selected folder's files. Expanding or
 * selecting a tree node calls loaderFunction, which runs loadFolders to build child nodes through
 * TreeBuilder and then loadDocuments to fill the list from IOfficeService. Context-menu and
 * keyboard actions work on either the list selection or the node held in rightClickNode, which
 * each handler uses once and then clears. File actions first download content into a session or
 * temporary folder, then attach, drag or open it. FileTransferManager callbacks disable the panel
 * while a transfer runs and enable it afterwards.
 */
namespace SolsaRio
{
    using log4net;
    using Galsator.Common;
    using Galsator.Common.Helpers;
    using Galsator.Common.Rest.Model;
    using Galsator.Common.Rest.Service;
    using Galsator.Common.UI;
    using Galsator.Common.Utility;
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.VisualBasic;
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using SolsaRio.Manager;
    using AddinExpress.OL;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using Exception = System.Exception;

    public partial class frmProjects : AddinExpress.OL.ADXOlForm
    {
        /// <summary>
        /// Floating warning window shown beside the pointer while sizeAlert is set during a drag.
        /// It is created in initialize, so the drag handlers that read it expect initialize to have
        /// run first.
        /// </summary>
        private frmWarning warning;
        private Boolean sizeAlert = false;
        private TreeBuilder treeBuilder;
        /// <summary>
        /// The panel's clipboard: the files chosen by the last cut or copy. Each cutCopyItems call
        /// replaces it rather than adding to it. A paste does not clear it, so the same files can
        /// be pasted again. cutAction goes with it and is passed to DocumentMover on paste.
        /// </summary>
        public List<FileObject> copiedDocuments = new List<FileObject>();
        public bool cutAction = false;
        public string currentProjectID = String.Empty;
        /// <summary>
        /// Scratch value for populateDocumentPanel. It holds the current file's extension and, for
        /// mail files with attachments, that extension plus " attach", which is the key looked up
        /// in extensionIndex.
        /// </summary>
        private string ext = String.Empty;
        private bool isInitialized = false;
        /// <summary>
        /// Screen position of the pointer when the document context menu opened. Click handlers
        /// test it against the list's and the tree's screen rectangles to decide whether an action
        /// targets the list selection or the selected tree node.
        /// </summary>
        Point mouseLocation;
        private static readonly ILog log = LogManager.GetLogger(typeof(frmProjects));
        private Galsator.Common.Rest.Service.IOfficeService officeService = null;
        private SolsaRio.Manager.CacheManager cacheManager = null;
        /// <summary>
        /// Indexes into iconImageList as keyed in InitializeComponent: 16 is project.png, 17
        /// search.png, 18 folder.png and 21 invoice.png. Projects and entities share image 16.
        /// </summary>
        const int projectImageIndex = 16;
        const int entityImageIndex = 16;
        const int filterImageIndex = 17;
        const int folderImageIndex = 18;
        const int invoiceImageIndex = 21;
        /// <summary>
        /// One page counter shared by the matter, entity and invoice lists. It is reset to 1
        /// whenever a filter's contents load, and moved by one when a next or previous node is
        /// double-clicked.
        /// </summary>
        private int currentPage = 1;
        /// <summary>
        /// Items per page. It is read once from UserSettings in the constructor and passed to every
        /// TreeBuilder call that builds a paged list.
        /// </summary>
        private int pageSize = 0;
        /// <summary>
        /// Maps a lower-case extension to an iconImageList index. Keys ending in " attach" select
        /// the paper-clip image (20) for mail files that carry attachments. An extension that is
        /// not listed leaves TryGetValue's default of 0, which is the generic document.png image.
        /// Because the table is static, every instance shares it.
        /// </summary>
        public static Dictionary<string, int> extensionIndex = new Dictionary<string, int> { {".pptx", 9}, {".ppt", 9}, {".odp", 9}, 
                                                                                             {".xlsx", 6}, {".xls", 6}, {".ods", 6},
                                                                                             {".eml", 5}, {".msg", 5},
                                                                                             {".img", 7}, {".png", 7}, {".jpeg", 7}, {".jpg", 7}, {".gif", 7}, {".tiff", 7}, {".raw", 7}, {".bmp", 7},
                                                                                             {".pdf", 8},
                                                                                             {".txt", 10},
                                                                                             {".doc", 11}, {".docx", 11}, {".odt",11},
                                                                                             {".xml", 12}, {".html", 12},
                                                                                             {".csv", 6}, {".rtf", 11},
                                                                                             {".eml attach", 20}, {".msg attach", 20}
        };
        /// <summary>
        /// Tree node the user right-clicked for a document action. While it is set, the list
        /// selection is ignored. Each handler that uses it sets it back to null. The document
        /// menu's Closed handler also clears it unless a menu item was clicked.
        /// </summary>
        public TreeNode rightClickNode = null;
        /// <summary>
        /// Tree node that was selected when the last cut or copy happened.
        /// </summary>
        public TreeNode previous = null;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Uses the shared OfficeServiceImpl instance. The other constructor accepts any
        /// IOfficeService.
        /// </summary>
        public frmProjects()
            : this(OfficeServiceImpl.GetInstance())
        {
        }

        /// <summary>
        /// The service and tree builder are set before InitializeComponent. The rename handlers are
        /// attached after it, because documentListView only exists once InitializeComponent has
        /// run.
        /// </summary>
        public frmProjects(IOfficeService officeService)
        {
            this.officeService = officeService;
            this.treeBuilder = new TreeBuilder(officeService);
            this.cacheManager = CacheManager.getInstance();
            InitializeComponent();
            // The timer fires once, a double-click interval after a second click on the same row.
            // Checking isOnlySelectedRow again stops the rename when the selection changed in the
            // meantime.
            renameTimer.Tick += (s, e) => { renameTimer.Stop(); if (isOnlySelectedRow(clickedRow)) documentListView_BeforeLabelEdit(documentListView, new LabelEditEventArgs(clickedRow.Index)); };
            // Activating an item (by double-click or Enter) stops the timer and forgets the row,
            // so activation does not also start a rename.
            documentListView.ItemActivate += (s, e) => { renameTimer.Stop(); clickedRow = null; };
            UserSettings settings = UserSettings.getInstance();
            pageSize = settings.PageSize;
            // FileTransferManager receives the synchronization context that is current during
            // construction, which is the UI thread's when the form is built there. The null check
            // skips hooking the handlers when Initialize leaves no instance.
            FileTransferManager.Initialize(officeService, SynchronizationContext.Current);
            if (FileTransferManager.GetInstance() != null)
            {
                FileTransferManager.GetInstance().addGlobalPreTransferEventHandler(new System.EventHandler(disableForm));
                FileTransferManager.GetInstance().addGlobalPostTransferEventHandler(new System.EventHandler<Galsator.Common.Utility.FileTransferManager.FileTransferCompleteEventArgs>(enableForm));
            }
        }

        /// <summary>
        /// Runs before each transfer. It locks the tree, the list and the toolbar buttons and shows
        /// the spinner with a progress label, so no second action can start while files move.
        /// enableForm undoes each of these changes.
        /// </summary>
        private void disableForm(object sender, EventArgs e)
        {
            this.loadingLabel.Visible = true;
            this.loadingLabel.Enabled = false;
            this.btnLoadSpinner.Visible = true;
            this.loadingLabel.Text = "File Transfer In Progress...";
            this.tvProject.Enabled = false;
            this.documentListView.Enabled = false;
            this.cbRefresh.Enabled = false;
            this.cbSearch.Enabled = false;
            this.cbOfficeLink.Enabled = false;
            this.cbVersion.Enabled = false;
            this.cbHelp.Enabled = false;
        }

        /// <summary>
        /// Runs after each transfer. The label is emptied but left visible, and the spinner is
        /// hidden.
        /// </summary>
        private void enableForm(object sender, EventArgs e)
        {
            this.tvProject.Enabled = true;
            this.documentListView.Enabled = true;
            this.cbRefresh.Enabled = true;
            this.cbSearch.Enabled = true;
            this.cbOfficeLink.Enabled = true;
            this.cbVersion.Enabled = true;
            this.cbHelp.Enabled = true;
            this.loadingLabel.Text = "";
            this.loadingLabel.Enabled = true;
            this.btnLoadSpinner.Visible = false;
        }

        /// <summary>
        /// Acts only when connected, because it reads settings from the server. The system name
        /// from settings replaces the window title and the texts of the toolbar button and menu
        /// item that open the record. Folder creation is hidden when the server forbids it.
        /// CanCreateFolders.Value throws if that setting is null.
        /// </summary>
        private void applyBranding()
        {
            if (Global.AddInState == Global.AddinState.NORMAL)
            {
                Settings settings = officeService.GetSettings();
                if (!settings.CanCreateFolders.Value)
                {
                    this.createNewFolderStripMenuItem.Visible = false;
                }
                this.Text = settings.SystemName;
                this.cbOfficeLink.Text = "Open " + settings.SystemName;
                this.viewInPlugInToolStripMenuItem.Text = "View in " + settings.SystemName;
            }
        }

        /// <summary>
        /// The source is chosen by where the pointer was when the menu opened. If it was over the
        /// list, the first selected row is used; if it was over the tree, the selected node is used
        /// when it holds a file. frmVersions also receives loadDocuments and the selected node.
        /// </summary>
        private void viewDocumentVersionHistoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var itemsSelected = documentListView.SelectedItems;
            if (itemsSelected.Count > 0 && itemsSelected[0].Tag is FileObject && new Rectangle(documentListView.PointToScreen(new Point(0, 0)), documentListView.Bounds.Size).Contains(mouseLocation))
            {
                frmVersions frmVersions = new frmVersions((FileObject)itemsSelected[0].Tag, documentListView.Columns, loadDocuments, tvProject.SelectedNode, officeService);
                frmVersions.StartPosition = FormStartPosition.CenterScreen;
                frmVersions.Show();
            }
            else if (tvProject.SelectedNode.Tag is FileObject && new Rectangle(tvProject.PointToScreen(new Point(0, 0)), tvProject.Bounds.Size).Contains(mouseLocation))
            {
                frmVersions frmVersions = new frmVersions((FileObject)tvProject.SelectedNode.Tag, documentListView.Columns, loadDocuments, tvProject.SelectedNode, officeService);
                frmVersions.StartPosition = FormStartPosition.CenterScreen;
                frmVersions.Show();
            }
            else
            {
                Global.ShowWarning("Please ensure a document is selected for version history.");
            }

        }

        private void documentListView_MouseClick(object sender, MouseEventArgs e)
        {
            // Kept for documentListView_BeforeLabelEdit, which hit-tests this position to place
            // the rename box.
            this.eMouse = e;
            // A second left click on the one selected row renames it, once no double-click follows
            // within the double-click time. The list's own label edit is off, as Mono starts it on
            // the press, before this click is known.
            renameTimer.Stop();
            ListViewItem row = e.Button == MouseButtons.Left ? documentListView.GetItemAt(e.X, e.Y) : null;
            // A rename is armed only by a second left click on a row that was already the only
            // selection; the first click just records the row. A right click, or a click on empty
            // space, sets clickedRow to null.
            if (row == clickedRow && isOnlySelectedRow(row))
            {
                renameTimer.Start();
            }
            clickedRow = row;
        }

        /// <summary>
        /// Whether the row is still in the document list and is its one selected row.
        /// </summary>
        private bool isOnlySelectedRow(ListViewItem row)
        {
            // Checking row.ListView against documentListView excludes rows that a reload has
            // removed from the list, because removed items no longer belong to any ListView.
            return row != null && row.ListView == documentListView && documentListView.SelectedItems.Count == 1 && row.Selected;
        }

        /// <summary>
        /// Replaces the list's own label edit with a frmLabelEdit window. The built-in edit is
        /// always cancelled. The window opens only when the stored click fell on the first column,
        /// whose subitem text equals the item text. Example: with the item at X 4 and a form 300
        /// wide, the box is placed at X 20 in list coordinates and is 271 wide.
        /// </summary>
        private void documentListView_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {

            e.CancelEdit = true;
            ListViewHitTestInfo hittest = this.documentListView.HitTest(eMouse.X, eMouse.Y);
            if (hittest.Item.Text.Equals(hittest.SubItem.Text))
            {
                int newWidth = this.Width - 25 - hittest.Item.Position.X;
                Point pt = new Point(hittest.Item.Position.X + 16, hittest.Item.Position.Y);
                Point mt = documentListView.PointToScreen(pt);
                frmLabelEdit temp = new frmLabelEdit(tvProject, newWidth, documentListView, loadDocuments, tvProject.SelectedNode, officeService);
                temp.Location = mt;
                temp.Show();
            }
        }

        private void editDocumentMetadataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var itemsSelected = documentListView.SelectedItems;

            // Uses the same source choice as version history, based on the pointer position saved
            // when the menu opened.
            if (itemsSelected.Count > 0 && itemsSelected[0].Tag is FileObject && new Rectangle(documentListView.PointToScreen(new Point(0, 0)), documentListView.Bounds.Size).Contains(mouseLocation))
            {
                buildMetaDataForm((FileObject)itemsSelected[0].Tag);
            }
            else if (tvProject.SelectedNode.Tag is FileObject && new Rectangle(tvProject.PointToScreen(new Point(0, 0)), tvProject.Bounds.Size).Contains(mouseLocation))
            {
                buildMetaDataForm((FileObject)tvProject.SelectedNode.Tag);
            }
            else
            {
                Global.ShowWarning("Please ensure an item is selected for metadata editing.");
            }
        }

        /// <summary>
        /// On the first load while connected, the panel is built by initialize. Any later load, and
        /// any load while not connected, goes through refresh, which either shows the offline state
        /// or initializes late.
        /// </summary>
        private void frmProjects_Load(object sender, EventArgs e)
        {
            if (!isInitialized && Global.AddInState == Global.AddinState.NORMAL)
            {
                initialize();
            }
            else
            {
                refresh();
            }
        }

        /// <summary>
        /// Order matters here. Branding and settings come first, then the tree and list are bound
        /// to this form. Next, the server's column rules are applied to the stored headers, and
        /// only then does createColumnHeaders copy the visible headers into the list. isInitialized
        /// is set last, so a failure partway through leaves refresh to call initialize again.
        /// </summary>
        private void initialize()
        {
            
            this.applyBranding();
            this.warning = new frmWarning();
            this.cacheManager = CacheManager.getInstance();
            // Gives the tree the Windows Explorer visual style through the native uxtheme call
            // declared near the end of the class.
            SetWindowTheme(this.tvProject.Handle, "explorer", null);
            this.tvProject.initialize(this);
            this.documentListView.initialize(this);
            
            this.getServerSideColumnSettings();
            this.createColumnHeaders();
            this.loadingLabel.Visible = false;
            this.btnLoadSpinner.Visible = false;
            this.isInitialized = true;
        }

        private void refresh_Click(object sender, EventArgs e)
        {
            refresh();
        }

        /// <summary>
        /// Popualte and initialize the panel with the user's selected project.
        /// </summary>
        public void refresh()
        {
            // When connected, cached matters, entities, invoices and settings are cleared before
            // the tree reloads, so the tree and the column rules are rebuilt from fresh server
            // data. this.Refresh repaints the form so the loading label appears before the
            // blocking reload starts. When offline, the tree, the list and the action buttons are
            // disabled.
            if (Global.AddInState == Global.AddinState.NORMAL)
            {
                if (!isInitialized)
                {
                    // A panel that started offline is given a fresh service and tree builder
                    // before its late initialize.
                    officeService = OfficeServiceImpl.GetInstance();
                    treeBuilder = new TreeBuilder(officeService);
                    initialize();
                }


                loadingLabel.Text = "Loading...please wait.";
                this.loadingLabel.Visible = true;
                this.Refresh();
                officeService.ClearMatters();
                officeService.ClearEntities();
                officeService.ClearInvoices();
                officeService.ClearSettings();
                this.tvProject.reloadTree();
                getServerSideColumnSettings();
                createColumnHeaders();
                tvProject.Enabled = true;
                this.loadingLabel.Visible = false;
                cbSearch.Enabled = true;
                cbRefresh.Enabled = true;
                cbOfficeLink.Enabled = true;
                documentListView.Enabled = true;
            }
            else
            {
                loadingLabel.Text = "Not connected.";
                loadingLabel.Visible = true;
                this.Refresh();
                documentListView.Enabled = false;
                tvProject.Enabled = false;
                cbSearch.Enabled = false;
                cbRefresh.Enabled = false;
                cbOfficeLink.Enabled = false;
            }
        }

        private void tvProject_AfterCollapse(object sender, TreeViewEventArgs e)
        {           
             // Keeps ProjectTree.expanded, the collection of expanded node names, in step by
             // removing the collapsed node. The collapsed node is then selected.
             if (ProjectTree.expanded.Contains(e.Node.Name))
            {
                ProjectTree.expanded.Remove(e.Node.Name);
            }
     
                tvProject.SelectedNode = e.Node;
        }

        private void tvProject_AfterExpand(object sender, TreeViewEventArgs e)
        {
            
            // Child nodes are dropped first, so loadFolders sees an empty node and rebuilds it
            // from the server on every expand. The node is then selected, and its name recorded in
            // ProjectTree.selected, because loadFolders does nothing for a node that is not
            // selected.
            e.Node.Nodes.Clear();

            if (e.Node != tvProject.SelectedNode)
            {
                ProjectTree.selected = e.Node.Name;
                tvProject.SelectedNode = e.Node;   
            }
            loaderFunction();
        }

        private void tvProject_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            bool Valid = false;
            string folderType = "";
            string sNodeText = e.Node.Text.ToLower();
            // Paging nodes carry their list kind in the Tag as text. Example: on page 2 of
            // matters, double-clicking "next" sets currentPage to 3 and rebuilds the parent node
            // with that page. The text comparison ignores case, and any other node is ignored.
            if (sNodeText == "next" || sNodeText == "previous")
            {
                currentPage = sNodeText == "next" ? currentPage + 1 : currentPage - 1;
                folderType = e.Node.Tag.ToString();

                Valid = true;
            }

            if (Valid)
            {
                if (folderType == "matters")
                {
                    treeBuilder.CreateMatterNodes(e.Node.Parent, pageSize, currentPage, folderImageIndex);
                }
                else if (folderType == "entities")
                {
                    treeBuilder.CreateEntityNodes(e.Node.Parent, pageSize, currentPage, folderImageIndex);
                }
                else if (folderType == "invoices")
                {
                    treeBuilder.CreateInvoiceNodes(e.Node.Parent, pageSize, currentPage, invoiceImageIndex);
                }
            }
        }

        /// <summary>
        /// Falls back to the selected node and skips the call when there is none. Invoke runs
        /// loadFolders on the form's UI thread and waits until it finishes.
        /// </summary>
        private void loaderFunction(TreeNode selectedNode = null)
        {
            if (selectedNode == null) selectedNode = tvProject.SelectedNode;
            if (selectedNode != null)
            {
                this.Invoke(new LoadFoldersDelegate(loadFolders), new object[] { selectedNode });
            }
        }


        /// <summary>
        /// Delegate method used to manage nested tree creation and manageement of events between this form and the TreeBuilder class.
        /// </summary>
        /// <param name="selectedNode"></param>
        public void loadFolders(TreeNode selectedNode)
        {
            // The Tag decides which TreeBuilder call runs. A matter type lists its filters; a
            // filter lists invoices, entities or matters depending on its parent; a matter or
            // entity lists its root folders; a folder lists its subfolders. The invoice and entity
            // parents are recognized by node Name instead. A node that is not selected is skipped
            // entirely, so callers must select it first.
            log.Debug("selectedNode is null: " + (selectedNode == null));
            log.Debug("selectedNode.Tag is null: " + (selectedNode.Tag == null));
            if (selectedNode.IsSelected)
            {
                // A node counts as unloaded when it has no children or its first child has empty
                // text. Only then are children built.
                if (selectedNode.Nodes.Count <= 0 || (selectedNode.Nodes.Count > 0 && selectedNode.Nodes[0].Text == ""))
                {
                    if (selectedNode.Tag is MatterType)//nodes of matter filters
                    {
                        List<MatterType> matterTypes = officeService.GetMatterTypes();
                        List<Filter> matterFilters = new List<Filter>();
                        if (matterTypes.Count > 0)
                        {
                            matterFilters = officeService.GetMatterFilters((MatterType)selectedNode.Tag);
                        }
                        else
                        {
                            log.Debug("Matter Types List doesn't have any elements");
                        }

                        //Checks to see how many filters exist and creates the appropriate node setup
                        if (matterFilters.Count > 1)
                        {
                            this.treeBuilder.CreateMatterFilterNodes(selectedNode, filterImageIndex);
                        }
                        else if (matterFilters.Count == 1)
                        {
                            //bypasses the filter folders and just loads one filter by default
                            this.currentPage = 1;
                            treeBuilder.CreateMatterFilterNodes(selectedNode, filterImageIndex);
                            TreeNode loadRecentNode = selectedNode.LastNode;
                            if (loadRecentNode.Text != null)
                            {
                                loadRecentNode.Expand();
                            }
                        }
                        else 
                        {
                            log.Debug("Matter Filters List doesn't have any elements");
                        }
                    }

                    else if (selectedNode.Tag is Filter)//loads matters that are part of a filter
                    {
                        // Loading a filter's contents always starts its list on page 1.
                        this.currentPage = 1;
                        TreeNode parent = selectedNode.Parent;
                        // The parent's Name tells which kind of list the filter belongs to. Any
                        // other parent is a matter type.
                        if (parent.Name.Equals("InvoiceParent"))
                        {
                            this.treeBuilder.CreateInvoiceNodes(selectedNode, pageSize, currentPage, invoiceImageIndex);
                        }
                        else if (parent.Name.Equals("EntitiesParent"))
                        {
                            this.treeBuilder.CreateEntityNodes(selectedNode, pageSize, currentPage, folderImageIndex);
                        }
                        else //The parent would be a MatterType type
                        {
                            this.treeBuilder.CreateMatterNodes(selectedNode, pageSize, currentPage, folderImageIndex);
                        } 
                    }
                    else if (selectedNode.Tag is Matter)//load matter top level folder
                    {
                        this.treeBuilder.CreateMatterFolderNodes(selectedNode, folderImageIndex);
                    }
                    else if (selectedNode.Tag is Entity)//load top level entity folder
                    {
                        this.treeBuilder.CreateEntityFolderNodes(selectedNode, folderImageIndex);
                    }
                    else if (selectedNode.Tag is FolderObject)
                    {
                        FolderObject folder = (FolderObject)selectedNode.Tag;
                        treeBuilder.CreateChildFolderNodes(selectedNode, folder, folderImageIndex);
                    }
                    else if (selectedNode.Name.Equals("InvoiceParent"))
                    {
                        List<Filter> invoices = officeService.GetInvoiceFilters();
                        // Invoices follow the same one-filter shortcut. Having no invoice filters
                        // at all is reported through Global.HandleError rather than only logged.
                        if (invoices.Count > 1)
                        {
                            treeBuilder.CreateInvoiceFilterNodes(selectedNode, filterImageIndex);
                        }
                        else if (invoices.Count > 0)
                        {
                            this.currentPage = 1;
                            treeBuilder.CreateInvoiceFilterNodes(selectedNode, filterImageIndex);
                            TreeNode loadRecentNode = selectedNode.LastNode;
                            if (loadRecentNode.Text != null)
                            {
                                loadRecentNode.Expand();
                            }
                        }
                        else
                        {
                            Global.HandleError("No Invoice Filters found");
                        } 
                    }
                    else if (selectedNode.Name.Equals("EntitiesParent"))
                    {
                        List<Filter> entities = officeService.GetEntityFilters();
                        if (entities.Count > 1)
                        {
                            treeBuilder.CreateEntityFilterNodes(selectedNode, filterImageIndex);
                        }
                        else if (entities.Count == 1)
                        {
                            this.currentPage = 1;
                            treeBuilder.CreateEntityFilterNodes(selectedNode, filterImageIndex);
                            TreeNode loadRecentNode = selectedNode.LastNode;
                            if (loadRecentNode.Text != null)
                            {
                                loadRecentNode.Expand();
                            }
                        }
                        else
                        {
                            log.Debug("Entity Filters does not contains any value");
                        }
                    }
             
                }
                // Documents load even when the children were already built, so reselecting a node
                // refreshes its file list.
                loadDocuments(selectedNode);
            }
           
        }

        public void loadDocuments(TreeNode node)
        {
            // Resolves the folder whose files are listed: a matter's or entity's root folder by
            // its FolderId, or the folder node itself. Other tags, or a folder the service returns
            // as null, leave the list unchanged. Other forms receive this method as a callback to
            // reload the list.
            if ((
                (node.Tag is Matter || node.Tag is Entity) ||
                (node.Tag is FolderObject)
                ))
            {
                FolderObject rFolder = null;
                if(node.Tag is Matter){
                    rFolder = officeService.GetFolder(((Matter)node.Tag).FolderId);
                }else if(node.Tag is Entity){
                    rFolder = officeService.GetFolder(((Entity)node.Tag).FolderId);
                }else if(node.Tag is FolderObject){
                    rFolder = (FolderObject)node.Tag;
                }
                if (rFolder != null)
                {
                    List<FileObject> rFiles = officeService.GetFiles(rFolder);
                    populateDocumentPanel(rFiles, rFolder);
                }
            }
        }

        /// <summary>
        /// Displays filelist to Document ListView based on the user selections.
        /// </summary>
        /// <param name="files"></param>
        private void populateDocumentPanel(List<FileObject> files, FolderObject folder)
        {
            // Rebuilds the list from the given files. Each row's cells come from
            // FileFieldDictionaryBuilder, keyed by column header text, and are laid out by
            // createLvsiList in the current column order. The icon comes from extensionIndex. The
            // painted loading label stays visible until the rows are sorted.
            this.documentListView.Items.Clear();
            this.loadingLabel.Text = "Loading...please wait.";
            this.loadingLabel.Visible = true;
            this.Refresh();

            // The list records which folder it is showing.
            documentListView.Folder = folder;
            foreach (FileObject file in files)
            {
                ext = Path.GetExtension(file.Name);
                Dictionary<string, string> fieldDict = new FileFieldDictionaryBuilder(file, documentListView.Columns).Build();
                List<string> lvsiList = createLvsiList(fieldDict);
                // Example: report.msg with 2 attachments becomes ".msg attach", index 20, the
                // paper clip. With no attachments it stays ".msg", index 5.
                if ((ext == ".eml" || ext == ".msg") && file.EmailInfo?.Attachments > 0)
                {
                    ext = ext + " attach";
                }
                int index;
                extensionIndex.TryGetValue(ext.ToLower(), out index);
                ListViewItem item = new ListViewItem(lvsiList.ToArray(),index);
                item.Tag = file;
                this.documentListView.Items.Add(item);
            }


            int sortDirection = UserSettings.getInstance().SortDocDirection;
            int sortColumn = UserSettings.getInstance().SortDocColumn;
            // A saved sort column beyond the last shown column falls back to 0. For example, a
            // saved column 6 with 5 columns shown sorts by column 0.
            if (sortColumn > this.documentListView.Columns.Count - 1)
            {
                sortColumn = 0;
            }
            // Assigning ListViewItemSorter sorts the rows that were just added, using the saved
            // column and direction.
            this.documentListView.ListViewItemSorter = new Galsator.Common.Helpers.ListViewItemComparer(sortColumn,sortDirection);
            this.loadingLabel.Visible = false;

        }

        private void attachToNewEmailToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //build temp attachments
            if (this.documentListView.SelectedItems.Count > 0 && new Rectangle(documentListView.PointToScreen(new Point(0, 0)), documentListView.Bounds.Size).Contains(mouseLocation) || tvProject.SelectedNode.Tag is FileObject && new Rectangle(tvProject.PointToScreen(new Point(0, 0)), tvProject.Bounds.Size).Contains(mouseLocation))
            {
                attachToNewEmail();
            }
            else
            {
                Global.ShowWarning("Please select items to attach to a new email.");
            }
        }

        /// <summary>
        /// Sums the chosen files' sizes and compares the total in KB with AttachmentSizeWarning
        /// times 1024. If the total is under that limit, it opens a new Outlook mail, downloads the
        /// files to the session folder and attaches each path. Example: files totalling 6,000,000
        /// bytes come to about 5859 KB, which is under a setting of 10 (10240). A null size counts
        /// as 0. Any exception is reported as one error.
        /// </summary>
        private void attachToNewEmail()
        {
            Settings settings = null;
            try
            {
                settings = officeService.GetSettings();
                List<FileObject> totalFiles = new List<FileObject>();
                double totalSize = 0;
                if (rightClickNode != null)
                {
                    totalFiles.Add(rightClickNode.Tag as FileObject);
                    rightClickNode = null;
                }
                else
                {
                    totalFiles.AddRange(this.documentListView.SelectedItems.OfType<ListViewItem>().Select(d => d.Tag).OfType<FileObject>());
                }
                foreach (FileObject f in totalFiles)
                {
                    totalSize += f.Size ?? 0;
                }

                double convertedSize = totalSize / 1024;
                // The check is strictly below the limit, so a total equal to it is refused. A null
                // setting makes the comparison false, which also refuses the attachment.
                if (convertedSize < (settings.AttachmentSizeWarning * 1024))
                {
                    Microsoft.Office.Interop.Outlook.Application oApp = null;
                    Microsoft.Office.Interop.Outlook.MailItem msg = null;
                    oApp = OutlookAppObj as Microsoft.Office.Interop.Outlook.Application;
                    msg = oApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem) as Microsoft.Office.Interop.Outlook.MailItem;
                    // The mail is displayed before the downloads start, so the blocking download
                    // runs with the new mail already open.
                    msg.Display();
                    StringCollection docs = downloadDocumentsToFolder(totalFiles);
                    Attachments atts = msg.Attachments;
                    foreach (string newAtt in docs)
                    {
                        atts.Add(newAtt, Type.Missing, Type.Missing, Type.Missing);
                    }

                    // Once attached, the session files are deleted, together with anything else in
                    // that folder.
                    cleanUpSessionDocuments();
                }
                else
                {
                    Global.ShowError("The attachments selected exceed the maximum size allowed by " + (settings.SystemName ?? "System") + ".", null);
                }
            }
            catch (Exception ex)
            {
                Global.ShowError("An error has ocurred when attaching files, please check logs for more details", ex);
            }


        }

        private void copyStripMenuItem_Click(object sender, EventArgs e)
        {
            cutCopyItems(false);
        }

        private void pasteStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shared by the tree's and the list's Paste items. The target is taken from the
            // selected tree node: a matter or entity gives its root folder, and a folder node
            // gives itself. Any other Tag leaves the folder null when it is handed to
            // DocumentMover.
            TreeNode node = tvProject.SelectedNode;
            FolderObject folder = null;

            if (node.Tag is Matter){
                Matter matter = (Matter)node.Tag;
                folder = officeService.GetFolder(matter.FolderId);
            }else if(node.Tag is Entity){
                Entity entity = (Entity)node.Tag;
                folder = officeService.GetFolder(entity.FolderId);
            }else if(node.Tag is FolderObject){
                folder = (FolderObject)node.Tag;
            }
            
            DocumentMover documentMover = new DocumentMover();
            documentMover.moveDocuments(officeService, copiedDocuments, folder, cutAction, loadDocuments, node);
            // Clearing the children makes loadFolders treat the node as unloaded. It then rebuilds
            // the subfolders and reloads the list.
            node.Nodes.Clear();
            
            loadFolders(node);
        }

        private void cutStripMenuItem_Click(object send, EventArgs e)
        {
            cutCopyItems(true);
        }

        private void deleteStripMenuItem_Click(object sender, EventArgs e)
        {
            deleteDocuments();
        }


        public void cutCopyItems(bool cut)
        {
            // Replaces the clipboard with the right-clicked tree file, or otherwise with every
            // selected list row whose Tag is a file. The cut flag is kept for the next paste. An
            // empty selection leaves the clipboard empty.
            cutAction = cut;
            if (rightClickNode != null)
            {
                FileObject temporaryDocument = rightClickNode.Tag as FileObject;
                rightClickNode = null;
                copiedDocuments.Clear();
                copiedDocuments.Add(temporaryDocument);
            }
            else
            {
                ListView.SelectedListViewItemCollection selectedDocuments = documentListView.SelectedItems;
                if (copiedDocuments.Count != 0)
                {
                    copiedDocuments.Clear();
                }
                foreach (ListViewItem lsvi in selectedDocuments)
                {
                    if (lsvi.Tag is FileObject)
                    {
                        FileObject f = (FileObject)lsvi.Tag;
                        copiedDocuments.Add(f);
                    }
                }
            }

            // Records the node that was selected at cut or copy time.
            previous = tvProject.SelectedNode;
        }

        public void deleteDocuments()
        {
            // Collects the targets the same way as the other actions and asks once for
            // confirmation. The files are then removed one at a time, so one failure does not stop
            // the rest. Each failure message is matched by text to a plainer reason, and all
            // failures are shown together in one warning. The list is reloaded afterwards.
            string errorMessage = "";
            List<FileObject> temporaryDocuments = new List<FileObject>();
            if (rightClickNode != null)
            {
                temporaryDocuments.Add(rightClickNode.Tag as FileObject);
                rightClickNode = null;
            }
            else
            {
                temporaryDocuments.AddRange(this.documentListView.SelectedItems.OfType<ListViewItem>().Select(d => d.Tag).OfType<FileObject>());
            }

            if (temporaryDocuments.Count != 0)
            {
                // Example: 4 targets produce "delete the 4 selected items?", while one target
                // produces "the selected item?".
                string confirmationMessage = (temporaryDocuments.Count > 1) ? "Are you sure you wish to delete the " + temporaryDocuments.Count + " selected items?" : "Are you sure you wish to delete the selected item?";
                DialogResult result = MessageBox.Show(confirmationMessage, "Confirm Deletion", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    // The progress step is 100 divided by the count in integers. For example, 3
                    // files give 33 per file.
                    frmTransferProgress transferProgressForm = new frmTransferProgress("Deleting Document(s)...", System.Windows.Forms.FormStartPosition.CenterScreen, (100 / temporaryDocuments.Count));
                    DocumentManager documentManager = new DocumentManager(officeService);
                    System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                    foreach (FileObject f in temporaryDocuments)
                    {
                        try
                        {
                            documentManager.remove(f);
                        }
                        catch (Exception ex)
                        {
                            Global.HandleError(ex);
                            string messageToSend;
                            if (ex.Message.Contains("is not allowed to delete") || ex.Message.Contains("PermissionDeniedException"))
                            {
                                messageToSend = "You do not have permission to delete " + f.Name + ".";
                            }
                            else if (ex.Message.Contains("checked out"))
                            {
                                messageToSend = f.Name + " is checked out by another user.";
                            }
                            else if (ex.Message.Contains("No such entity"))
                            {
                                messageToSend = f.Name + " does not exist.";
                            }
                            else
                            {
                                messageToSend = ex.Message;
                            }

                            errorMessage += "- " + f.Name + " - " + messageToSend + "\n\n";

                        }
                        transferProgressForm.update(f.Name);
                    }

                    if (errorMessage != "")
                    {
                        Global.ShowWarning("The following documents could not be deleted:\n\n" + errorMessage);
                    }
                    transferProgressForm.close();
                    loadDocuments(tvProject.SelectedNode);
                }
            }
            else
            {
                Global.ShowWarning("Please select items for deletion.");
            }
            // This line is reached on every path, so the wait cursor set before the loop is always
            // reset.
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }

        public void editFileName(string newName)
        {
            // Renames the first selected list row on the server. The file is fetched again by Id,
            // so the update sends the server's current record with only the name changed. A null
            // fetch is reported through HandleError and nothing is sent.
            FileObject file = documentListView.SelectedItems[0].Tag as FileObject;
            FileObject doc = officeService.GetFile(file.Id, false);
            if (doc != null)
            {
                doc.Name = newName;
                officeService.UpdateFile(doc);
            }
            else
            {
                Global.HandleError("Document was null");

            }
        }

        public void buildMetaDataForm(FileObject doc)
        {
            // Fetches the file again without content and fills a frmDocumentEdit window with it.
            // If the file is gone, an error is shown and the list is reloaded.
            doc = officeService.GetFile(doc.Id, false);
            if (doc != null)
            {
                frmDocumentEdit edit = new frmDocumentEdit(doc, tvProject, new List<FileType>(), this, officeService);
                edit.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                edit.nameField.Text = doc.Name;

                TreeNode node = tvProject.SelectedNode;
                TreeBuilder rtb = new TreeBuilder(officeService);
                // A folder node is walked up by findParent to its owning node, so the project
                // field can show that matter's or entity's name.
                if (node.Tag is FolderObject)
                {
                    node = rtb.findParent(tvProject.SelectedNode);
                }
                if (node.Tag is Matter)
                {
                    Matter matter = (Matter)node.Tag;
                    edit.projectField.Text = matter.Name;
                }
                else if (node.Tag is Entity)
                {
                    Entity entity = (Entity)node.Tag;
                    edit.projectField.Text = entity.Name;
                }

                edit.typeField.Text = doc.ContentType;
                // Size is shown in whole KB using integer division. For example, 5,000 bytes shows
                // as 4KB.
                edit.sizeField.Text = (doc.Size/1024).ToString() + "KB";
                edit.authorNameTextBox.Text = doc.AuthorName;
                // A null CreatedOn keeps the picker's own current value.
                edit.createdDatePicker.Value = doc.CreatedOn ?? edit.createdDatePicker.Value;
                if (doc.ModifiedOn != null)
                {
                    edit.modifiedOnPicker.Value = (DateTime)doc.ModifiedOn;
                    edit.lastModifiedTextBox.Text = doc.ModifiedBy;
                    edit.modifiedDatePicker.Value = (DateTime)doc.ModifiedOn;
                }
                if (doc.CreatedOn != null)
                {
                    edit.createdOnPicker.Value = (DateTime)doc.CreatedOn;
                }
                edit.Show();
            }
            else
            {
                Global.ShowError("The document selected has been deleted from the database. Unable to load document information.", null);
                loadDocuments(tvProject.SelectedNode);
            }
        }

        private void cbTeamConnect_Click(object sender, EventArgs e)
        {
            openELM();
        }

        private void viewInPlugInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            openELM();
        }

        private void createNewFolderStripMenuItem_Click(object sender, EventArgs e)
        {
            createNewFolder(tvProject.SelectedNode);
        }

        private void removeFolderStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode parent = tvProject.SelectedNode.Parent;
            removeFolder(tvProject.SelectedNode, parent);
        }

        private void removeFolder(TreeNode node, TreeNode parent)
        {
            // Removes a matter or entity from its parent filter on the server and drops its node.
            // It then clears the filter's cached list and child nodes, and reselects and reloads
            // the parent so the tree reflects the removal. Any other Tag does nothing. The
            // parent's Tag must be a Filter, because the cast throws otherwise.
            if (node.Tag is Matter)
            {
                TreeBuilder treeBuilder = new TreeBuilder(officeService);
                Matter matter = treeBuilder.findMatter(node);
                Filter filter = (Filter)node.Parent.Tag;
                officeService.removeMatter(matter.TypeId, filter.Id, matter.Id);
                tvProject.Nodes.Remove(node);
                if (parent != null)
                {
                    parent.Nodes.Clear();
                    officeService.ClearFilteredMatters();
                    tvProject.SelectedNode = parent;
                    this.loaderFunction(parent);
                }
            }
            else if (node.Tag is Entity)
            {
                TreeBuilder treeBuilder = new TreeBuilder(officeService);
                Entity entity = treeBuilder.findEntity(node);
                Filter filter = (Filter)node.Parent.Tag;
                officeService.removeEntity(filter.Id, entity.Id);
                tvProject.Nodes.Remove(node);
                if (parent != null)
                {
                    parent.Nodes.Clear();
                    officeService.ClearFilteredEntities();
                    tvProject.SelectedNode = parent;
                    this.loaderFunction(parent);
                }
            }
        }

        private void createNewFolder(TreeNode node)
        {
            // Prompts until a name is accepted or the user gives up. FAILED_NAME reopens the
            // prompt, prefilled with the rejected name. An empty reply, which is also what
            // InputBox returns on Cancel, ends the loop.
            FolderManager fm = new FolderManager(officeService);
            // Matter and entity nodes resolve to their root folder. Any other node's Tag is treated
            // as a folder.
            FolderObject parentFolder = (node.Tag is Matter) ? officeService.GetFolder(((Matter)node.Tag).FolderId) : (node.Tag is Entity) ? officeService.GetFolder(((Entity)node.Tag).FolderId) : (FolderObject)node.Tag;
            string message = "New Folder";
            FolderManager.CreateSubFolder result = FolderManager.CreateSubFolder.FAILED_NAME;
            while (result == FolderManager.CreateSubFolder.FAILED_NAME)
            {
                string response = Interaction.InputBox("Please enter a folder name.", "Name Required", message);
                if (response.Length > 0)
                {
                    message = response;
                    // With a null parent folder the result never changes, so only an empty reply
                    // ends the prompt.
                    if (parentFolder != null)
                    {
                        result = fm.createSubFolder(response, parentFolder);
                    }
                }
                else
                {
                    result = FolderManager.CreateSubFolder.CANCEL;
                }
            }
        }

        private void openELM()
        {
            // Finds the web address for the selected node. A matter, invoice or entity uses its
            // own Url. A folder uses the Url of its owning matter or entity, found through
            // TreeBuilder. Integration.OpenURL opens the address; if there is none, a warning is
            // shown.
            string openUrl = null;
            TreeNode node = tvProject.SelectedNode;
            if (node != null)
            {
                if (node.Tag is Matter)
                {
                    Matter matter = (Matter)node.Tag;
                    openUrl = matter.Url;
                }
                else if (node.Tag is Invoice)
                {
                    Invoice invoice = (Invoice)node.Tag;
                    openUrl = invoice.Url;
                }
                else if (node.Tag is Entity)
                {
                    Entity entity = (Entity)node.Tag;
                    openUrl = entity.Url;
                }
                else if (node.Tag is FolderObject && node.Parent.Tag != null)
                {
                    if (node.Parent.Tag is Matter)
                    {
                        Matter matter = treeBuilder.findMatter(node);
                        openUrl = matter.Url;
                    }
                    else if (node.Parent.Tag is Entity)
                    {
                        Entity entity = treeBuilder.findEntity(node);
                        openUrl = entity.Url;
                    }
                }
            }
            if (openUrl != null)
            {
                Integration.OpenURL(openUrl);
            }
            else
            {
                Global.ShowWarning("This action is not allowed.");
            }
        }

        private void cmsTeamConnect_Opening(object sender, EventArgs e)
        {
            // Sets up the tree menu for the selected node before it shows. With no node, the menu
            // is cancelled. Paging nodes hide most items and disable Paste.
            TreeNode node = tvProject.SelectedNode;
            
            if (node == null && e is CancelEventArgs)
            {
                CancelEventArgs cancel = e as CancelEventArgs;
                cancel.Cancel = true;
            }
            else if (node.Text.ToLower() == "next" || node.Text.ToLower() == "previous")
            {
                pasteStripMenuItem.Enabled = false;
                viewSummaryToolStripMenuItem.Visible = false;
                removeFolderStripMenuItem.Visible = false;
                viewInPlugInToolStripMenuItem.Visible = false;
                return;
            }
 
            else
            {
                // Paste is enabled only when the clipboard holds files and the node is not
                // read-only. View Summary shows only where nodeHasSummary agrees. The view item is
                // disabled on grouping levels. Remove Folder is always visible but is enabled only
                // where nodeCanPurge allows.
                TreeBuilder builder = new TreeBuilder(officeService);
                this.viewInPlugInToolStripMenuItem.Visible = true;
                if (copiedDocuments.Count == 0)
                {
                    pasteStripMenuItem.Enabled = false;
                }
                else
                {
                    if (!builder.isNodeReadOnly(node))
                    {
                        this.pasteStripMenuItem.Enabled = true;
                    }
                    else
                    {
                        this.pasteStripMenuItem.Enabled = false;
                    }
                    
                }

                if (!nodeHasSummary(node))
                {
                    this.viewSummaryToolStripMenuItem.Visible = false;
                }
                else
                {
                    this.viewSummaryToolStripMenuItem.Visible = true;
                }

                if (nodeHasFilterFolder(node))
                {
                    this.viewInPlugInToolStripMenuItem.Enabled = false;
                }
                else
                {
                    this.viewInPlugInToolStripMenuItem.Enabled = true;
                }

                if (builder.nodeCanPurge(node))
                {
                    this.removeFolderStripMenuItem.Visible = true;
                    this.removeFolderStripMenuItem.Enabled = true;
                }
                else
                {
                    this.removeFolderStripMenuItem.Visible = true;
                    this.removeFolderStripMenuItem.Enabled = false;
                }
            }
        }

        private bool nodeHasSummary(TreeNode treeNode)
        {
            // True for invoices, and for matters whose type, fetched by TypeId, has HasSummary
            // set. Comparing with true means that, if the flag is nullable, null counts as false.
            if(treeNode != null && treeNode.Tag is Matter)
            {
                Matter matter = (Matter)treeNode.Tag;
                MatterType matterType = this.officeService.GetMatterType(matter.TypeId);

                return matterType.HasSummary == true;
            } else if(treeNode != null && treeNode.Tag is Invoice) {
                return true;
            }
            return false;
        }

        private bool nodeHasFilterFolder(TreeNode treeNode)
        {
            // Nodes with no Tag, a matter type or a filter are grouping levels rather than
            // records.
            if(treeNode.Tag == null || treeNode.Tag is MatterType || treeNode.Tag is Filter)
            {
                return true;
            } 

            return false;
        }

        private void cbHelp_Click(object sender, EventArgs e)
        {
            // Any failure while opening the help window is shown as an error with its message.
            try
            {
                frmHelpBrowser helpBrowser = new frmHelpBrowser();
                helpBrowser.Show();
            }
            catch (Exception x)
            {
                Global.ShowError(x.Message);
            }
        }


        private void cmsDocumentListview_Opening(object sender, CancelEventArgs e)
        {
            // Records the pointer position for the click handlers, then fits the menu to the
            // selection and the server settings. With nothing selected and no right-clicked node,
            // cut, copy, delete, save and attach are turned off. Otherwise copy, save and attach
            // are on, and delete and cut follow their server settings.
            Settings settings = officeService.GetSettings();
            this.mouseLocation = System.Windows.Forms.Control.MousePosition;

            if (this.documentListView.SelectedItems.Count == 0 && rightClickNode == null)
            {
                this.cutStripMenuItem.Visible = false;
                this.cutStripMenuItem.Enabled = false;
                this.copyStripMenuItem.Enabled = false;
                this.deleteStripMenuItem.Enabled = false;
                this.deleteStripMenuItem.Visible = false;
                this.saveStripMenuItem.Enabled = false;
                attachToNewEmailToolStripMenuItem.Enabled = false;
            }
            else
            {
                this.copyStripMenuItem.Enabled = true;
                this.saveStripMenuItem.Enabled = true;
                this.attachToNewEmailToolStripMenuItem.Enabled = true;
                // Convert.ToBoolean turns a null setting into false, which hides Delete.
                // DocumentCutEnabled.Value has no such fallback.
                if (Convert.ToBoolean(settings.DocumentDeleteEnabled))
                {
                    this.deleteStripMenuItem.Visible = true;
                    this.deleteStripMenuItem.Enabled = true;
                }
                else
                {
                    this.deleteStripMenuItem.Enabled = false;
                    this.deleteStripMenuItem.Visible = false;
                }

                if (settings.DocumentCutEnabled.Value)
                {
                    this.cutStripMenuItem.Enabled = true;
                    this.cutStripMenuItem.Visible = true;
                }
                else
                {
                    this.cutStripMenuItem.Enabled = false;
                    this.cutStripMenuItem.Visible = false;
                }
            }

            if (copiedDocuments.Count == 0)
            {
                this.pasteDocStripMenuItem.Enabled = false;
            }
            else
            {
                this.pasteDocStripMenuItem.Enabled = true;
            }

            // Single-item actions need exactly one selected row or a right-clicked node. The
            // version item is also hidden unless versions are enabled.
            if (this.documentListView.SelectedItems.Count == 1 || rightClickNode != null)
            {
                editDocumentMetadataToolStripMenuItem.Enabled = true;
                viewDocumentVersionHistoryToolStripMenuItem.Enabled = true;
                if (Convert.ToBoolean(settings.VersionsEnabled))
                {
                    viewDocumentVersionHistoryToolStripMenuItem.Visible = true;
                }
                else
                {
                    viewDocumentVersionHistoryToolStripMenuItem.Visible = false;
                }
                openToolStripMenuItem.Enabled = true;
            }
            else
            {
                editDocumentMetadataToolStripMenuItem.Enabled = false;
                viewDocumentVersionHistoryToolStripMenuItem.Enabled = false;
                openToolStripMenuItem.Enabled = false;
            }
        }

        private void saveStripMenuItem_Click(object sender, EventArgs e)
        {
            // Uses the same pointer-position test as the attach action, with && pairs joined by
            // ||.
            if (this.documentListView.SelectedItems.Count > 0 && new Rectangle(documentListView.PointToScreen(new Point(0, 0)), documentListView.Bounds.Size).Contains(mouseLocation) || tvProject.SelectedNode.Tag is FileObject && new Rectangle(tvProject.PointToScreen(new Point(0, 0)), tvProject.Bounds.Size).Contains(mouseLocation))
            {
                saveSelectedDocuments();
            }
            else
            {
                Global.ShowWarning("Please ensure an item is selected to save.");
            }
        }

        private void saveSelectedDocuments()
        {
            // Builds the download list, asks for a destination and queues one FileDownloadInfo per
            // document, using the chosen path plus a backslash. List rows are copied as new
            // FileObjects holding only Id and Name. Cancelling the dialog queues nothing.
            List<FileObject> documents = new List<FileObject>();
            int count = this.documentListView.SelectedItems.Count;
            if (rightClickNode != null)
            {
                documents.Add(rightClickNode.Tag as FileObject);
                rightClickNode = null;
            }
            else if (count > 0)
            {
                foreach (ListViewItem lsvi in this.documentListView.SelectedItems)
                {
                    FileObject d = new FileObject();
                    d.Id = ((FileObject)lsvi.Tag).Id;
                    d.Name = ((FileObject)lsvi.Tag).Name;
                    if (d != null)
                    {
                        documents.Add(d);
                    }
                }
            }
            FolderBrowserDialog myFolderBrowser = new FolderBrowserDialog();
            // The description is singular only when exactly one list row is selected. A
            // right-clicked tree file with no list selection gets the plural text.
            if (documentListView.SelectedItems.Count == 1)
                myFolderBrowser.Description = "Choose destination for saved file";
            else
                myFolderBrowser.Description = "Choose destination for saved files";
            myFolderBrowser.ShowNewFolderButton = true;
            DialogResult dr = myFolderBrowser.ShowDialog();
            if (dr == DialogResult.OK)
            {
                List<FileTransferManager.FileDownloadInfo> downloadResult = new List<FileTransferManager.FileDownloadInfo>();
                foreach (FileObject d in documents)
                {

                    FileTransferManager.FileDownloadInfo downloadInfo = new FileTransferManager.FileDownloadInfo(d, myFolderBrowser.SelectedPath + "\\");
                    downloadResult.Add(downloadInfo);
                }
                if (downloadResult.Count > 0)
                {

                    List<object> callbackargs = new List<object>();
                    // Index 0 holds the queued count, which downloadFinished reads back as its
                    // target. Index 1 holds the number of selected rows.
                    callbackargs.Add(downloadResult.Count);
                    callbackargs.Add(count);
                    FileTransferManager.GetInstance().startBulkFileDownloads(downloadResult, new EventHandler<FileTransferManager.FileDownloadEventArgs>(downloadFinished), callbackargs);
                }


            }
        }

        /// <summary>
        /// Event handler for notifying the user that the downloads have all completed. 
        /// Also checks that all downloads completed correctly. Showing a warning 
        /// if it ever was not a complete success.
        /// </summary>
        /// <param name="sender">The file transfer manager instance.</param>
        /// <param name="e">Arguments that have a list of the downloads as well as information on the success/failure of that downloads and an argument for external callback objects</param>
        private void downloadFinished(object sender, FileTransferManager.FileDownloadEventArgs e)
        {
            // success counts the downloads that completed; callbackargs[0] is the number of
            // downloads queued, as set in saveSelectedDocuments.
            int success = e.transferResults.Count(r => r.success);
            int target = (int)((List<object>)e.callbackArguments)[0];

            // Success is reported only when every queued download completed and at least one was
            // queued.
            if (success == target && success > 0)
            {
                MessageBox.Show("Documents downloaded successfully");
            }
            else if (success < target)
            {
                MessageBox.Show("Some documents may not have been downloaded correctly, try again later or check with your system administrator.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            // The list reloads whatever the outcome.
            loadDocuments(tvProject.SelectedNode);

        }

        private void documentListView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Prepares a drag of the selected rows. The documents are put into a DataObject as a
            // list. If the total size is within AttachmentSizeWarning times 1024 KB, they are
            // downloaded to the session folder and added as a file drop list.
            List<FileObject> docsDrag = new List<FileObject>();
            int combinedFileSize = 0;
            if (this.documentListView.SelectedItems.Count > 0)
            {
                foreach (ListViewItem lsvi in this.documentListView.SelectedItems)
                {
                    FileObject doc = (FileObject)lsvi.Tag;
                    String sessionPath = Global.WorkingPath + @"Session Documents\" + doc.Name;
                    // Windows paths are limited to 260 characters. Long names are cut to 259
                    // characters in total, with the extension kept. The document's Name is changed
                    // to match, and the file downloaded below takes that name.
                    if (sessionPath.Length >= 260)
                    {
                        string extension = sessionPath.Substring(sessionPath.LastIndexOf('.'));
                        int extension_len = extension.Length;
                        // Example: a 270-character path ending in .docx (5 characters) keeps its
                        // first 254 characters plus .docx, 259 in all.
                        sessionPath = sessionPath.Substring(0, 260 - 1 - extension_len) + extension;
                        doc.Name = sessionPath.Substring(sessionPath.LastIndexOf('\\') + 1);
                    }
                    docsDrag.Add(doc);
                    combinedFileSize += doc.Size ?? 0;
                }
            }

            DataObject data = new DataObject();
            data.SetData(docsDrag);
            // Size is divided by 1024 in integers before conversion, so 1,500 bytes count as 1 KB.
            // A null size counts as 0. A null setting makes the comparison false and refuses the
            // drag.
            double convertedSize = Convert.ToDouble(combinedFileSize / 1024);
            double? docListMaxSize = officeService.GetSettings().AttachmentSizeWarning;
            if (convertedSize <= (docListMaxSize * 1024))
            {

                // Files must be on disk before DoDragDrop, because the drop target reads them from
                // the file drop list, which holds the paths the files were written to. This call
                // blocks until every download finishes.
                StringCollection paths = downloadDocumentsToFolder(docsDrag);
                data.SetFileDropList(paths);
                // When a drop list is present, every effect is allowed; otherwise only move and
                // scroll are.
                documentListView.DoDragDrop(data, (data.GetFileDropList() != null) ? DragDropEffects.All : (DragDropEffects.Move | DragDropEffects.Scroll));
            }
            else
            {
                Global.ShowWarning("This file is too large to drag and drop.");
            }
        }

        private void frmProjects_DragLeave(object sender, EventArgs e)
        {
            // While sizeAlert is set, leaving shows the warning 50 pixels below and to the right
            // of the pointer, unless it is already showing.
            if (sizeAlert && !warning.Visible)
            {
                warning.Location = new Point(MousePosition.X + 50, MousePosition.Y + 50);
                warning.Show();
            }
        }

        private void frmProjects_DragOver(object sender, EventArgs e)
        {
            // Dragging back over the form hides that warning.
            if (sizeAlert && warning.Visible)
            {
                warning.Hide();
            }
        }

        private void documentListView_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // While the warning is visible, it follows the pointer at a 10-pixel offset on each
            // drag query.
            if (warning.Visible)
            {
                warning.Location = new Point(MousePosition.X + 10, MousePosition.Y + 10);
                warning.Refresh();
            }
        }

        /// <summary>
        /// This function handles the downloading of a collection of documents. It downloads a collection of files to the specified directory or if
        /// a directory is not specified, to the session repository. This is a blocking method.
        /// </summary>
        /// <param name="documents">A collection of documents to be downloaded to the user folder.</param>
        /// <param name="directory">Destination directory for the desired download collection</param>
        /// <returns>A collection of documents which have been successfully downloaded to the user machine.</returns>
        private StringCollection downloadDocumentsToFolder(List<FileObject> documents, string directory = null, bool canCancel = false)
        {
            // For each document, characters not allowed in file names and then in paths are
            // removed. Paths of 240 or more characters are cut to 239 with the extension kept; for
            // example, a 250-character path ending in .pdf keeps 235 characters plus .pdf. Written
            // paths are returned. A missing document sets a flag, which shows one warning and
            // reloads the list after the loop.
            DocumentManager documentManager = new DocumentManager(officeService);
            Settings settings = officeService.GetSettings();
            StringCollection filesDownloaded = new StringCollection();
            bool custom;
            bool errorWithDownload = false;
            frmTransferProgress transferprogress = null;

            if (documents.Count > 0)
            {
                // The progress step is 100 divided by the count in integers. For example, 4
                // documents give 25 each.
                transferprogress = new frmTransferProgress("Downloading Documents...", System.Windows.Forms.FormStartPosition.CenterScreen, (100 / documents.Count));
            }
            if (directory == null)
            {
                // Without a directory, files go to the session folder, which is created if
                // missing.
                directory = Global.WorkingPath + @"Session Documents\";
                if (!Directory.Exists((Global.WorkingPath + @"Session Documents\")))
                {
                    Directory.CreateDirectory(Global.WorkingPath + @"Session Documents\");
                }
                custom = false;
            }
            else
            {
                custom = true;
            }
            foreach (FileObject d in documents)
            {
                if (d != null)
                {
                    string file_name = d.Name;
                    string invalid = new string(Path.GetInvalidFileNameChars());
                    Regex containsABadCharacter = new Regex("[" + Regex.Escape(invalid) + "]");
                    file_name = containsABadCharacter.Replace(file_name, "");
                    transferprogress.update(file_name);
                    string path = directory + file_name;

                    invalid = new string(Path.GetInvalidPathChars());
                    containsABadCharacter = new Regex("[" + Regex.Escape(invalid) + "]");
                    path = containsABadCharacter.Replace(path, "");
                    FileStream fs = null;
                    BinaryWriter w = null;
                    string extension = Path.GetExtension(path);
                    int extension_len = extension.Length;
                    if (path.Length >= 240)
                    {
                        path = path.Substring(0, 240 - 1 - extension_len) + extension;
                    }
                    // Only a caller-chosen directory gets a free "(n)" name. In the session
                    // folder, FileMode.Create overwrites a file with the same name.
                    if (custom)
                    {
                        path = appendFileName(path);
                    }

                    try
                    {
                        fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
                        w = new BinaryWriter(fs);
                        // Content already on the object, with a content type, is written without a
                        // server call.
                        if (d.ContentType != null && d.Content != null && d.Content.Content != null)
                        {
                            w.Write(d.Content.Content);
                            filesDownloaded.Add(path);
                        }
                        else if (d.Id != null)
                        {
                            FileObject tempDoc = officeService.GetFile(d.Id, true);
                            if (tempDoc != null)
                            {
                                // The fetched content is stored on the document object itself, so
                                // later use of that object has it.
                                d.Content = tempDoc.Content;
                            }
                            if (d.Content != null)
                            {
                                w.Write(d.Content.Content);
                                filesDownloaded.Add(path);
                            }
                            else
                            {
                                errorWithDownload = true;
                            }
                        }
                    }
                    catch (IOException ex)
                    {
                        Global.HandleError(ex);
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            fs.Close();
                            fs = null;
                        }
                        if (w != null)
                        {
                            w.Close();
                            w = null;
                        }
                    }
                }
                else
                {
                    errorWithDownload = true;
                }
            }
            if (transferprogress != null)
            {
                transferprogress.close();
            }
            if (errorWithDownload)
            {
                Global.ShowWarning("One or more of the selected documents is no longer present in the " + (settings.SystemName ?? "System") + " database. Please refresh your " + (settings.SystemName ?? "System") + " view.");
                loadDocuments(tvProject.SelectedNode);
            }
            return filesDownloaded;
        }

        /// <summary>
        /// Cleans up all documents that were downloaded last session or placed in the session repository.
        /// </summary>
        private void cleanUpSessionDocuments()
        {
            // Deletes every file directly inside the session folder; subfolders are left alone.
            // The loop sits inside one try, so the first file that cannot be deleted stops the
            // rest and is only logged.
            DirectoryInfo di = new DirectoryInfo(Global.WorkingPath + @"Session Documents\");
            try
            {
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Appends (#) to the specified fileName and returns the new fileName
        /// </summary>
        /// <param name="fileName">filename</param>
        /// <returns>String - the calculated file name appended with (#) convention</returns>
        private string appendFileName(string fileName)
        {
            // Loops until FileInfo reports no file at the name. The marker goes before the last
            // dot in the whole path. For example, report.pdf taken becomes report(1).pdf; if that
            // is taken too, it becomes report(2).pdf.
            FileInfo tempFileInfo = new FileInfo(fileName);
            int labelAppendCounter = 1, marker = 0;
            bool labelPresent = false;
            int loc = fileName.LastIndexOf('.');
            while (tempFileInfo.Exists)
            {
                if (!labelPresent)
                {
                    if (loc != -1)
                    {
                        fileName = fileName.Insert(loc, "(" + labelAppendCounter + ")");
                        labelPresent = true;
                    }
                    else
                    {
                        fileName = fileName + "(" + labelAppendCounter + ")";
                    }
                }
                else
                {
                    // Replaces the previous "(n)" marker, so "report(1).pdf" becomes "report(2).pdf"
                    // rather than "report(1)(2).pdf", and "report(9).pdf" becomes "report(10).pdf".
                    fileName = fileName.Remove(loc, ("(" + (labelAppendCounter - 1) + ")").Length);
                    fileName = fileName.Insert(loc, "(" + labelAppendCounter + ")");
                }

                labelAppendCounter++;
                tempFileInfo = new FileInfo(fileName);
            }
            return fileName;
        }

        private void documentListView_DoubleClick(object sender, EventArgs e)
        {
            // Shows the first item of the folder open in Outlook's active explorer, if it is a
            // mail or document item. Outlook collections start at index 1. Errors, such as an
            // empty folder, go to Global.HandleError.
            Explorer activeExplorer = AddinModule.CurrentInstance.OutlookApp.ActiveExplorer();
            Items items = activeExplorer.CurrentFolder.Items;

            try
            {
                object item = items[1];
                if (item is MailItem)
                {
                    MailItem mail = (MailItem)item;
                    mail.Display();
                }
                else if (item is DocumentItem)
                {
                    DocumentItem iDocument = (DocumentItem)item;
                    iDocument.Display();
                }
            }
            catch (Exception ex)
            {
                Global.HandleError(ex);
            }
        }

        private void getServerSideColumnSettings()
        {
            // Applies the server's column rules to the headers stored in UserSettings. Each rule
            // key is turned into a header text by matchColText. The header's Accessible flag
            // follows the rule, and a false rule also hides it. A true rule leaves visibility to
            // the user's own setting.
            try
            {
                ServerSideSettings settings = new ServerSideSettings(officeService.GetSettings());
                Dictionary<string, bool> columnSettings = settings.columnSettings;
                Dictionary<string, string> colMapping = matchColText(columnSettings);
                if (columnSettings != null)
                {
                    foreach (string s in columnSettings.Keys)
                    {
                        // A key with no mapping, or a header text missing from ColumnHeaders,
                        // throws here. The exception goes to Global.HandleError, and the remaining
                        // keys are skipped.
                        Galsator.Common.Helpers.ColumnHeaderExt hdr = UserSettings.getInstance().ColumnHeaders[colMapping[s]];
                        hdr.Accessible = columnSettings[s];
                        if (!columnSettings[s]) hdr.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.HandleError(ex);
            }
        }
        private Dictionary<string, string> matchColText(Dictionary<string, bool> colSettings)
        {
            // Keys other than the ten listed are left out of the result.
            Dictionary<string, string> colMapping = new Dictionary<string, string>();
            foreach (string s in colSettings.Keys)
            {
                switch (s)
                {
                    case "ViewFileName":
                        colMapping[s] = "File Name";
                        break;
                    case "ViewAuthor":
                        colMapping[s] = "Author";
                        break;
                    case "ViewCategory":
                        colMapping[s] = "Category";
                        break;
                    case "ViewCreatedOn":
                        colMapping[s] = "Date Created";
                        break;
                    case "ViewLastModifiedOn":
                        colMapping[s] = "Date Modified";
                        break;
                    case "ViewFileSize":
                        colMapping[s] = "File Size";
                        break;
                    case "ViewType":
                        colMapping[s] = "File Type";
                        break;
                    case "ViewCC":
                        colMapping[s] = "CC";
                        break;
                    case "ViewTo":
                        colMapping[s] = "To";
                        break;
                    case "ViewSubject":
                        colMapping[s] = "Subject";
                        break;
                    default:
                        break;
                }
            }
            return colMapping;
        }

        public void createColumnHeaders()
        {
            // Clear removes both the list's rows and its columns. Only headers marked visible are
            // added, as clones, in the order ColumnHeaders.Values yields them, so the stored
            // headers themselves are never attached to the list. createLvsiList and the saved sort
            // column depend on this column order.
            this.documentListView.Clear();
            UserSettings settings = UserSettings.getInstance();
            List<Galsator.Common.Helpers.ColumnHeaderExt> vis = new List<Galsator.Common.Helpers.ColumnHeaderExt>();
            foreach (Galsator.Common.Helpers.ColumnHeaderExt hdr in settings.ColumnHeaders.Values)
            {
                if (hdr.Visible == true)
                {
                    vis.Add((Galsator.Common.Helpers.ColumnHeaderExt)hdr.Clone());
                }
            }
            this.documentListView.Columns.AddRange(vis.ToArray());

        }

        private void frmProjects_ADXAfterFormHide(object sender, AddinExpress.OL.ADXOlForm.ADXAfterFormHideEventArgs e)
        {
            // Saves user settings each time the panel hides, so the column and sort settings read
            // elsewhere in this class persist.
            UserSettings.getInstance().save(true);
        }

        #region keyboard commands


        private void documentListView_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes files, Ctrl+C copies, Ctrl+X cuts and Ctrl+V pastes into the selected
            // node's folder. Modifiers must equal Control exactly, so Ctrl+Shift+C does nothing.
            if (e.KeyCode == Keys.Delete)
            {
                this.deleteDocuments();
            }
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.C)
            {
                this.cutCopyItems(false);
            }
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.X)
            {
                this.cutCopyItems(true);

            }
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.V)
            {
                // Unlike the Paste menu item, the keyboard paste does nothing with an empty
                // clipboard and does not rebuild the node's subfolders afterwards.
                if (copiedDocuments.Count != 0)
                {
                    TreeNode node = tvProject.SelectedNode;
                    // The keyboard paste treats any Tag other than a matter or entity as the target
                    // folder.
                    FolderObject folder = (node.Tag is Matter) ? officeService.GetFolder(((Matter)node.Tag).FolderId) : (node.Tag is Entity) ? officeService.GetFolder(((Entity)node.Tag).FolderId) : (FolderObject)node.Tag;
                    DocumentMover documentMover = new DocumentMover();
                    documentMover.moveDocuments(officeService, copiedDocuments, folder, cutAction, loadDocuments, node);
                }
            }
        }
        #endregion



        private void documentListView_MouseDown(object sender, MouseEventArgs e)
        {
            // On a right press with nothing selected, the row under the pointer is selected so the
            // menu has a target. An existing selection is kept even when the press lands on
            // another row. The menu is then shown at the pointer.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                ListViewHitTestInfo info = this.documentListView.HitTest(e.X, e.Y);
                if(this.documentListView.SelectedItems.Count == 0 && info.Item != null)
                {
                    info.Item.Selected = true;
                }
                
               this.cmsDocumentListview.Show(new Point(MousePosition.X, MousePosition.Y));
            }
        }

        private void cbVersion_Click(object sender, EventArgs e)
        {
            // The version text's {plugin} placeholder is filled with "Outlook".
            Global.ShowInfo(Global.getVersionString(this.GetType()).Replace("{plugin}", "Outlook"));
        }

        private void cmsDocumentListview_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // Keeps rightClickNode only when an item was clicked, so that item's handler can still
            // read it. Any other close drops it, so a later list action uses the list selection.
            if (e.CloseReason != ToolStripDropDownCloseReason.ItemClicked)
            {
                rightClickNode = null;
            }
        }


        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A pending tree right-click decides the source. The list selection is used only when
            // no tree node was right-clicked. The right-click is used once and then cleared.
            if (documentListView.SelectedItems.Count != 0 && rightClickNode == null)
                openDocument(this.documentListView.SelectedItems[0].Tag as FileObject);
            else if (tvProject.SelectedNode.Tag is FileObject && rightClickNode != null)
                openDocument(tvProject.SelectedNode.Tag as FileObject);
            rightClickNode = null;
        }

        private void openDocument(FileObject doc)
        {
            // Fetches the file with its content and writes it into the TempDownload folder under
            // its name, with invalid characters removed. Paths of 150 or more characters are cut
            // to 149 with the extension kept; for example, a 160-character path ending in .xlsx
            // keeps 144 characters plus .xlsx. An existing file with that name is overwritten. A
            // file gone from the server shows an error and triggers a full refresh.
            string documentId = doc.Id;
            doc = officeService.GetFile(doc.Id, true);
            if (doc != null)
            {
                string folder = Global.WorkingPath + @"TempDownload\";
                System.IO.Directory.CreateDirectory(folder);
                string invalid = new string(Path.GetInvalidFileNameChars());
                Regex containsABadCharacter = new Regex("[" + Regex.Escape(invalid) + "]");
                string fileName = containsABadCharacter.Replace(doc.Name ?? String.Empty, "");
                folder = folder + fileName;
                FileStream fs = null;
                BinaryWriter w = null;
                try
                {
                    string extension = System.IO.Path.GetExtension(folder);
                    int extension_len = extension.Length;
                    if (folder.Length >= 150)
                    {
                        folder = folder.Substring(0, 150 - 1 - extension_len) + extension;
                    }
                    fs = new FileStream(folder, FileMode.Create, FileAccess.Write, FileShare.Read);
                    w = new BinaryWriter(fs);
                    if (doc.Content != null)
                    {
                        w.Write(doc.Content.Content);
                    }
                    // The file is closed first, so the program finds it complete and free. Opens
                    // the file with the program Windows associates with its extension. A document
                    // with no content still opens as an empty file.
                    w.Close();
                    System.Diagnostics.Process.Start(folder);
                }
                catch (Exception ex)
                {
                    Global.HandleError(ex);
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                        fs = null;
                    }
                    if (w != null)
                    {
                        w.Close();
                        w = null;
                    }
                }
            }
            else
            {
                Global.ShowError("This file has been deleted from the " + (officeService.GetSettings().SystemName ?? "System") + " database.", null);
                refresh();
            }
        }

        private List<string> createLvsiList(Dictionary<string, string> docFields)
        {
            // Returns one cell text per column, in column order, looked up by header text. A
            // column with no matching field gets a single space. The first entry becomes the row's
            // text and the rest its subitems.
            List<string> lvsi = new List<string>();
            foreach (Galsator.Common.Helpers.ColumnHeaderExt hdr in this.documentListView.Columns)
            {
                string item = null;
                if (docFields.ContainsKey(hdr.Text)) item = docFields[hdr.Text];
                else item = " ";
                lvsi.Add(item);
            }
            return lvsi;
        }

        private void CbSearch_Click(object sender, EventArgs e)
        {
            // Opens search as a modal dialog and passes refresh as its callback.
            frmSearch search = new frmSearch(officeService, true, refresh);
            search.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            search.ShowDialog();
        }

        private void viewSummaryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A folder node resolves to its owning matter through TreeBuilder.findMatter. An
            // invoice node opens the invoice summary with its sibling nodes and refresh. Any other
            // Tag throws.
            TreeNode selectedNode = tvProject.SelectedNode;
            Matter matter  = null;
            Invoice invoice = null;
            frmStatusSummary frmStatusSummary = null;
            frmInvoiceSummary frmInvoice = null;

            if (selectedNode.Tag is FolderObject)
            {
                matter = treeBuilder.findMatter(selectedNode);
            }
            else if (selectedNode.Tag is Matter)
            {
                matter = (Matter)selectedNode.Tag;
            }
            else if(selectedNode.Tag is Invoice) {
                invoice = (Invoice)selectedNode.Tag;
            }
            else
            {
                throw new Exception();
            }

            if (matter != null)
            {
                frmStatusSummary = new frmStatusSummary(matter, officeService);
                frmStatusSummary.Show(this);
            } else if (invoice != null) {
                frmInvoice = new frmInvoiceSummary(selectedNode, selectedNode.Parent.Nodes, officeService, refresh);
                frmInvoice.Show(this);
            }
        }

        private void frmProjects_DragLeave(object sender, DragEventArgs e)
        {

        }

        /// <summary>
        /// Native Windows theming call. An appName of "explorer" with a null part list applies the
        /// Explorer style to the given window.
        /// </summary>
        [DllImport("uxtheme.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hWnd, string appName, string partList);

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container owns the image list and the context menus, so disposing it
            // releases them.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmProjects));
            this.iconImageList = new System.Windows.Forms.ImageList(this.components);
            this.cmsTeamConnect = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.viewInPlugInToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.createNewFolderStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeFolderStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewSummaryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsDocumentListview = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteDocStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cutStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.attachToNewEmailToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editDocumentMetadataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewDocumentVersionHistoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.cmsInvoiceListView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.projectToolStrip = new System.Windows.Forms.ToolStrip();
            this.cbRefresh = new System.Windows.Forms.ToolStripButton();
            this.projectToolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cbSearch = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.cbOfficeLink = new System.Windows.Forms.ToolStripButton();
            this.projectToolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.cbVersion = new System.Windows.Forms.ToolStripButton();
            this.cbHelp = new System.Windows.Forms.ToolStripButton();
            this.projectToolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnLoadSpinner = new System.Windows.Forms.ToolStripButton();
            this.loadingLabel = new System.Windows.Forms.ToolStripLabel();
            this.pnlContainerHolder = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tvProject = new ProjectTree();
            this.documentListView = new DocumentList();
            this.cmsTeamConnect.SuspendLayout();
            this.cmsDocumentListview.SuspendLayout();
            this.projectToolStrip.SuspendLayout();
            this.pnlContainerHolder.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // iconImageList
            // 
            this.iconImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconImageList.ImageStream")));
            this.iconImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.iconImageList.Images.SetKeyName(0, "document.png");
            this.iconImageList.Images.SetKeyName(1, "calendar.gif");
            this.iconImageList.Images.SetKeyName(2, "task.png");
            this.iconImageList.Images.SetKeyName(3, "stock_filter_navigator.png");
            this.iconImageList.Images.SetKeyName(4, "stock_filter_data_by_criteria.png");
            this.iconImageList.Images.SetKeyName(5, "email.gif");
            this.iconImageList.Images.SetKeyName(6, "icon_file_xls16.gif");
            this.iconImageList.Images.SetKeyName(7, "icon_file_image.gif");
            this.iconImageList.Images.SetKeyName(8, "pdf.gif");
            this.iconImageList.Images.SetKeyName(9, "ppt.gif");
            this.iconImageList.Images.SetKeyName(10, "txt.gif");
            this.iconImageList.Images.SetKeyName(11, "word.gif");
            this.iconImageList.Images.SetKeyName(12, "xml.gif");
            this.iconImageList.Images.SetKeyName(13, "downarrow.png");
            this.iconImageList.Images.SetKeyName(14, "uparrow.png");
            this.iconImageList.Images.SetKeyName(15, "transparent.png");
            this.iconImageList.Images.SetKeyName(16, "project.png");
            this.iconImageList.Images.SetKeyName(17, "search.png");
            this.iconImageList.Images.SetKeyName(18, "folder.png");
            this.iconImageList.Images.SetKeyName(19, "icon_folder_closed16.gif");
            this.iconImageList.Images.SetKeyName(20, "PaperClip-512.png");
            this.iconImageList.Images.SetKeyName(21, "invoice.png");
            // 
            // cmsTeamConnect
            // 
            this.cmsTeamConnect.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewInPlugInToolStripMenuItem,
            this.createNewFolderStripMenuItem,
            this.removeFolderStripMenuItem,
            this.viewSummaryToolStripMenuItem,
            this.pasteStripMenuItem});
            this.cmsTeamConnect.Name = "cmsTeamConnect";
            this.cmsTeamConnect.Size = new System.Drawing.Size(173, 114);
            this.cmsTeamConnect.Opening += new System.ComponentModel.CancelEventHandler(this.cmsTeamConnect_Opening);
            // 
            // viewInPlugInToolStripMenuItem
            // 
            this.viewInPlugInToolStripMenuItem.Name = "viewInPlugInToolStripMenuItem";
            this.viewInPlugInToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.viewInPlugInToolStripMenuItem.Text = "View in Office Link";
            this.viewInPlugInToolStripMenuItem.Click += new System.EventHandler(this.viewInPlugInToolStripMenuItem_Click);
            // 
            // createNewFolderStripMenuItem
            // 
            this.createNewFolderStripMenuItem.Name = "createNewFolderStripMenuItem";
            this.createNewFolderStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.createNewFolderStripMenuItem.Text = "Create Sub-Folder";
            this.createNewFolderStripMenuItem.Click += new System.EventHandler(this.createNewFolderStripMenuItem_Click);
            // 
            // removeFolderStripMenuItem
            // 
            this.removeFolderStripMenuItem.Name = "removeFolderStripMenuItem";
            this.removeFolderStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.removeFolderStripMenuItem.Text = "Remove Folder";
            this.removeFolderStripMenuItem.Click += new System.EventHandler(this.removeFolderStripMenuItem_Click);
            // 
            // viewSummaryToolStripMenuItem
            // 
            this.viewSummaryToolStripMenuItem.Name = "viewSummaryToolStripMenuItem";
            this.viewSummaryToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.viewSummaryToolStripMenuItem.Text = "View Summary";
            this.viewSummaryToolStripMenuItem.Click += new System.EventHandler(this.viewSummaryToolStripMenuItem_Click);
            // 
            // pasteStripMenuItem
            // 
            this.pasteStripMenuItem.Name = "pasteStripMenuItem";
            this.pasteStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.pasteStripMenuItem.Text = "Paste";
            this.pasteStripMenuItem.Click += new System.EventHandler(this.pasteStripMenuItem_Click);
            // 
            // cmsDocumentListview
            // 
            this.cmsDocumentListview.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyStripMenuItem,
            this.deleteStripMenuItem,
            this.saveStripMenuItem,
            this.pasteDocStripMenuItem,
            this.cutStripMenuItem,
            this.attachToNewEmailToolStripMenuItem,
            this.editDocumentMetadataToolStripMenuItem,
            this.viewDocumentVersionHistoryToolStripMenuItem,
            this.openToolStripMenuItem});
            this.cmsDocumentListview.Name = "cmsDocumentListView";
            this.cmsDocumentListview.Size = new System.Drawing.Size(241, 202);
            this.cmsDocumentListview.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.cmsDocumentListview_Closed);
            this.cmsDocumentListview.Opening += new System.ComponentModel.CancelEventHandler(this.cmsDocumentListview_Opening);
            // 
            // copyStripMenuItem
            // 
            this.copyStripMenuItem.Name = "copyStripMenuItem";
            this.copyStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.copyStripMenuItem.Text = "Copy";
            this.copyStripMenuItem.Click += new System.EventHandler(this.copyStripMenuItem_Click);
            // 
            // deleteStripMenuItem
            // 
            this.deleteStripMenuItem.Name = "deleteStripMenuItem";
            this.deleteStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.deleteStripMenuItem.Text = "Delete";
            this.deleteStripMenuItem.Click += new System.EventHandler(this.deleteStripMenuItem_Click);
            // 
            // saveStripMenuItem
            // 
            this.saveStripMenuItem.Name = "saveStripMenuItem";
            this.saveStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.saveStripMenuItem.Text = "Save";
            this.saveStripMenuItem.Click += new System.EventHandler(this.saveStripMenuItem_Click);
            // 
            // pasteDocStripMenuItem
            // 
            this.pasteDocStripMenuItem.Name = "pasteDocStripMenuItem";
            this.pasteDocStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.pasteDocStripMenuItem.Text = "Paste";
            this.pasteDocStripMenuItem.Click += new System.EventHandler(this.pasteStripMenuItem_Click);
            // 
            // cutStripMenuItem
            // 
            this.cutStripMenuItem.Name = "cutStripMenuItem";
            this.cutStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.cutStripMenuItem.Text = "Cut";
            this.cutStripMenuItem.Click += new System.EventHandler(this.cutStripMenuItem_Click);
            // 
            // attachToNewEmailToolStripMenuItem
            // 
            this.attachToNewEmailToolStripMenuItem.Name = "attachToNewEmailToolStripMenuItem";
            this.attachToNewEmailToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.attachToNewEmailToolStripMenuItem.Text = "Attach to new email";
            this.attachToNewEmailToolStripMenuItem.Click += new System.EventHandler(this.attachToNewEmailToolStripMenuItem_Click);
            // 
            // editDocumentMetadataToolStripMenuItem
            // 
            this.editDocumentMetadataToolStripMenuItem.Name = "editDocumentMetadataToolStripMenuItem";
            this.editDocumentMetadataToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.editDocumentMetadataToolStripMenuItem.Text = "Edit Document Metadata";
            this.editDocumentMetadataToolStripMenuItem.Click += new System.EventHandler(this.editDocumentMetadataToolStripMenuItem_Click);
            // 
            // viewDocumentVersionHistoryToolStripMenuItem
            // 
            this.viewDocumentVersionHistoryToolStripMenuItem.Name = "viewDocumentVersionHistoryToolStripMenuItem";
            this.viewDocumentVersionHistoryToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.viewDocumentVersionHistoryToolStripMenuItem.Text = "View Document Version History";
            this.viewDocumentVersionHistoryToolStripMenuItem.Click += new System.EventHandler(this.viewDocumentVersionHistoryToolStripMenuItem_Click);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // cmsInvoiceListView
            // 
            this.cmsInvoiceListView.Name = "cmsInvoiceListView";
            this.cmsInvoiceListView.Size = new System.Drawing.Size(61, 4);
            // 
            // projectToolStrip
            // 
            this.projectToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cbRefresh,
            this.projectToolStripSeparator1,
            this.cbSearch,
            this.toolStripSeparator4,
            this.cbOfficeLink,
            this.projectToolStripSeparator2,
            this.cbVersion,
            this.cbHelp,
            this.projectToolStripSeparator3,
            this.btnLoadSpinner,
            this.loadingLabel});
            this.projectToolStrip.Location = new System.Drawing.Point(0, 0);
            this.projectToolStrip.Name = "projectToolStrip";
            this.projectToolStrip.Size = new System.Drawing.Size(334, 25);
            this.projectToolStrip.TabIndex = 5;
            // 
            // cbRefresh
            // 
            this.cbRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cbRefresh.Image = global::SolsaRio.Properties.Resources.refresh16x16;
            this.cbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cbRefresh.Name = "cbRefresh";
            this.cbRefresh.Size = new System.Drawing.Size(23, 22);
            this.cbRefresh.Text = "Refresh Documents";
            this.cbRefresh.ToolTipText = "Refresh Documents";
            this.cbRefresh.Click += new System.EventHandler(this.refresh_Click);
            // 
            // projectToolStripSeparator1
            // 
            this.projectToolStripSeparator1.Name = "projectToolStripSeparator1";
            this.projectToolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // cbSearch
            // 
            this.cbSearch.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cbSearch.Image = global::SolsaRio.Properties.Resources.icon_search16;
            this.cbSearch.Name = "cbSearch";
            this.cbSearch.Size = new System.Drawing.Size(23, 22);
            this.cbSearch.Text = "Search";
            this.cbSearch.Click += new System.EventHandler(this.CbSearch_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // cbOfficeLink
            // 
            this.cbOfficeLink.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cbOfficeLink.Image = global::SolsaRio.Properties.Resources.earth;
            this.cbOfficeLink.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cbOfficeLink.Name = "cbOfficeLink";
            this.cbOfficeLink.Size = new System.Drawing.Size(23, 22);
            this.cbOfficeLink.Text = "Open Office Link";
            this.cbOfficeLink.Click += new System.EventHandler(this.cbTeamConnect_Click);
            // 
            // projectToolStripSeparator2
            // 
            this.projectToolStripSeparator2.Name = "projectToolStripSeparator2";
            this.projectToolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // cbVersion
            // 
            this.cbVersion.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cbVersion.Image = ((System.Drawing.Image)(resources.GetObject("cbVersion.Image")));
            this.cbVersion.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cbVersion.Name = "cbVersion";
            this.cbVersion.Size = new System.Drawing.Size(23, 22);
            this.cbVersion.Text = "Version";
            this.cbVersion.Click += new System.EventHandler(this.cbVersion_Click);
            // 
            // cbHelp
            // 
            this.cbHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cbHelp.Image = global::SolsaRio.Properties.Resources.help2;
            this.cbHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cbHelp.Name = "cbHelp";
            this.cbHelp.Size = new System.Drawing.Size(23, 22);
            this.cbHelp.Text = "Help";
            this.cbHelp.Click += new System.EventHandler(this.cbHelp_Click);
            // 
            // projectToolStripSeparator3
            // 
            this.projectToolStripSeparator3.Name = "projectToolStripSeparator3";
            this.projectToolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // btnLoadSpinner
            // 
            this.btnLoadSpinner.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnLoadSpinner.Image = ((System.Drawing.Image)(resources.GetObject("btnLoadSpinner.Image")));
            this.btnLoadSpinner.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLoadSpinner.Name = "btnLoadSpinner";
            this.btnLoadSpinner.Size = new System.Drawing.Size(23, 22);
            // 
            // loadingLabel
            // 
            this.loadingLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.loadingLabel.Name = "loadingLabel";
            this.loadingLabel.Size = new System.Drawing.Size(91, 22);
            this.loadingLabel.Text = "Not Connected";
            // 
            // pnlContainerHolder
            // 
            this.pnlContainerHolder.Controls.Add(this.splitContainer1);
            this.pnlContainerHolder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainerHolder.Location = new System.Drawing.Point(0, 25);
            this.pnlContainerHolder.Name = "pnlContainerHolder";
            this.pnlContainerHolder.Size = new System.Drawing.Size(334, 292);
            this.pnlContainerHolder.TabIndex = 6;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tvProject);
            this.splitContainer1.Panel1MinSize = 50;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.documentListView);
            this.splitContainer1.Size = new System.Drawing.Size(334, 292);
            this.splitContainer1.SplitterDistance = 149;
            this.splitContainer1.TabIndex = 7;
            // 
            // tvProject
            // 
            this.tvProject.AllowDrop = true;
            this.tvProject.ContextMenuStrip = this.cmsTeamConnect;
            this.tvProject.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvProject.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.tvProject.HideSelection = false;
            this.tvProject.HotTracking = true;
            this.tvProject.ImageIndex = 0;
            this.tvProject.ImageList = this.iconImageList;
            this.tvProject.Location = new System.Drawing.Point(0, 0);
            this.tvProject.Name = "tvProject";
            this.tvProject.SelectedImageIndex = 0;
            this.tvProject.ShowLines = false;
            this.tvProject.Size = new System.Drawing.Size(334, 149);
            this.tvProject.TabIndex = 0;
            this.tvProject.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.tvProject_AfterCollapse);
            this.tvProject.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvProject_AfterExpand);
            this.tvProject.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvProject_NodeMouseDoubleClick);
            this.tvProject.DragOver += new System.Windows.Forms.DragEventHandler(this.frmProjects_DragLeave);
            this.tvProject.DragLeave += new System.EventHandler(this.frmProjects_DragOver);
            // 
            // documentListView
            // 
            this.documentListView.AllowColumnReorder = true;
            this.documentListView.AllowDrop = true;
            this.documentListView.ContextMenuStrip = this.cmsDocumentListview;
            this.documentListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.documentListView.Folder = null;
            this.documentListView.FullRowSelect = true;
            this.documentListView.GridLines = true;
            this.documentListView.HideSelection = false;
            this.documentListView.Location = new System.Drawing.Point(0, 0);
            this.documentListView.Name = "documentListView";
            this.documentListView.Size = new System.Drawing.Size(334, 139);
            this.documentListView.SmallImageList = this.iconImageList;
            this.documentListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.documentListView.TabIndex = 4;
            this.documentListView.UseCompatibleStateImageBehavior = false;
            this.documentListView.View = System.Windows.Forms.View.Details;
            this.documentListView.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.documentListView_BeforeLabelEdit);
            this.documentListView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.documentListView_ItemDrag);
            this.documentListView.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.documentListView_QueryContinueDrag);
            this.documentListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.documentListView_KeyDown);
            this.documentListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.documentListView_MouseClick);
            this.documentListView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.documentListView_MouseDown);
            // 
            // frmProjects
            // 
            this.AllowDrop = true;
            this.ClientSize = new System.Drawing.Size(334, 317);
            this.Controls.Add(this.pnlContainerHolder);
            this.Controls.Add(this.projectToolStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MinimumSize = new System.Drawing.Size(100, 100);
            this.Name = "frmProjects";
            this.Text = "Office Link";
            this.ADXAfterFormHide += new AddinExpress.OL.ADXOlForm.ADXAfterFormHideEventHandler(this.frmProjects_ADXAfterFormHide);
            this.Load += new System.EventHandler(this.frmProjects_Load);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.frmProjects_DragOver);
            this.DragLeave += new System.EventHandler(this.frmProjects_DragLeave);
            this.cmsTeamConnect.ResumeLayout(false);
            this.cmsDocumentListview.ResumeLayout(false);
            this.projectToolStrip.ResumeLayout(false);
            this.projectToolStrip.PerformLayout();
            this.pnlContainerHolder.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }



        /// <summary>
        /// Signature used by loaderFunction to Invoke loadFolders on the UI thread.
        /// </summary>
        public delegate void LoadFoldersDelegate(TreeNode selectedNode);
        public delegate void LoadProjectDocumentFoldersDelegate(TreeNode node);

        #endregion

        //cmsDocumentList documentListView droplist actions
        public MouseEventArgs eMouse;
        /// <summary>
        /// Row hit by the last left click on the list, or null. The next click compares against it
        /// to detect a second click on the same row.
        /// </summary>
        private ListViewItem clickedRow;
        /// <summary>
        /// The interval is the system double-click time, so a rename starts only once a second
        /// click can no longer turn into a double-click.
        /// </summary>
        private readonly System.Windows.Forms.Timer renameTimer = new System.Windows.Forms.Timer { Interval = SystemInformation.DoubleClickTime };
        private System.Windows.Forms.ImageList iconImageList;
        private System.Windows.Forms.ToolStripMenuItem viewInPlugInToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem createNewFolderStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeFolderStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cutStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteDocStripMenuItem;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        public System.Windows.Forms.ContextMenuStrip cmsDocumentListview;
        public System.Windows.Forms.ContextMenuStrip cmsTeamConnect;
        private System.Windows.Forms.ToolStripMenuItem attachToNewEmailToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editDocumentMetadataToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewDocumentVersionHistoryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;

        private System.Windows.Forms.ToolStripMenuItem viewSummaryToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip cmsInvoiceListView;

        //toolbar of project panel
        private System.Windows.Forms.ToolStrip projectToolStrip;
        private System.Windows.Forms.ToolStripButton cbRefresh;
        private System.Windows.Forms.ToolStripSeparator projectToolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton cbOfficeLink;
        private System.Windows.Forms.ToolStripSeparator projectToolStripSeparator2;
        private System.Windows.Forms.ToolStripButton cbVersion;
        private System.Windows.Forms.ToolStripButton cbHelp;
        private System.Windows.Forms.ToolStripButton cbSearch;
        private System.Windows.Forms.ToolStripSeparator projectToolStripSeparator3;
        private System.Windows.Forms.ToolStripLabel loadingLabel;
        private System.Windows.Forms.Panel pnlContainerHolder;
        private System.Windows.Forms.SplitContainer splitContainer1;

        /// <summary>
        /// Public; frmLabelEdit and frmDocumentEdit are given the tree directly, and frmLabelEdit
        /// the list as well.
        /// </summary>
        public ProjectTree tvProject;
        public DocumentList documentListView;
        private System.Windows.Forms.ToolStripButton btnLoadSpinner;
    }
}
