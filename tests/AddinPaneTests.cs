/*
 * Drives the add-in's tasks and appointments panes, shown in its own Outlook folders, and the
 * filter dialog they share. Pane moves the explorer to a folder and returns the tree of the pane
 * shown there. The other helpers read node texts, press toolbar buttons and double-click nodes,
 * always on the UI thread through fixture.Ui. Server data is changed through fixture.Server, and
 * each change is undone in a finally block and followed by a refresh or a pane entry, so the
 * shared server and panes match for the next test. Dispose returns the explorer to the Inbox after
 * every test.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.OL;
using Galsator.Common.Rest.Model;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using OfficeStandIns;
using SolsaRio;
using Xunit;

namespace Tests
{
    /// <summary>The tasks pane (jobs G), the appointments pane (H) and their filter dialog (I1), shown in the add-in's own folders.</summary>
    [Collection("Addin")]
    public class AddinPaneTests : IDisposable
    {
        private readonly AddinFixture fixture;

        public AddinPaneTests(AddinFixture fixture)
        {
            this.fixture = fixture;
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test. Returning to the Inbox means no pane is left
            // showing when the next test selects a folder.
            fixture.Ui(() => Store.Current.SetCurrentFolder(Store.Current.GetDefaultFolder(OlDefaultFolders.olFolderInbox)));
        }

        private TreeView Tasks()
        {
            return Pane(OlDefaultFolders.olFolderTasks, "Galsator Tasks", "frmProjectTasks");
        }

        private TreeView Appointments()
        {
            return Pane(OlDefaultFolders.olFolderCalendar, "Galsator Calendar", "frmProjectAppointments");
        }

        /// <summary>The explorer goes to the folder and the pane it shows there is selected; returns the pane's tree.</summary>
        private TreeView Pane(OlDefaultFolders parent, string folder, string form)
        {
            return fixture.Ui(() =>
            {
                Store.Current.SetCurrentFolder(AddinFixture.Folder(parent, folder));
                // Returns the first TreeView inside the pane that ShowPane finds for the form
                // name.
                return AddinFixture.Controls(fixture.Host.Explorer.ShowPane(form)).OfType<TreeView>().First();
            });
        }

        private static ToolStripButton Button(TreeView tree, string text)
        {
            // Toolbar buttons are looked up by their Text in every ToolStrip on the pane that
            // holds the tree, because the tree and its toolbars share one parent.
            return tree.Parent.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripButton>()).First(b => b.Text == text);
        }

        private string[] Texts(TreeNodeCollection nodes)
        {
            return fixture.Ui(() => nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
        }

        private string[] Subjects(TreeNode node)
        {
            // Each child's Tag is cast to Appointment, so this works only on nodes whose children
            // are appointment nodes.
            return fixture.Ui(() => node.Nodes.Cast<TreeNode>().Select(n => ((Appointment)n.Tag).Subject).ToArray());
        }

        /// <summary>Clicks the pane's filter button and fills the dialog through its own controls (null closes it instead); returns its heading.</summary>
        private string Filter(TreeView tree, string text, string project, string name, string start = null, string due = null)
        {
            // The dialog's heading is read before it is filled in, so callers can check which pane
            // opened it.
            var dialog = fixture.Opens<FilterDialog>(() => Button(tree, text).PerformClick());
            string heading = fixture.Ui(() => AddinFixture.Controls(dialog).First(c => c.Name == "lblMain").Text);
            if (project == null)
            {
                fixture.Ui(() => ((Button)AddinFixture.Controls(dialog).First(c => c.Name == "closeButton")).PerformClick());
            }
            else
            {
                fixture.Ui(() =>
                {
                    AddinFixture.Controls(dialog).First(c => c.Name == "txtProjectName").Text = project;
                    AddinFixture.Controls(dialog).First(c => c.Name == "txtTaskName").Text = name;
                    if (start != null)
                        AddinFixture.Controls(dialog).First(c => c.Name == "txtStartDate").Text = start;
                    if (due != null)
                        AddinFixture.Controls(dialog).First(c => c.Name == "txtDueDate").Text = due;
                });
                // Pressing Filter hides the dialog, and the pane then rebuilds its tree from the
                // entered values.
                fixture.Click(dialog, "Filter");
            }
            // The pane acts on the dialog's values after its modal loop ends, which can be after it hides.
            fixture.WaitUntil(() => project == null ? !Button(tree, text).Checked : Button(tree, text).ToolTipText.StartsWith("Remove"), "the filter");
            return heading;
        }

        /// <summary>Double-clicks the node, as the user does.</summary>
        private void DoubleClick(TreeNode node)
        {
            fixture.Ui(() =>
            {
                // The node is selected first, as a real click would do, and the tree's protected
                // OnDoubleClick is then raised through the fixture.
                node.TreeView.SelectedNode = node;
                AddinFixture.Raise(node.TreeView, "OnDoubleClick", EventArgs.Empty);
            });
        }

        /// <summary>Double-clicks the node and returns the inspector it opened (closed again).</summary>
        private string Open(TreeNode node)
        {
            DoubleClick(node);
            // The double-click must have opened an inspector window. Its Subject is read after it
            // closes.
            var inspector = fixture.Ui(() => System.Windows.Forms.Application.OpenForms.OfType<InspectorWindow>().FirstOrDefault());
            Assert.NotNull(inspector);
            fixture.Ui(() => inspector.Close());
            return inspector.Subject;
        }

        [Fact]
        public void TasksPaneLoadsRefreshesBrowsesAndOpensTasks()
        {
            var tree = Tasks();
            // The tasks folder shows no projects pane and no appointments pane.
            Assert.Null(fixture.Ui(() => fixture.Host.Explorer.ShowPane("frmProjects") ?? fixture.Host.Explorer.ShowPane("frmProjectAppointments")));
            Assert.Equal("Back Office", fixture.Ui(() => tree.Parent.Text));
            Assert.Equal(new[] { "Unassigned", "Litigation", "Contracts" }, Texts(tree.Nodes));
            // The Unassigned node must hold at least these two tasks and may hold others.
            Assert.Subset(Texts(tree.Nodes[0].Nodes).ToHashSet(), new[] { "Renew bar membership", "Call Contoso about lease terms" }.ToHashSet());

            // The new task's id is kept so the finally block can delete it.
            string id = (string)fixture.Server("POST", "tasks", new JObject { ["description"] = "Pane refresh check" })["id"];
            try
            {
                // A task added on the server is not shown until Refresh Tasks is pressed.
                Assert.DoesNotContain("Pane refresh check", Texts(tree.Nodes[0].Nodes));
                fixture.Ui(() => Button(tree, "Refresh Tasks").PerformClick());
                Assert.Contains("Pane refresh check", Texts(tree.Nodes[0].Nodes));

                // A change the task sync pulls shows when the pane is entered next.
                fixture.Server("PUT", "tasks/" + id, new JObject { ["description"] = "Pane entry check" });
                // The ribbon's Refresh runs the sync, and the pane reloads only when it is
                // entered.
                fixture.Ui(() => fixture.Host.ClickRibbonButton("Refresh"));
                Enter(tree);
                Assert.Contains("Pane entry check", Texts(tree.Nodes[0].Nodes));
            }
            finally
            {
                fixture.Server("DELETE", "tasks/" + id);
                // After the delete, a refresh removes the test task from the pane again.
                fixture.Ui(() => Button(tree, "Refresh Tasks").PerformClick());
            }

            // Expand walks the path of node texts, and the matter's parent is the "My Litigation"
            // filter node.
            var matter = fixture.Expand(tree, "Litigation", "My Litigation", "Acme Corp v. Brightline Ltd");
            var filter = fixture.Ui(() => matter.Parent);
            // The filter shows two matters per page, then a "next" node. Double-clicking "next"
            // shows the following page, which ends in "previous".
            Assert.Equal(new[] { "Acme Corp v. Brightline Ltd", "Harper Estate Dispute", "next" }, Texts(filter.Nodes));
            DoubleClick(fixture.Ui(() => filter.LastNode));
            Assert.Equal(new[] { "Northwind Patent Claim", "previous" }, Texts(filter.Nodes));
            DoubleClick(fixture.Ui(() => filter.LastNode));
            // Paging rebuilt the filter's nodes, so the matter is expanded again before its tasks
            // are read.
            matter = fixture.Expand(tree, "Litigation", "My Litigation", "Acme Corp v. Brightline Ltd");
            Assert.Contains("File defence statement", Texts(matter.Nodes));
            Assert.Equal("File defence statement", Open(fixture.Ui(() => matter.Nodes.Cast<TreeNode>().First(n => n.Text == "File defence statement"))));
        }

        /// <summary>The user clicks into the folder list, then into the pane's tree, which raises the pane's ADXEnter (once the focus events are handled).</summary>
        private void Enter(TreeView tree)
        {
            // DoEvents after each Focus call runs the queued focus events, so the pane's ADXEnter
            // fires when the tree takes focus.
            fixture.Ui(() => { Folders().Focus(); System.Windows.Forms.Application.DoEvents(); tree.Focus(); System.Windows.Forms.Application.DoEvents(); });
        }

        private TreeView Folders()
        {
            return fixture.Host.Explorer.Controls.OfType<TreeView>().First();
        }

        /// <summary>The user clicks the folder in the explorer's folder list.</summary>
        private void Click(MAPIFolder folder)
        {
            // Raising OnAfterSelect with a mouse action and a node tagged with the folder is how
            // these tests click a folder.
            fixture.Ui(() => { AddinFixture.Raise(Folders(), "OnAfterSelect", new TreeViewEventArgs(new TreeNode { Tag = folder }, TreeViewAction.ByMouse)); System.Windows.Forms.Application.DoEvents(); });
        }

        [Fact]
        public void TasksFilterShowsMatchingTasksByMatter()
        {
            var tree = Tasks();
            // The lower-case project text and upper-case task text still match "Acme" and
            // "defence", and the due date narrows the list to one task.
            Filter(tree, "Filter Tasks", "acme", "DEFENCE", null, "12/22/2026");
            Assert.Equal(new[] { "Acme Corp v. Brightline Ltd" }, Texts(tree.Nodes));
            var task = fixture.Ui(() => (Task)tree.Nodes[0].Nodes[0].Tag);
            // A filtered task's label is its description followed by " - " and its DueDate.
            Assert.Equal(new[] { "File defence statement - " + task.DueDate }, Texts(tree.Nodes[0].Nodes));
            Assert.Equal("Remove Task Filter", fixture.Ui(() => Button(tree, "Filter Tasks").ToolTipText));

            // While a filter is set, the same button removes it and the full tree returns.
            fixture.Ui(() => Button(tree, "Filter Tasks").PerformClick());
            Assert.Equal(new[] { "Unassigned", "Litigation", "Contracts" }, Texts(tree.Nodes));
            Assert.Equal("Filter Tasks", fixture.Ui(() => Button(tree, "Filter Tasks").ToolTipText));

            // Closing the dialog without filtering leaves the button unchecked and the tree
            // unchanged.
            Filter(tree, "Filter Tasks", null, null);
            Assert.False(fixture.Ui(() => Button(tree, "Filter Tasks").Checked));
            Assert.Equal(new[] { "Unassigned", "Litigation", "Contracts" }, Texts(tree.Nodes));
        }
    
        [Fact]
        public void AppointmentsPaneLoadsRefreshesBrowsesAndOpensAppointments()
        {
            var tree = Appointments();
            Assert.Equal(new[] { "Unassigned", "Litigation", "Contracts" }, Texts(tree.Nodes));
            Assert.Contains("Lunch with Acme", Subjects(tree.Nodes[0]));

            // Before the server change, only one matter is due for renewal.
            Assert.Equal(new[] { "Contoso Office Lease" }, Texts(fixture.Expand(tree, "Contracts", "Due for Renewal").Nodes));
            // Matter M4 is added to the renewals filter on the server, and the finally block
            // purges it again.
            fixture.Server("POST", "matters/contracts/filters/renewals/add", new JObject { ["id"] = "M4" });
            string id = (string)fixture.Server("POST", "appointments", new JObject { ["subject"] = "Pane refresh check", ["startTime"] = "2026-12-22T09:30:00Z", ["endTime"] = "2026-12-22T10:00:00Z" })["id"];
            try
            {
                fixture.Ui(() => Button(tree, "Refresh Appointments").PerformClick());
                // After a refresh, the renewal filter holds two matters and a "next" node.
                Assert.Equal(new[] { "Acme Supply Agreement", "Contoso Office Lease", "next" }, Texts(fixture.Expand(tree, "Contracts", "Due for Renewal").Nodes));
                Assert.Contains("Pane refresh check", Subjects(tree.Nodes[0]));
            }
            finally
            {
                fixture.Server("DELETE", "appointments/" + id);
                fixture.Server("POST", "matters/contracts/filters/renewals/purge/M4");
                fixture.Ui(() => Button(tree, "Refresh Appointments").PerformClick());
            }

            var filter = fixture.Expand(tree, "Contracts", "My Contracts");
            DoubleClick(fixture.Ui(() => filter.LastNode));
            Assert.Equal(new[] { "Fabrikam Distribution Deal", "previous" }, Texts(filter.Nodes));
            DoubleClick(fixture.Ui(() => filter.LastNode));
            var matter = fixture.Expand(tree, "Contracts", "My Contracts", "Contoso Office Lease");
            var node = fixture.Ui(() => matter.Nodes.Cast<TreeNode>().First(n => ((Appointment)n.Tag).Subject == "Lease renewal meeting"));
            Assert.Equal("Lease renewal meeting", Open(node));

            // The right-click menu opens the clicked node's record, not the one selected before.
            fixture.Ui(() => tree.SelectedNode = matter);
            // The pane's private cmsTeamConnect menu is taken by reflection, so it can be closed
            // once the right-click has opened it.
            var menu = (ContextMenuStrip)tree.Parent.GetType().GetField("cmsTeamConnect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tree.Parent);
            fixture.Ui(() => AddinFixture.Raise(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, 0, 0)));
            Assert.Same(node, fixture.Ui(() => tree.SelectedNode));
            fixture.Ui(() => menu.Close());
        }

        [Fact]
        public void AppointmentsFilterShowsMatchesUntilThePaneIsEntered()
        {
            var tree = Appointments();
            // Filter returns the dialog's heading, which is "Filter Appointments" for this pane.
            Assert.Equal("Filter Appointments", Filter(tree, "Filter Appointments", "contoso", "LEASE", "12/18/2026"));
            Assert.Equal(new[] { "Contoso Office Lease" }, Texts(tree.Nodes));
            var appointment = fixture.Ui(() => (Appointment)tree.Nodes[0].Nodes[0].Tag);
            // A filtered appointment's label is its StartTime and EndTime joined by " - ".
            Assert.Equal(new[] { appointment.StartTime + " - " + appointment.EndTime }, Texts(tree.Nodes[0].Nodes));
            Assert.Equal("Lease renewal meeting", appointment.Subject);
            Assert.Equal("Remove Appointment Filter", fixture.Ui(() => Button(tree, "Filter Appointments").ToolTipText));

            string id = (string)fixture.Server("POST", "appointments", new JObject { ["subject"] = "Pane entry check", ["startTime"] = "2026-12-22T09:30:00Z", ["endTime"] = "2026-12-22T10:00:00Z" })["id"];
            try
            {
                // Leaving the folder and coming back is no entry of the pane: the filtered view stays.
                Click(Store.Current.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
                // After the calendar folder is selected again, the filtered view is still there
                // and the new appointment is not shown.
                Click(AddinFixture.Folder(OlDefaultFolders.olFolderCalendar, "Galsator Calendar"));
                Assert.Equal(new[] { "Contoso Office Lease" }, Texts(tree.Nodes));
                // Entering the pane clears the filter, resets the button and reloads, so the
                // appointment added on the server now appears.
                Enter(tree);
                Assert.Equal(new[] { "Unassigned", "Litigation", "Contracts" }, Texts(tree.Nodes));
                Assert.Equal("Filter Appointments", fixture.Ui(() => Button(tree, "Filter Appointments").ToolTipText));
                Assert.False(fixture.Ui(() => Button(tree, "Filter Appointments").Checked));
                Assert.Contains("Pane entry check", Subjects(tree.Nodes[0]));
            }
            finally
            {
                fixture.Server("DELETE", "appointments/" + id);
                // Entering the pane once more reloads it without the deleted appointment.
                Enter(tree);
            }
        }
    }
}
