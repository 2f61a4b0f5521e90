// Stand-in for Outlook's explorer window: folder tree, item list, the add-in's ribbon buttons and its explorer panes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.OL;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIns
{
    public class ExplorerWindow : Form
    {
        private readonly OutlookHost host;
        private readonly FlowLayoutPanel ribbon = new FlowLayoutPanel();
        private readonly TreeView folders = new TreeView();
        private readonly ListView items = new ListView();
        private readonly TabControl panes = new TabControl();
        private readonly ContextMenuStrip moveMenu = new ContextMenuStrip();
        private readonly Dictionary<ADXOlFormsCollectionItem, TabPage> panePages = new Dictionary<ADXOlFormsCollectionItem, TabPage>();
        private readonly Timer timer = new Timer();
        private string folderList = "", itemList = "";

        public ExplorerWindow(OutlookHost host)
        {
            this.host = host;
            Text = "Outlook";
            Size = new Size(1280, 800);
            ribbon.Dock = DockStyle.Top;
            ribbon.AutoSize = true;
            AddButton("New appointment", () => host.NewItem("appointment"));
            AddButton("New task", () => host.NewItem("task"));
            AddButton("Open", () => { if (SelectedItem != null) host.OpenInspector(SelectedItem); });
            AddButton("Delete", DeleteSelected);
            AddButton("Move", () => moveMenu.Show(Cursor.Position));
            // Every tab's buttons are laid out in one strip after the host's own buttons, each tab
            // marked only by a bold label. This differs from the Outlook ribbon, which shows one
            // tab's grouped controls at a time; here a tab's Visible only shows or hides its
            // buttons when Sync runs.
            foreach (ADXRibbonTab tab in host.Components<ADXRibbonTab>())
            {
                ribbon.Controls.Add(new Label { Tag = tab, AutoSize = true, Padding = new Padding(12, 8, 0, 0), Font = new Font(Font, FontStyle.Bold) });
                foreach (ADXRibbonButton button in tab.Controls.SelectMany(g => g.Controls))
                    AddButton(null, button.RaiseOnClick).Tag = button;
            }
            folders.Dock = DockStyle.Left;
            folders.Width = 240;
            folders.HideSelection = false;
            folders.AfterSelect += (s, e) =>
            {
                if (e.Action != TreeViewAction.Unknown)
                {
                    Store.Current.SetCurrentFolder((MAPIFolder)e.Node.Tag);
                    Sync();
                    // As in Outlook the focus stays in the folder list (Mono moved it into the pane shown).
                    ActiveControl = folders;
                }
            };
            items.Dock = DockStyle.Fill;
            items.View = System.Windows.Forms.View.Details;
            items.FullRowSelect = true;
            // Every folder gets the same two columns, subject and a kind word, whereas Outlook's
            // view columns depend on the folder's type.
            items.Columns.Add("Subject", 320);
            items.Columns.Add("Kind", 120);
            items.SelectedIndexChanged += (s, e) => Store.Current.SetSelection(items.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).ToArray());
            items.DoubleClick += (s, e) => host.OpenInspector(SelectedItem);
            // Each pane that is shown becomes a tab page at the right, so only the selected one
            // can be seen at a time. Outlook can show several add-in panes at once in their own
            // regions.
            panes.Dock = DockStyle.Right;
            panes.Width = 520;
            Controls.Add(items);
            Controls.Add(panes);
            Controls.Add(folders);
            Controls.Add(ribbon);
            timer.Interval = 500;
            timer.Tick += (s, e) => Sync();
        }

        public object SelectedItem
        {
            get { return items.SelectedItems.Count > 0 ? items.SelectedItems[0].Tag : null; }
        }

        public IEnumerable<ADXOlForm> Panes
        {
            get { return panePages.Values.SelectMany(p => p.Controls.OfType<ADXOlForm>()); }
        }

        private Button AddButton(string text, System.Action click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => click();
            ribbon.Controls.Add(button);
            return button;
        }

        private static IEnumerable<MAPIFolder> AllFolders(MAPIFolder parent)
        {
            return parent.Folders.Cast<MAPIFolder>().SelectMany(f => new[] { f }.Concat(AllFolders(f)));
        }

        /// <summary>Brings the window up to date with the store and the add-in: ribbon, folders, items and panes.</summary>
        public void Sync()
        {
            foreach (Control control in ribbon.Controls)
            {
                if (control.Tag is ADXRibbonTab tab)
                    control.Text = tab.Caption;
                if (control.Tag is ADXRibbonButton button)
                {
                    control.Text = button.Caption;
                    control.Enabled = button.Enabled;
                    control.Visible = host.Components<ADXRibbonTab>().First(t => t.Controls.Any(g => g.Controls.Contains(button))).Visible;
                }
            }
            MAPIFolder current = Store.Current.Application.ActiveExplorer().CurrentFolder;
            List<MAPIFolder> all = AllFolders(Store.Current.Root).ToList();
            string list = string.Join("|", all.Select(f => f.FolderPath));
            if (list != folderList)
            {
                folderList = list;
                folders.Nodes.Clear();
                AddNodes(folders.Nodes, Store.Current.Root);
                folders.ExpandAll();
                moveMenu.Items.Clear();
                foreach (MAPIFolder folder in all)
                    moveMenu.Items.Add(folder.FolderPath, null, (s, e) => MoveSelected(folder));
            }
            if (current != null && (folders.SelectedNode == null || ((MAPIFolder)folders.SelectedNode.Tag).EntryID != current.EntryID))
                folders.SelectedNode = Find(folders.Nodes, current.EntryID);
            List<OutlookItem> content = current == null ? new List<OutlookItem>() : current.Items.Cast<OutlookItem>().ToList();
            list = string.Join("|", content.Select(i => i.EntryID + i.Subject));
            if (list != itemList)
            {
                itemList = list;
                items.Items.Clear();
                foreach (OutlookItem item in content)
                    items.Items.Add(new ListViewItem(new[] { item.Subject, ItemFields.Kind(item) }) { Tag = item });
            }
            SyncPanes(current);
        }

        private void SyncPanes(MAPIFolder current)
        {
            ADXOlFormsManager manager = host.FormsManager;
            if (manager == null)
                return;
            string kind = current == null ? null : Store.Current.FolderKind(current);
            // Every folder kind other than IPM.Appointment and IPM.Task falls to the one default
            // value. Unlike Outlook, contact, note and journal folders are therefore not told
            // apart from one another when choosing panes.
            int itemType = kind == "IPM.Appointment" ? 2 : kind == "IPM.Task" ? 2048 : 1;
            foreach (ADXOlFormsCollectionItem item in manager.Items.Where(i => i.ExplorerItemTypes != 0 && !string.IsNullOrEmpty(i.FormClassName)))
            {
                bool show = item.Enabled && ((int)item.ExplorerItemTypes & itemType) != 0 && (string.IsNullOrEmpty(item.FolderName) || current != null && item.FolderName == current.FolderPath);
                if (!panePages.TryGetValue(item, out TabPage page))
                    panePages[item] = page = new TabPage(item.FormClassName);
                if (show)
                {
                    if (!panes.TabPages.Contains(page))
                    {
                        panes.TabPages.Add(page);
                        // Brought to the front, as Outlook shows a pane when its folder is entered (Mono leaves a page added beside the selected one hidden).
                        panes.SelectedTab = page;
                    }
                    manager.ShowForm(item, page);
                }
                else if (panes.TabPages.Contains(page))
                {
                    manager.HideForm(item, page, !item.Enabled);
                    panes.TabPages.Remove(page);
                }
            }
        }

        public ADXOlForm ShowPane(string formClassName)
        {
            Sync();
            TabPage page = panes.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Text == formClassName);
            if (page == null)
                return null;
            panes.SelectedTab = page;
            return page.Controls.OfType<ADXOlForm>().FirstOrDefault();
        }

        public void ClosePanes()
        {
            timer.Stop();
            foreach (KeyValuePair<ADXOlFormsCollectionItem, TabPage> pane in panePages)
                host.FormsManager.HideForm(pane.Key, pane.Value, true);
        }

        private static void AddNodes(TreeNodeCollection nodes, MAPIFolder parent)
        {
            foreach (MAPIFolder folder in parent.Folders)
            {
                TreeNode node = nodes.Add(folder.Name);
                node.Tag = folder;
                AddNodes(node.Nodes, folder);
            }
        }

        private static TreeNode Find(TreeNodeCollection nodes, string entryId)
        {
            foreach (TreeNode node in nodes)
            {
                if (((MAPIFolder)node.Tag).EntryID == entryId)
                    return node;
                TreeNode found = Find(node.Nodes, entryId);
                if (found != null)
                    return found;
            }
            return null;
        }

        public void DeleteSelected()
        {
            if (SelectedItem != null)
                ((OutlookItem)SelectedItem).Delete();
            Sync();
        }

        public void MoveSelected(MAPIFolder folder)
        {
            if (SelectedItem != null)
                ((OutlookItem)SelectedItem).Move(folder);
            Sync();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Sync();
            timer.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            host.Shutdown();
            base.OnFormClosed(e);
        }
    }
}
