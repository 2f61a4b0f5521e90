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
                return AddinFixture.Controls(fixture.Host.Explorer.ShowPane(form)).OfType<TreeView>().First();
            });
        }

        private static ToolStripButton Button(TreeView tree, string text)
        {
            return tree.Parent.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripButton>()).First(b => b.Text == text);
        }

        private string[] Texts(TreeNodeCollection nodes)
        {
            return fixture.Ui(() => nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
        }

        private TreeNode Expand(TreeView tree, params string[] texts)
        {
            return fixture.Ui(() =>
            {
                TreeNodeCollection nodes = tree.Nodes;
                TreeNode node = null;
                foreach (string text in texts)
                {
                    node = nodes.Cast<TreeNode>().First(n => n.Text == text);
                    node.Collapse();
                    node.Expand();
                    nodes = node.Nodes;
                }
                return node;
            });
        }

        /// <summary>Clicks the pane's filter button and fills the dialog through its own controls; null closes it instead.</summary>
        private FilterDialog Filter(TreeView tree, string text, string project, string name)
        {
            var dialog = fixture.Opens<FilterDialog>(() => Button(tree, text).PerformClick());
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
                });
                fixture.Click(dialog, "Filter");
            }
            fixture.WaitUntil(() => !dialog.Visible, "the filter dialog to close");
            return dialog;
        }

        /// <summary>Double-clicks the node, as the user does, and returns the inspector it opened (closed again).</summary>
        private string Open(TreeNode node)
        {
            var inspector = fixture.Ui(() =>
            {
                node.TreeView.SelectedNode = node;
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(node.TreeView, new object[] { EventArgs.Empty });
                return System.Windows.Forms.Application.OpenForms.OfType<InspectorWindow>().FirstOrDefault();
            });
            Assert.NotNull(inspector);
            fixture.Ui(() => inspector.Close());
            return inspector.Subject;
        }

        [Fact]
        public void PanesShowOnlyInTheirFolders()
        {
            var tasks = Tasks();
            Assert.Equal(new[] { "frmProjectTasks" }, fixture.Ui(() => fixture.Host.Explorer.Panes.Where(p => p.Visible).Select(p => p.GetType().Name).ToArray()));
            Assert.Equal("Back Office", fixture.Ui(() => tasks.Parent.Text));
            var appointments = Appointments();
            Assert.Equal(new[] { "frmProjectAppointments" }, fixture.Ui(() => fixture.Host.Explorer.Panes.Where(p => p.Visible).Select(p => p.GetType().Name).ToArray()));
        }

        [Fact]
        public void TasksPaneLoadsRefreshesBrowsesAndOpensTasks()
        {
            var tree = Tasks();
            Assert.Equal(new[] { "Unassigned", "Litigation", "Contracts" }, Texts(tree.Nodes));
            Assert.Subset(Texts(tree.Nodes[0].Nodes).ToHashSet(), new[] { "Renew bar membership", "Call Contoso about lease terms" }.ToHashSet());

            string id = (string)fixture.Server("POST", "tasks", new JObject { ["description"] = "Pane refresh check" })["id"];
            try
            {
                Assert.DoesNotContain("Pane refresh check", Texts(tree.Nodes[0].Nodes));
                fixture.Ui(() => Button(tree, "Refresh Tasks").PerformClick());
                Assert.Contains("Pane refresh check", Texts(tree.Nodes[0].Nodes));
            }
            finally
            {
                fixture.Server("DELETE", "tasks/" + id);
                fixture.Ui(() => Button(tree, "Refresh Tasks").PerformClick());
            }

            var matter = Expand(tree, "Litigation", "My Litigation", "Acme Corp v. Brightline Ltd");
            Assert.Equal(new[] { "Acme Corp v. Brightline Ltd", "Harper Estate Dispute", "next" }, Texts(matter.Parent.Nodes));
            Assert.Contains("File defence statement", Texts(matter.Nodes));
            Assert.Equal("File defence statement", Open(fixture.Ui(() => matter.Nodes.Cast<TreeNode>().First(n => n.Text == "File defence statement"))));
        }

        [Fact]
        public void TasksFilterShowsMatchingTasksByMatter()
        {
            var tree = Tasks();
            Filter(tree, "Filter Tasks", "acme", "DEFENCE");
            Assert.Equal(new[] { "Acme Corp v. Brightline Ltd" }, Texts(tree.Nodes));
            var task = fixture.Ui(() => (Task)tree.Nodes[0].Nodes[0].Tag);
            Assert.Equal(new[] { "File defence statement - " + task.DueDate }, Texts(tree.Nodes[0].Nodes));
            Assert.Equal("Remove Task Filter", fixture.Ui(() => Button(tree, "Filter Tasks").ToolTipText));

            fixture.Ui(() => Button(tree, "Filter Tasks").PerformClick());
            Assert.Equal(new[] { "Unassigned", "Litigation", "Contracts" }, Texts(tree.Nodes));
            Assert.Equal("Filter Tasks", fixture.Ui(() => Button(tree, "Filter Tasks").ToolTipText));

            Filter(tree, "Filter Tasks", null, null);
            Assert.False(fixture.Ui(() => Button(tree, "Filter Tasks").Checked));
            Assert.Equal(new[] { "Unassigned", "Litigation", "Contracts" }, Texts(tree.Nodes));
        }
    }
}
