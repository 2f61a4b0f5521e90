/*
 * Shows Outlook appointments in a tree pane that is built in stages and filled as the user opens
 * nodes. The first build adds an unassigned folder, filled at once with appointments that have no
 * matter, and then the matter-type folders. Selecting or expanding a node calls CreateChildNodes,
 * which picks by the node's Tag type whether to add filter nodes, a page of matter nodes or
 * appointment nodes. Double-clicking opens the linked Outlook item or moves between pages of
 * matters. The filter button swaps the tree for a flat filtered view. Leaving the filter, entering
 * the pane and the refresh paths all rebuild the full tree.
 */
using AddinExpress.OL;
using log4net;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using Galsator.Common.UI;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaRio
{
    public class frmProjectAppointments : ADXOlForm
    {
        private Galsator.Common.Rest.Service.IOfficeService officeService;
        private string currentMatterId = string.Empty;
        /// <summary>
        /// Set after the first Load so that later Load events don't rebuild the tree.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// Page of matter nodes last built, shared by every filter node: CreateChildNodes resets it
        /// to 1, and the paging nodes in tvProject_DoubleClick step it.
        /// </summary>
        private int currentPage = 1;
        /// <summary>
        /// Read once from user settings in the constructor and passed to every CreateMatterNodes
        /// call.
        /// </summary>
        private int pageSize = 0;
        private System.ComponentModel.IContainer components = null;
        private static readonly ILog log = LogManager.GetLogger(typeof(frmProjectAppointments));

        private TreeView tvProject;
        private ToolStrip toolStrip1;
        private ToolStripButton cbSettings;
        private ImageList imageList1;
        private ToolStripButton cbRefresh;
        private ToolStripButton cbFilter;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton cbTeamConnect;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton cbHelp;
        private ContextMenuStrip cmsTeamConnect;
        private ToolStripMenuItem viewInPlugInToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripLabel loadingLabel;

        /// <summary>
        /// Used in Load to give the tree the Explorer visual style.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "SetWindowTheme")]
        private static extern int SetWindowTheme(IntPtr hWnd, string appName, string partList);

        /// <summary>
        /// Uses the shared service instance returned by OfficeServiceImpl.GetInstance.
        /// </summary>
        public frmProjectAppointments() : this(OfficeServiceImpl.GetInstance()) { }

        /// <summary>
        /// InitializeComponent must run before ApplyBranding, because ApplyBranding writes to the
        /// menu item that InitializeComponent creates.
        /// </summary>
        public frmProjectAppointments(IOfficeService officeService)
        {
            this.InitializeComponent();
            this.officeService = officeService;
            ApplyBranding();
            this.pageSize = UserSettings.getInstance(false).PageSize;
        }

        /// <summary>
        /// Replaces the designer's default title and menu text with the configured system name, or
        /// "System" when that name is null; a name "X" gives the menu text "View in X".
        /// </summary>
        private void ApplyBranding()
        {
            string systemName = officeService.GetSettings().SystemName ?? "System";
            this.Text = systemName;
            viewInPlugInToolStripMenuItem.Text = "View in " + systemName;
        }

        public delegate void workerFunctionDelegate();
        /// <summary>
        /// The tree is built even when offline: workerFunction runs synchronously, and only
        /// afterwards is the "Not connected." label shown.
        /// </summary>
        private void frmProjects_Load(object sender, EventArgs e)
        {
            if (isInitialized == false)
            {
                SetWindowTheme(tvProject.Handle, "explorer", null);
                tvProject.Nodes.Clear();
                this.workerFunction();
                isInitialized = true;

                if (Global.AddInState == Global.AddinState.NotOnline)
                {
                    loadingLabel.Text = "Not connected.";
                    loadingLabel.Visible = true;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Control.Invoke called on the UI thread runs the delegate directly. Called from any other
        /// thread, it waits until the UI thread has built the tree.
        /// </summary>
        private void workerFunction()
        {
            this.Invoke(new CreateFolderStructureWorkerDelegate(CreateFolderStructureWorker));
        }

        private void loadProjects()
        {
            workerFunctionDelegate d = workerFunction;
            d.BeginInvoke(null, null);
        }

        public delegate void LoadDocumentsForFolderDelegate(TreeNode node, object folder);
        public delegate void LoadProjectDocumentFoldersDelegate(TreeNode node, string projectKey, string id);

        /// <summary>
        /// Without an argument it acts on the currently selected node. With no node at all it does
        /// nothing. Invoke keeps tree changes on the UI thread.
        /// </summary>
        private void loaderFunction(TreeNode selectedNode = null)
        {
            if (selectedNode == null)
                selectedNode = tvProject.SelectedNode;

            if (selectedNode != null)
            {
                this.Invoke(new LoadFoldersDelegate(CreateChildNodes), new object[] { selectedNode });
            }
        }

        public delegate void LoadFoldersDelegate(TreeNode selectedNode);

        public delegate bool CreateFolderStructureWorkerDelegate();
        /// <summary>
        /// The unassigned folder is created and filled before the matter-type folders are added.
        /// Its appointments come from GetMatterAppointments(null). The method always returns true.
        /// </summary>
        public bool CreateFolderStructureWorker()
        {
            Galsator.Common.UI.TreeBuilder treeBuilder = new Galsator.Common.UI.TreeBuilder(officeService);

            TreeNode unassignedTreeNode = treeBuilder.CreateUnassignedFolders(tvProject);
            loadUnassignedAppointments(unassignedTreeNode);
            treeBuilder.CreateMatterTypeFolders(tvProject, 0);

            tvProject.Refresh();
            return true;
        }

        /// <summary>
        /// Does nothing while not online; LoadAuthenticateWindow also calls it with null arguments.
        /// </summary>
        private void refresh_Click(object sender, EventArgs e)
        {
            if (Global.AddInState == Global.AddinState.Online)
            {
                this.officeService.ClearMatters();
                this.officeService.ClearAppointments();
                loadingLabel.Text = "Loading...please wait.";
                loadingLabel.Visible = true;
                tvProject.Nodes.Clear();
                // Repaints now so the loading label shows during the blocking rebuild that
                // follows; the label is hidden again as soon as the rebuild returns.
                this.Refresh();
                this.workerFunction();
                loadingLabel.Visible = false;
            }
        }

        private void tvProject_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.loaderFunction();
        }

        /// <summary>
        /// CreateChildNodes only fills selected nodes, so the expanded node is selected first. If
        /// it was not yet selected, this raises AfterSelect, which loads it; the second call then
        /// finds children and returns, unless that load added none.
        /// </summary>
        private void tvProject_AfterExpand(object sender, TreeViewEventArgs e)
        {
            tvProject.SelectedNode = e.Node;
            this.loaderFunction(e.Node);
        }

        /// <summary>
        /// A node is filled only while it has no children or its first child has empty text, so
        /// nodes that are already loaded are never reloaded here. Tags other than MatterType,
        /// Filter or Matter, such as appointments, are ignored.
        /// </summary>
        private void CreateChildNodes(TreeNode parentNode)
        {
            Galsator.Common.UI.TreeBuilder treeBuilder = new Galsator.Common.UI.TreeBuilder(officeService);
            if (parentNode.IsSelected)
            {
                if (parentNode.Nodes.Count <= 0 || (parentNode.Nodes.Count > 0 && parentNode.Nodes[0].Text == ""))
                {
                    if (parentNode.Tag is MatterType)
                    {
                        treeBuilder.CreateMatterFilterNodes(parentNode, 0);
                    }
                    else if (parentNode.Tag is Filter)
                    {
                        // Matter nodes are paged with pageSize and currentPage. Opening a filter
                        // starts at its first page; the paging nodes change it.
                        this.currentPage = 1;
                        treeBuilder.CreateMatterNodes(parentNode, this.pageSize, this.currentPage, 2);
                    }
                    else if (parentNode.Tag is Matter)
                    {
                        CreateAppointmentNodes(parentNode, (Matter)parentNode.Tag);
                    }
                }
            }
        }

        /// <summary>
        /// The Outlook entry ID comes from the data store entry keyed by the appointment's Id. A
        /// missing entry or an empty ID means nothing is opened.
        /// </summary>
        private void displaySelectedAppointment(TreeNode selectedNode)
        {
            Appointment app = ((Appointment)selectedNode.Tag);
            
            AbstractDataStoreObject obj = TCDataStore.getInstance().readSharedCalendarValue(app.Id);
            string entryID = null;

            if (obj != null)
            {
                entryID = obj.outlookEntryID;
            }

            if (entryID != null && entryID.Length > 0)
            {
                // Any failure, such as an item that can't be found or is not an appointment, is
                // swallowed, and the user sees no message.
                try
                {
                    object olItem = Integration.Application().GetNamespace("MAPI").GetItemFromID(entryID, Type.Missing);
                    AppointmentItem appItem = (AppointmentItem)olItem;
                    appItem.Display(Type.Missing);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Paging nodes are recognized only by their text "next" or "previous".
        /// </summary>
        private void tvProject_DoubleClick(object sender, EventArgs e)
        {
            TreeNode selectedNode = tvProject.SelectedNode;

            if (selectedNode != null && selectedNode.Tag is Appointment)
            {
                displaySelectedAppointment(selectedNode);
            }
            else if (selectedNode != null && (selectedNode.Text == "next" || selectedNode.Text == "previous"))
            {
                // A paging node rebuilds its filter's matters with the page after or before. The
                // filter is selected first: the rebuild drops the paging node, and the node the
                // tree would select instead may be a filter that loads at page 1.
                currentPage = selectedNode.Text == "next" ? currentPage + 1 : currentPage - 1;
                tvProject.SelectedNode = selectedNode.Parent;
                // For example, on page 3 "next" rebuilds the filter's matters as page 4 with the
                // same pageSize.
                new Galsator.Common.UI.TreeBuilder(officeService).CreateMatterNodes(selectedNode.Parent, this.pageSize, this.currentPage, 2);
            }
        }

        /// <summary>
        /// Clears the node first, which also drops a placeholder child, and then adds one node per
        /// appointment labeled "start - subject" with the calendar image. A null list leaves the
        /// node empty.
        /// </summary>
        public void CreateAppointmentNodes(TreeNode node, Matter matter)
        {
            node.Nodes.Clear();
            List<Appointment> appointments = this.officeService.GetMatterAppointments(matter);
            if (appointments != null)
            {
                foreach (Appointment task in appointments)
                {
                    TreeNode taskNode = new TreeNode();
                    taskNode.Tag = task;
                    taskNode.Text = task.StartTime + " - " + task.Subject;
                    taskNode.ToolTipText = task.StartTime + " - " + task.Subject;
                    taskNode.ImageIndex = 1;
                    taskNode.SelectedImageIndex = 1;
                    node.Nodes.Add(taskNode);
                }
            }
        }

        /// <summary>
        /// Same construction as CreateAppointmentNodes, but passing null to the service selects
        /// appointments that have no matter.
        /// </summary>
        public void loadUnassignedAppointments(TreeNode node)
        {
            node.Nodes.Clear();
            List<Appointment> appointments = this.officeService.GetMatterAppointments(null);
            if (appointments != null)
            {
                foreach (Appointment appointment in appointments)
                {
                    TreeNode AppointmentTreeNode = new TreeNode();
                    AppointmentTreeNode.Tag = appointment;
                    AppointmentTreeNode.Text = appointment.StartTime + " - " + appointment.Subject;
                    AppointmentTreeNode.ToolTipText = appointment.StartTime + " - " + appointment.Subject;
                    AppointmentTreeNode.ImageIndex = 1;
                    AppointmentTreeNode.SelectedImageIndex = 1;
                    node.Nodes.Add(AppointmentTreeNode);
                }
            }
        }

        private void settings_Click(object sender, EventArgs e)
        {
            this.LoadAuthenticateWindow();
        }

        /// <summary>
        /// Any dialog result other than Cancel goes through refresh_Click, which does nothing
        /// offline. Cancel goes through refresh, which shows "Not connected." when offline. The
        /// dialog is disposed either way.
        /// </summary>
        public void LoadAuthenticateWindow()
        {
            frmSettings frmSettings = new frmSettings(officeService, false);
            if (!frmSettings.ShowDialog().Equals(DialogResult.Cancel))
            {
                this.refresh_Click(null, null);
            }
            else
            {
                refresh();
            }
            frmSettings.Dispose();
        }

        /// <summary>
        /// Unlike refresh_Click, when offline it shows "Not connected." instead of doing nothing.
        /// When online it clears the service data and rebuilds the tree synchronously.
        /// </summary>
        public void refresh()
        {
            if (Global.AddInState == Global.AddinState.NotOnline)
            {
                loadingLabel.Text = "Not connected.";
                loadingLabel.Visible = true;
                this.Refresh();
            }
            else
            {
                this.officeService.ClearMatters();
                this.officeService.ClearAppointments();
                loadingLabel.Text = "Loading...please wait.";
                loadingLabel.Visible = true;
                tvProject.Nodes.Clear();
                this.Refresh();
                this.workerFunction();
                loadingLabel.Visible = false;
            }
        }

        /// <summary>
        /// Reads four drag data formats and writes each to the console; nothing else is done with
        /// them.
        /// </summary>
        private void tvProject_DragEnter(object sender, DragEventArgs e)
        {
            object filenames = e.Data.GetData("FileNameW");
            object filedescriptor = e.Data.GetData("FileGroupDescriptorW");
            object filecontents = e.Data.GetData("File Contents");
            object objectdescriptor = e.Data.GetData("Object Descriptor");
            Console.WriteLine(filenames);
            Console.WriteLine(filedescriptor);
            Console.WriteLine(filecontents);
            Console.WriteLine(objectdescriptor);
        }

        private void frmProjects_DragOver(object sender, DragEventArgs e)
        {
        }

        private void tvProject_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Replaces the tree with one root node per key of the matter-to-appointments map. A matter
        /// node is added when the first appointment with a matching matter name is seen. Name and
        /// subject matching are case-insensitive substring tests, so an empty argument matches
        /// everything; for example "ban" matches "Bank Loan". The child nodes are labeled "start -
        /// end", not with the subject.
        /// </summary>
        private void showFilteredView(string matterName, string taskName, string startDate)
        {
            tvProject.Nodes.Clear();
            Dictionary<string, List<Appointment>> matterTaskDictionary = officeService.GetMatterMappedAppointments();

            foreach(string matterId in matterTaskDictionary.Keys)
            {
                // Makes sure each matter node is added to the tree at most once.
                int labelCounter = 0;
                TreeNode matterTreeNode = new TreeNode();
                List<Appointment> appointments = matterTaskDictionary[matterId];
                foreach(Appointment appointment in appointments)
                {
                    // Appointments with a null MatterId are shown under the name "Unassigned";
                    // otherwise the name is looked up for each appointment.
                    string matterNameM = (appointment.MatterId == null) ? "Unassigned" : officeService.GetMatter(appointment.MatterId).Name;
                    if (matterNameM.ToLower().Contains(matterName.ToLower()))
                    {
                        if (labelCounter == 0)
                        {
                            matterTreeNode.Tag = matterId;
                            matterTreeNode.Text = matterNameM;
                            matterTreeNode.ImageIndex = 2;
                            matterTreeNode.SelectedImageIndex = 2;
                            tvProject.Nodes.Add(matterTreeNode);
                            labelCounter++;
                        }
                        
                        if(appointment.Subject.ToLower().Contains(taskName.ToLower()))
                        {
                            DateTime dtStart = (DateTime)appointment.StartTime;
                            // An empty startDate lets every date through. Otherwise the appointment
                            // must start on that day, at any time.
                            if (startDate.Equals(string.Empty) || dtStart.Date.Equals(DateTime.Parse(startDate)))
                            {
                                TreeNode taskTreeNode = new TreeNode();
                                taskTreeNode.Tag = appointment;
                                taskTreeNode.Text = appointment.StartTime + " - " + appointment.EndTime;
                                taskTreeNode.ToolTipText = appointment.StartTime + " - " + appointment.EndTime;
                                taskTreeNode.ImageIndex = 1;
                                taskTreeNode.SelectedImageIndex = 1;
                                matterTreeNode.Nodes.Add(taskTreeNode);
                            }   
                        }
                    }
                    else
                    {
                        // The first appointment whose matter name doesn't match ends the scan of
                        // this key's list.
                        break;
                    }
                }
                // A matter none of whose appointments passes the subject and date filter is not shown.
                if (matterTreeNode.Nodes.Count == 0) tvProject.Nodes.Remove(matterTreeNode);
            }

            // Filtered results are shown fully expanded.
            tvProject.ExpandAll();
        }

        /// <summary>
        /// CheckOnClick flips Checked before Click fires, so Checked is already the new state.
        /// Checking opens the filter dialog. Unchecking restores the plain icon and rebuilds the
        /// full tree without clearing the service data.
        /// </summary>
        private void cbFilter_Click(object sender, EventArgs e)
        {
            if (cbFilter.Checked)
            {
                FilterDialog fd = new FilterDialog("Appointments");
                // Puts the dialog's right edge at the cursor: with the mouse at x 800 and a dialog
                // 300 wide, the left edge is at 500.
                Point location = new Point(Control.MousePosition.X - fd.Width, Control.MousePosition.Y);
                fd.Location = location;
                fd.ShowDialog();
                // Only the dialog's properties are read below, which stay readable once it is
                // disposed.
                fd.Dispose();

                if (fd.applyFilter)
                {
                    cbFilter.Image = imageList1.Images[4];
                    cbFilter.ToolTipText = "Remove Appointment Filter";
                    showFilteredView(fd.projectName, fd.taskName, fd.startDate);
                }
                else
                {
                    // A dialog closed without applying leaves the button unchecked, so the next
                    // click opens it again.
                    cbFilter.Checked = false;
                }
            }
            else
            {
                cbFilter.Image = imageList1.Images[3];
                cbFilter.ToolTipText = "Filter Appointments";
                tvProject.Nodes.Clear();
                this.CreateFolderStructureWorker();
            }
        }

        private void cbTeamConnect_Click(object sender, EventArgs e)
        {
            openTeamConnect();
        }

        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void viewInPlugInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            openTeamConnect();
        }

        /// <summary>
        /// The URL comes from a selected Matter or Appointment node. For any other node, or with no
        /// selection, null is passed to OpenURL.
        /// </summary>
        private void openTeamConnect()
        {
            string tcUrl = null;
            TreeNode selectedNode = tvProject.SelectedNode;
            if (selectedNode != null)
            {
                if (selectedNode.Tag is Matter)
                {
                    tcUrl = ((Matter)selectedNode.Tag).Url;
                }
                else if (selectedNode.Tag is Appointment)
                {
                    tcUrl = ((Appointment)selectedNode.Tag).Url;
                }
            }
            Integration.OpenURL(tcUrl);
        }

        /// <summary>
        /// The context menu opens at the cursor's screen position, and only for matter and
        /// appointment nodes.
        /// </summary>
        private void tvProject_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                if (e.Node.Tag is Matter || e.Node.Tag is Appointment)
                {
                    // The menu acts on the selected node, so the clicked one is selected first.
                    tvProject.SelectedNode = e.Node;
                    cmsTeamConnect.Show(new Point(Control.MousePosition.X, Control.MousePosition.Y));
                }
            }
        }

        /// <summary>
        /// Opens the help window without blocking. A failure to create or show it is reported
        /// through Global.ShowError.
        /// </summary>
        private void cbHelp_Click(object sender, EventArgs e)
        {
            try
            {
                frmHelpBrowser help = new frmHelpBrowser();
                help.Show();
            }
            catch (System.Exception ex)
            {
                Global.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Every time the pane is entered, the appointments are fetched again, the tree is rebuilt and
        /// the filter button is reset, which drops any filtered view.
        /// </summary>
        private void frmProjectAppointments_ADXEnter(object sender, ADXEnterEventArgs e)
        {
            // Only the appointment data is cleared here; ClearMatters is not called, unlike the
            // refresh paths.
            officeService.ClearAppointments();
            cbFilter.Checked = false;
            cbFilter.Image = imageList1.Images[3];
            cbFilter.ToolTipText = "Filter Appointments";
            tvProject.Nodes.Clear();
            this.CreateFolderStructureWorker();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout and event wiring. Image indices 0 and 2 are folder icons, 1 is the
        /// calendar icon for appointment nodes, and 3 and 4 are the plain and active filter icons
        /// that cbFilter switches between. The window title and menu text set here are replaced by
        /// ApplyBranding.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmProjectAppointments));
            this.tvProject = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.cbRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cbFilter = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.cbTeamConnect = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.cbSettings = new System.Windows.Forms.ToolStripButton();
            this.cbHelp = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.loadingLabel = new System.Windows.Forms.ToolStripLabel();
            this.cmsTeamConnect = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.viewInPlugInToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            this.cmsTeamConnect.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvProject
            // 
            this.tvProject.AllowDrop = true;
            this.tvProject.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tvProject.ImageIndex = 0;
            this.tvProject.ImageList = this.imageList1;
            this.tvProject.Location = new System.Drawing.Point(0, 28);
            this.tvProject.Name = "tvProject";
            this.tvProject.SelectedImageIndex = 0;
            this.tvProject.ShowLines = false;
            this.tvProject.ShowNodeToolTips = true;
            this.tvProject.Size = new System.Drawing.Size(300, 266);
            this.tvProject.TabIndex = 0;
            this.tvProject.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvProject_AfterExpand);
            this.tvProject.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvProject_AfterSelect);
            this.tvProject.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvProject_NodeMouseClick);
            this.tvProject.Click += new System.EventHandler(this.tvProject_Click);
            this.tvProject.DragEnter += new System.Windows.Forms.DragEventHandler(this.tvProject_DragEnter);
            this.tvProject.DoubleClick += new System.EventHandler(this.tvProject_DoubleClick);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "icon_folder_closed16.gif");
            this.imageList1.Images.SetKeyName(1, "calendar.gif");
            this.imageList1.Images.SetKeyName(2, "icon_folder_closed16.gif");
            this.imageList1.Images.SetKeyName(3, "stock_filter_navigator.png");
            this.imageList1.Images.SetKeyName(4, "stock_filter_data_by_criteria.png");
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cbRefresh,
            this.toolStripSeparator1,
            this.cbFilter,
            this.toolStripSeparator2,
            this.cbTeamConnect,
            this.toolStripSeparator3,
            this.cbSettings,
            this.cbHelp,
            this.toolStripSeparator4,
            this.loadingLabel});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(300, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // cbRefresh
            // 
            this.cbRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cbRefresh.Image = global::SolsaRio.Properties.Resources.refresh16x16;
            this.cbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cbRefresh.Name = "cbRefresh";
            this.cbRefresh.Size = new System.Drawing.Size(23, 22);
            this.cbRefresh.Text = "Refresh Appointments";
            this.cbRefresh.ToolTipText = "Refresh Appointments";
            this.cbRefresh.Click += new System.EventHandler(this.refresh_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // cbFilter
            // 
            this.cbFilter.CheckOnClick = true;
            this.cbFilter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cbFilter.Image = ((System.Drawing.Image)(resources.GetObject("cbFilter.Image")));
            this.cbFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cbFilter.Name = "cbFilter";
            this.cbFilter.Size = new System.Drawing.Size(23, 22);
            this.cbFilter.Text = "Filter Appointments";
            this.cbFilter.Click += new System.EventHandler(this.cbFilter_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // cbTeamConnect
            // 
            this.cbTeamConnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cbTeamConnect.Image = global::SolsaRio.Properties.Resources.earth;
            this.cbTeamConnect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cbTeamConnect.Name = "cbTeamConnect";
            this.cbTeamConnect.Size = new System.Drawing.Size(23, 22);
            this.cbTeamConnect.Text = "Open TeamConnect";
            this.cbTeamConnect.Click += new System.EventHandler(this.cbTeamConnect_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // cbSettings
            // 
            this.cbSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cbSettings.Image = global::SolsaRio.Properties.Resources.gears;
            this.cbSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cbSettings.Name = "cbSettings";
            this.cbSettings.Size = new System.Drawing.Size(23, 22);
            this.cbSettings.Text = "Settings";
            this.cbSettings.ToolTipText = "Settings";
            this.cbSettings.Click += new System.EventHandler(this.settings_Click);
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
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // loadingLabel
            // 
            this.loadingLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.loadingLabel.Name = "loadingLabel";
            this.loadingLabel.Size = new System.Drawing.Size(124, 22);
            this.loadingLabel.Text = "Loading...please wait.";
            this.loadingLabel.Visible = false;
            // 
            // cmsTeamConnect
            // 
            this.cmsTeamConnect.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewInPlugInToolStripMenuItem});
            this.cmsTeamConnect.Name = "cmsTeamConnect";
            this.cmsTeamConnect.Size = new System.Drawing.Size(191, 26);
            this.cmsTeamConnect.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // viewInPlugInToolStripMenuItem
            // 
            this.viewInPlugInToolStripMenuItem.Name = "viewInPlugInToolStripMenuItem";
            this.viewInPlugInToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.viewInPlugInToolStripMenuItem.Text = "View in TeamConnect";
            this.viewInPlugInToolStripMenuItem.Click += new System.EventHandler(this.viewInPlugInToolStripMenuItem_Click);
            // 
            // frmProjectAppointments
            // 
            this.AllowDrop = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(300, 300);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.tvProject);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MinimumSize = new System.Drawing.Size(100, 100);
            this.Name = "frmProjectAppointments";
            this.Text = "TeamConnect";
            this.ADXEnter += new AddinExpress.OL.ADXEnterEventHandler(this.frmProjectAppointments_ADXEnter);
            this.Load += new System.EventHandler(this.frmProjects_Load);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.frmProjects_DragOver);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.cmsTeamConnect.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
