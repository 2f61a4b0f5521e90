/*
 * Shows a task pane with a tree of tasks grouped under an unassigned folder, matter types, filters
 * and matters, filled through an IOfficeService and a TreeBuilder. Only the unassigned folder is
 * filled when the tree is built. Deeper levels load when their node is selected, and expanding or
 * clicking a node selects it, so both paths feed CreateChildNodes. The filter button swaps the
 * tree for a flat view of matters and matching tasks until it is toggled off. Double-clicking
 * opens the task in Outlook or moves a filter's matter list by one page. The refresh button, the
 * settings dialog and re-entering the pane after a task sync rebuild the tree.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

using System.Collections.Generic;
using System.Linq;
using Galsator.Common.UI;

using log4net;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using Galsator.Common.Helpers;
using AddinExpress.OL;
using SolsaRio.Manager;
using Control = System.Windows.Forms.Control;
using Exception = System.Exception;

namespace SolsaRio
{
    /// <summary>
    /// Summary description for frmProjects.
    /// </summary>
    public class frmProjectTasks : ADXOlForm
	{
        private static readonly ILog log = LogManager.GetLogger(typeof(frmProjectTasks));
        #region Private member variables

        /// <summary>
        /// Service that supplies settings, matters and tasks and holds their caches, which
        /// initialize clears on a forced refresh.
        /// </summary>
        private IOfficeService officeService;
        private TreeBuilder treeBuilder;

        /// <summary>
        /// Id of the matter whose tasks were last loaded by selecting its node.
        /// </summary>
        private String currentProjectID = string.Empty;

        /// <summary>
        /// Set at the end of the first initialize, so the Load event builds the tree only once.
        /// </summary>
        private bool isInitialized = false;

        private CacheManager cacheManager = null;

        /// <summary>
        /// Page shown under the current filter, counting from 1; opening a filter resets it and the
        /// next or previous paging nodes move it by one.
        /// </summary>
        private int currentPage = 1;
        /// <summary>
        /// Matters per page, read from the user settings in the constructor.
        /// </summary>
        private int pageSize = 0;

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Windows API call; the Load handler uses it to give the tree the Explorer visual style.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern int SetWindowTheme(IntPtr hWnd, string appName, string partList);

        private TreeView tvProject;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton cbSettings;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ToolStripButton cbRefresh;
		private System.Windows.Forms.ToolStripButton cbFilter;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripButton cbHelp;
		private System.Windows.Forms.ToolStripButton cbTeamConnect;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ContextMenuStrip cmsTeamConnect;
		private System.Windows.Forms.ToolStripMenuItem viewInPlugInToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripLabel loadingLabel;

		#endregion

		/// <summary>
		/// Uses the shared service instance; the overload below takes any IOfficeService.
		/// </summary>
		public frmProjectTasks() : this(OfficeServiceImpl.GetInstance()) { }
		/// <summary>
		/// InitializeComponent has to run before ApplyBranding, which writes to the menu item it
		/// creates.
		/// </summary>
		public frmProjectTasks(IOfficeService officeService)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.officeService = officeService;
			this.treeBuilder = new TreeBuilder(officeService);
			this.cacheManager = CacheManager.getInstance();
			
			ApplyBranding();
			UserSettings preferences = UserSettings.getInstance(false);
			pageSize = preferences.PageSize;
		}

		private void ApplyBranding()
		{
			// With no SystemName set, the pane is titled "System" and the menu item reads "View in
			// System".
			String branding = officeService.GetSettings().SystemName ?? "System";
			this.Text = branding;
			viewInPlugInToolStripMenuItem.Text = "View in " + branding;
		}

		#region Event handlers

		private void frmProjects_Load(object sender, System.EventArgs e)
		{
            SetWindowTheme(tvProject.Handle, "explorer", null);
			if (!isInitialized)
			{
				// The "Not connected." text is set after initialize because initialize hides the
				// label when it finishes.
				initialize(false);

                if (Global.AddInState == Global.AddinState.NOT_LICENSED)
                {
                    loadingLabel.Text = "Not connected.";
                    loadingLabel.Visible = true;
                    this.Refresh();
                }

			}
		}

		#endregion

		/// <summary>
		/// Fills the unassigned folder at once, while matter-type folders stay empty until
		/// selected. Any exception goes to Global.HandleError, and the tree is repainted either
		/// way.
		/// </summary>
		public void CreateRootFolderStructure()
		{
			try
			{
                //create folders for unassigned tasks
                TreeNode unassigned = this.treeBuilder.CreateUnassignedFolders(tvProject);
                loadUnassignedTasks(unassigned);

				//create folders for each matter type
                this.treeBuilder.CreateMatterTypeFolders(tvProject, 0);
			}
			catch (Exception ex)
			{
                Global.HandleError(ex);
            }
            tvProject.Refresh();
		}





		private void refresh_Click(object sender, System.EventArgs e)
		{
            // Refresh does nothing unless the add-in is authenticated.
            if (Global.AddInState == Global.AddinState.AUTHENTICATED)
            {
                initialize(true);
            }
		}

		private void initialize(Boolean forceRefresh)
		{
			// The cache manager is fetched again only before the first build.
			if (!isInitialized)
			{
				cacheManager = CacheManager.getInstance();
			}

            // A forced refresh drops the cached settings, matters and tasks so the rebuild fetches
            // them anew.
            if (forceRefresh) {
				officeService.ClearSettings();
				officeService.ClearMatters();
				officeService.ClearTasks();
            }

            loadingLabel.Text = "Loading...please wait.";
            loadingLabel.Visible = true;
            tvProject.Nodes.Clear();
            // Repaints now so the loading text shows before the tree is built on this thread.
            this.Refresh();

			CreateRootFolderStructure();

            loadingLabel.Visible = false;
			isInitialized = true;
		}

        //EXPAND NODES


		private void tvProject_AfterSelect(object sender, TreeViewEventArgs e)
		{
			CreateChildNodes(e.Node);
		}

		/// <summary>
		/// Loads one level under the selected node, chosen by the type of its Tag. It runs when the
		/// node has no children or its first child has empty text. Nodes with other tags, such as
		/// the string keys of the filtered view, load nothing.
		/// </summary>
		private void CreateChildNodes(TreeNode selectedNode)
		{
			if (selectedNode != null && selectedNode.IsSelected && selectedNode.Tag != null)
			{
				//expand the node
                if (selectedNode.Nodes.Count <= 0 || (selectedNode.Nodes.Count > 0 && selectedNode.Nodes[0].Text == ""))
                {
                    if (selectedNode.Tag is MatterType)
                    {
                        treeBuilder.CreateMatterFilterNodes(selectedNode, 0);
                    }
                    else if (selectedNode.Tag is Filter)
                    {
                        // Opening a filter starts at its first page; the paging nodes change it.
                        currentPage = 1;
                        treeBuilder.CreateMatterNodes(selectedNode, pageSize, currentPage, 2);
                    }
                    else if (selectedNode.Tag is Matter)
                    {
                        // Selecting a matter always reloads its tasks through loadTasksForMatter,
                        // which clears the node first.
                        Matter project = (Matter)selectedNode.Tag;
                        currentProjectID = project.Id;
                        loadTasksForMatter(selectedNode, currentProjectID);
                    }
                }
			}
		}

		//DO STUFF WITH DATA
		private void displaySelectedTask(TreeNode selectedNode)
		{
			// Outlook opens only tasks that the data store links to an Outlook entry id; failures
			// to find or cast the item are caught and nothing is shown.
			Galsator.Common.Rest.Model.Task task = (Galsator.Common.Rest.Model.Task)selectedNode.Tag;

			AbstractDataStoreObject storeObject = TCDataStore.getInstance().readSharedTaskValue(task.Id);
			string outlookEntryId = null;

			if (storeObject != null)
			{
				outlookEntryId = storeObject.outlookEntryID;
			}

			if (outlookEntryId != null && outlookEntryId.Length > 0)
			{
				try
				{
                    // Looks up the item by entry id in the MAPI namespace and casts it to a task
                    // item before displaying it.
                    object outlookItem = Integration.Application().GetNamespace("MAPI").GetItemFromID(outlookEntryId, Type.Missing);
					TaskItem taskItem = (TaskItem)outlookItem;
					taskItem.Display(Type.Missing);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Climbs ancestors until one whose Tag is a Matter. A Matter node must exist above the
		/// start node, because parent is read without a null check.
		/// </summary>
		private TreeNode findParentProjectNode(TreeNode selected)
		{
			TreeNode parent = selected.Parent;

			if (!(parent.Tag is Matter))
			{
				parent = findParentProjectNode(parent);
			}

			return parent;
		}

        /// <summary>
        /// Rebuilds the tree as one root node per matter with matching tasks under it, all nodes
        /// expanded.
        /// </summary>
        private void showFilteredView(String projectName, String taskName, String startDate, String dueDate)
		{

			tvProject.Nodes.Clear();

			// Groups every task by its matter id, with null ids under CacheManager.UNASSIGNED, and
			// stores the grouping in the cache manager too.
			Dictionary<string,List<Galsator.Common.Rest.Model.Task>> map = this.cacheManager.matterTasks = officeService.GetTasks(null).GroupBy(t => t.MatterId ?? CacheManager.UNASSIGNED).ToDictionary(g => g.Key, g => g.ToList());

            Dictionary<String, List<Galsator.Common.Rest.Model.Task>>.KeyCollection keyList = map.Keys;

			foreach (String projectKey in keyList)
			{
				int count = 0; //number of matched nodes
                TreeNode parentNode = new TreeNode();

                List<Galsator.Common.Rest.Model.Task> tasks = map[projectKey];
                foreach (Galsator.Common.Rest.Model.Task task in tasks)
				{
                  
                    // Each group shares one matter id, so every task in it gives the same name.
                    // The case-insensitive match is decided by the first task, and a miss breaks
                    // out of the group.
                    String matterName = (task.MatterId == null ? "Unassigned" : officeService.GetMatter(task.MatterId).Name);
                    bool isMatch = matterName.ToLower().Contains(projectName.ToLower());

					if (isMatch)
					{
						// The root node's Tag is the matter key string, not a Matter, so selecting
						// it loads nothing and the open-in-browser action finds no URL.
						if (count == 0) // only add the parent node if it has matches
						{
							parentNode.Tag = projectKey;
							parentNode.Text = matterName;
                            parentNode.ImageIndex = 2;
                            parentNode.SelectedImageIndex = 2;
							tvProject.Nodes.Add(parentNode);
							count++;
						}

                        // Task descriptions also match as case-insensitive substrings; an empty
                        // taskName matches every task.
                        if (task.Description.ToLower().Contains(taskName.ToLower()))
                        {
                            // An empty date string means no constraint on that date. Otherwise the
                            // task date must fall on the parsed day, at any time.
                            if ((startDate == String.Empty || task.StartDate?.Date == DateTime.Parse(startDate)) && (dueDate == String.Empty || task.DueDate?.Date == DateTime.Parse(dueDate)))
                            {
                                TreeNode childNode = new TreeNode();
                                childNode.Tag = task;
                                // Unlike the normal tree, the node text here includes the due
                                // date.
                                childNode.Text = task.Description + " - " + task.DueDate;
                                childNode.ImageIndex = 1;
                                childNode.SelectedImageIndex = 1;
                                childNode.ToolTipText = task.Description + " - " + task.DueDate;
                                parentNode.Nodes.Add(childNode);
                            }
                        }
					}
					else
					{
						break;
					}
				}
                // A matter none of whose tasks passes the description and date filter is not shown.
                if (parentNode.Nodes.Count == 0) tvProject.Nodes.Remove(parentNode);
			}

			tvProject.ExpandAll();
		}

		//launch the task
		private void tvProject_DoubleClick(object sender, System.EventArgs e)
		{
            // Task nodes open in Outlook, and paging nodes are recognised by their exact text
            // "next" or "previous".
            TreeNode selectedNode = tvProject.SelectedNode;
            if (selectedNode != null && selectedNode.Tag is Galsator.Common.Rest.Model.Task)
            {
                displaySelectedTask(selectedNode);
            }
            else if (selectedNode != null && (selectedNode.Text == "next" || selectedNode.Text == "previous"))
            {
                // A paging node rebuilds its filter's matters with the page after or before. The
                // filter is selected first: the rebuild drops the paging node, and the node the
                // tree would select instead may be a filter that loads at page 1.
                currentPage = selectedNode.Text == "next" ? currentPage + 1 : currentPage - 1;
                tvProject.SelectedNode = selectedNode.Parent;
                treeBuilder.CreateMatterNodes(selectedNode.Parent, pageSize, currentPage, 2);
            }
		}

		/// <summary>
		/// Clearing first removes any empty-text child the builder left on the node and keeps
		/// repeat loads from adding duplicates.
		/// </summary>
		public void loadTasksForMatter(TreeNode node, String matterId)
		{
            node.Nodes.Clear();
            List<Galsator.Common.Rest.Model.Task> tasks = officeService.GetMatterTasks(matterId);
           
			foreach (Galsator.Common.Rest.Model.Task t in tasks)
			{
				TreeNode newTask = new TreeNode();
				newTask.Tag = t;
				newTask.Text = t.Description;
				// The node text is only the description; the due date shows in the tooltip.
				newTask.ToolTipText = t.Description + " - " + t.DueDate;
                newTask.ImageIndex = 1;
                newTask.SelectedImageIndex = 1;
				node.Nodes.Add(newTask);
			}
		}

		/// <summary>
		/// Same node shape as loadTasksForMatter, filled from the unassigned tasks.
		/// </summary>
		public void loadUnassignedTasks(TreeNode node)
		{
            node.Nodes.Clear();

			// The UNASSIGNED key is passed in place of a matter ID to get tasks with no matter.
			List<Galsator.Common.Rest.Model.Task> tasks = officeService.GetMatterTasks(OfficeServiceImpl.UNASSIGNED);

			foreach (Galsator.Common.Rest.Model.Task t in tasks)
			{
				TreeNode newTask = new TreeNode();
				newTask.Tag = t;
				newTask.Text = t.Description;
				newTask.ToolTipText = t.Description + " - " + t.DueDate;
                newTask.ImageIndex = 1;
                newTask.SelectedImageIndex = 1;
				node.Nodes.Add(newTask);
			}

		}

      

		private void settings_Click(object sender, System.EventArgs e)
		{
			LoadAuthenticateWindow();
		}

        /// <summary>
        /// Confirming the dialog refreshes only when authenticated, while cancelling runs refresh,
        /// which shows "Not connected." when unlicensed and otherwise reloads. The dialog is
        /// disposed once it closes.
        /// </summary>
        public void LoadAuthenticateWindow()
		{
			frmSettings authenticate = new frmSettings(officeService,false);
			if (!authenticate.ShowDialog().Equals(DialogResult.Cancel))
			{
				refresh_Click(null, null);
			}
            else
            {
                refresh();
            }
			authenticate.Dispose();
		}
        public void refresh()
        {
            if (Global.AddInState == Global.AddinState.NOT_LICENSED)
            {
                loadingLabel.Text = "Not connected.";
                loadingLabel.Visible = true;
                this.Refresh();
            }
            else
            {
                initialize(true);
            }
        }
		
		/// <summary>
		/// Only writes the four dragged data formats to the console; no drop effect is set here.
		/// </summary>
		private void tvProject_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			Object filenames = e.Data.GetData("FileNameW");
			Object filedescriptor = e.Data.GetData("FileGroupDescriptorW");
			Object filecontents = e.Data.GetData("File Contents");
			Object objectdescriptor = e.Data.GetData("Object Descriptor");

			Console.WriteLine(filenames);
			Console.WriteLine(filedescriptor);
			Console.WriteLine(filecontents);
			Console.WriteLine(objectdescriptor);
        }

		private void frmProjects_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
		}

		private void tvProject_Click(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// CheckOnClick has already flipped Checked when this runs. When it becomes checked, the
		/// dialog opens left of the pointer, and image 4 marks an applied filter. When it becomes
		/// unchecked, image 3 is restored and the normal tree is rebuilt.
		/// </summary>
		private void cbFilter_Click(object sender, System.EventArgs e)
		{
            if (this.cbFilter.Checked)
            {
                FilterDialog dialog = new FilterDialog("Tasks");
                Point location = new Point(Control.MousePosition.X - dialog.Width, Control.MousePosition.Y);
                dialog.Location = location;
                dialog.ShowDialog();
                // Only the dialog's properties are read below, which stay readable once it is
                // disposed.
                dialog.Dispose();
                if (dialog.applyFilter)
                {
                    cbFilter.Image = imageList1.Images[4];
                    cbFilter.ToolTipText = "Remove Task Filter";
                    showFilteredView(dialog.projectName, dialog.taskName, dialog.startDate, dialog.dueDate);
                }
                else
                {
                    // Closing the dialog without applying puts the button back to unchecked.
                    cbFilter.Checked = false;
                }
            }
            else
            {
                cbFilter.Image = imageList1.Images[3];
                cbFilter.ToolTipText = "Filter Tasks";

                //load folder structure
                tvProject.Nodes.Clear();
                CreateRootFolderStructure();
            }
		}

		private void cbTeamConnect_Click(object sender, System.EventArgs e)
		{
			openTeamConnect();
		}

		private void viewInPlugInToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			openTeamConnect();
		}

		private void openTeamConnect()
		{
            string url = null;
			// Uses the URL of a selected matter or task. The URL stays null for no selection or
			// any other node, and is passed on as is.
			TreeNode selected = tvProject.SelectedNode;
            if (selected != null)
            {
                if (selected.Tag is Galsator.Common.Rest.Model.Matter)
                {
                    url = ((Matter)selected.Tag).Url;
                }
                else if (selected.Tag is Galsator.Common.Rest.Model.Task)
                {
                    url = ((Galsator.Common.Rest.Model.Task)selected.Tag).Url;
                }
            }
            Integration.OpenURL(url);
		}
		
		private void cbHelp_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Any error while opening the help window is shown to the user as a message.
				frmHelpBrowser helpBrowser = new frmHelpBrowser();
				helpBrowser.Show();
			}
			catch (Exception ex)
			{
                Global.ShowError(ex.Message);
            }
		}

        private void frmProjectTasks_ADXEnter(object sender, ADXEnterEventArgs e)
        {
            // The tree is only rebuilt on entering the pane when the task sync has pulled changes
            // since the last rebuild.
            if (cacheManager.refreshTasks)
            {
                cacheManager.refreshTasks = false;
                officeService.ClearTasks();
                // The rebuilt tree is unfiltered, so the filter button is reset to match.
                cbFilter.Checked = false;
                cbFilter.Image = imageList1.Images[3];
                cbFilter.ToolTipText = "Filter Tasks";

                //load folder structure
                tvProject.Nodes.Clear();
                CreateRootFolderStructure();
            }
        }

        private void tvProject_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Selecting the expanded node raises AfterSelect, so expanding loads the children the
            // same way selecting does.
            tvProject.SelectedNode = e.Node;
        }

        private void tvProject_MouseDown(object sender, MouseEventArgs e)
        {
            TreeNode n = tvProject.GetNodeAt(e.X, e.Y);
            if (n != null )
            {
                // Selects the node under the pointer on any button, so the context menu and
                // double-click act on it.
                tvProject.SelectedNode = n;
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					// The container owns the image list and context menu created with it in
					// InitializeComponent.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmProjectTasks));
            this.tvProject = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.cbRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.cbFilter = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.cbTeamConnect = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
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
            this.tvProject.ContextMenuStrip = this.cmsTeamConnect;
            this.tvProject.ImageIndex = 0;
            this.tvProject.ImageList = this.imageList1;
            this.tvProject.Location = new System.Drawing.Point(0, 25);
            this.tvProject.Name = "tvProject";
            this.tvProject.SelectedImageIndex = 0;
            this.tvProject.ShowLines = false;
            this.tvProject.ShowNodeToolTips = true;
            this.tvProject.Size = new System.Drawing.Size(300, 275);
            this.tvProject.TabIndex = 0;
            this.tvProject.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvProject_AfterExpand);
            this.tvProject.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvProject_AfterSelect);
            this.tvProject.DragEnter += new System.Windows.Forms.DragEventHandler(this.tvProject_DragEnter);
            this.tvProject.DoubleClick += new System.EventHandler(this.tvProject_DoubleClick);
            this.tvProject.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvProject_MouseDown);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "icon_folder_closed16.gif");
            this.imageList1.Images.SetKeyName(1, "icon_task16.gif");
            this.imageList1.Images.SetKeyName(2, "icon_folder_closed16.gif");
            this.imageList1.Images.SetKeyName(3, "stock_filter_navigator.png");
            this.imageList1.Images.SetKeyName(4, "stock_filter_data_by_criteria.png");
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cbRefresh,
            this.toolStripSeparator2,
            this.cbFilter,
            this.toolStripSeparator3,
            this.cbTeamConnect,
            this.toolStripSeparator1,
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
            this.cbRefresh.Image = ((System.Drawing.Image)(resources.GetObject("cbRefresh.Image")));
            this.cbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cbRefresh.Name = "cbRefresh";
            this.cbRefresh.Size = new System.Drawing.Size(23, 22);
            this.cbRefresh.Text = "Refresh Tasks";
            this.cbRefresh.ToolTipText = "Refresh Tasks";
            this.cbRefresh.Click += new System.EventHandler(this.refresh_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // cbFilter
            // 
            this.cbFilter.CheckOnClick = true;
            this.cbFilter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cbFilter.Image = ((System.Drawing.Image)(resources.GetObject("cbFilter.Image")));
            this.cbFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cbFilter.Name = "cbFilter";
            this.cbFilter.Size = new System.Drawing.Size(23, 22);
            this.cbFilter.Text = "Filter Tasks";
            this.cbFilter.ToolTipText = "Filter Tasks";
            this.cbFilter.Click += new System.EventHandler(this.cbFilter_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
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
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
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
            this.loadingLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            // 
            // viewInPlugInToolStripMenuItem
            // 
            this.viewInPlugInToolStripMenuItem.Name = "viewInPlugInToolStripMenuItem";
            this.viewInPlugInToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.viewInPlugInToolStripMenuItem.Text = "View in TeamConnect";
            this.viewInPlugInToolStripMenuItem.Click += new System.EventHandler(this.viewInPlugInToolStripMenuItem_Click);
            // 
            // frmProjectTasks
            // 
            this.AllowDrop = true;
            this.ClientSize = new System.Drawing.Size(300, 300);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.tvProject);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MinimumSize = new System.Drawing.Size(100, 100);
            this.Name = "frmProjectTasks";
            this.Text = "TeamConnect";
            this.ADXEnter += new AddinExpress.OL.ADXEnterEventHandler(this.frmProjectTasks_ADXEnter);
            this.Load += new System.EventHandler(this.frmProjects_Load);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.frmProjects_DragOver);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.cmsTeamConnect.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion


		#endregion
	}
}
