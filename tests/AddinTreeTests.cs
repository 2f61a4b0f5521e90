/*
 * Drives the add-in's documents pane through its tree, toolbar, context menus and dialogs, and
 * checks what it shows against the test server's data. Each test gets the pane from the fixture,
 * opens tree nodes by path, and reads nodes, list items and menu states through UI-thread calls,
 * so WinForms controls are only touched from their own thread. Actions that may open a modal form
 * are started without waiting, so the test can fill in or answer the form and then wait on the
 * returned flag. Tests that change server data or global add-in state put it back in finally
 * blocks, because the xUnit collection fixture is shared by every test in the "Addin" collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galsator.Common.Helpers;
using Galsator.Common.UI;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Web.WebView2.WinForms;
using OfficeStandIns;
using SolsaRio;
using Xunit;

namespace Tests
{
    /// <summary>The documents pane's tree and toolbar (jobs D1-D12) and the browser pane (E1).</summary>
    [Collection("Addin")]
    public class AddinTreeTests
    {
        private readonly AddinFixture fixture;
        private readonly frmProjects pane;

        public AddinTreeTests(AddinFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new instance for every test, so each test asks the fixture for the
            // pane again.
            pane = fixture.Projects();
        }

        /// <summary>
        /// Sorting with the ordinal comparer makes the checks independent of the tree's order and
        /// the culture. A paging node "next" sorts after names that start with a capital letter,
        /// because lowercase letters have higher codes; that is why it comes last in the expected
        /// arrays below.
        /// </summary>
        private string[] Texts(TreeNode node)
        {
            return fixture.Ui(() => node.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t, StringComparer.Ordinal).ToArray());
        }

        /// <summary>The node's children as the tree shows them.</summary>
        private string[] Shown(TreeNode node)
        {
            // Unlike Texts, this keeps the tree's own order, so it is used where the order is the
            // thing being checked.
            return fixture.Ui(() => node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
        }

        private TreeNode Child(TreeNode node, string text)
        {
            // First throws if no child has this text, which stops the test at the missing node.
            return fixture.Ui(() => node.Nodes.Cast<TreeNode>().First(n => n.Text == text));
        }

        private string[] Documents()
        {
            // Each item is written as "text:imageIndex", so one comparison checks both the name
            // and the icon of every listed document.
            return fixture.Ui(() => pane.documentListView.Items.Cast<ListViewItem>().Select(i => i.Text + ":" + i.ImageIndex).OrderBy(t => t).ToArray());
        }

        private string[] Members(string filter)
        {
            // Reads the filter's member ids from the server itself, not from the tree, so removals
            // are checked at the source.
            return fixture.Server("GET", filter).Select(m => (string)m["id"]).ToArray();
        }

        /// <summary>Starts the action on the UI thread and returns whether it has finished (it may open a modal form).</summary>
        private Func<bool> Start(System.Action action)
        {
            // The flag is captured by the closure and set only after the action returns. If the
            // action opens a modal dialog, the flag stays false until that dialog is closed, which
            // lets the caller answer the dialog and then wait on the flag.
            var done = false;
            fixture.Begin(() =>
            {
                action();
                done = true;
            });
            return () => done;
        }

        private Func<bool> Toolbar(string text)
        {
            // Uses the pane's first ToolStrip; clicking through Start keeps the test free if the
            // button opens a message box.
            return Start(() => AddinFixture.Controls(pane).OfType<ToolStrip>().First().Items.Cast<ToolStripItem>().First(i => i.Text == text).PerformClick());
        }

        /// <summary>Right-clicks the node and reads the tree menu as its Opening handler leaves it.</summary>
        private Dictionary<string, string> Menu(TreeNode node)
        {
            return fixture.Ui(() =>
            {
                // The menu's Opening handler works on the selected node, so the node must be
                // selected before Show.
                pane.tvProject.SelectedNode = node;
                pane.cmsTeamConnect.Show(pane.tvProject, 0, 0);
                // Items are read between Show and Close, when the handler has already set them:
                // not Available gives "hidden", otherwise Enabled gives "on" or "off".
                // ToDictionary throws if two items share a text.
                var items = pane.cmsTeamConnect.Items.Cast<ToolStripItem>().ToDictionary(i => i.Text, i => !i.Available ? "hidden" : i.Enabled ? "on" : "off");
                pane.cmsTeamConnect.Close();
                return items;
            });
        }

        /// <summary>Right-clicks the node and chooses the menu item.</summary>
        private Func<bool> Choose(TreeNode node, string text)
        {
            // Checking that the item is enabled first gives a clear assertion failure instead of a
            // click that does nothing and a wait that runs out.
            Assert.Equal("on", Menu(node)[text]);
            return Start(() => pane.cmsTeamConnect.Items.Cast<ToolStripItem>().First(i => i.Text == text).PerformClick());
        }

        private void DoubleClick(TreeNode node)
        {
            // Raises the tree's protected double-click handler with the node in the event
            // arguments (left button, two clicks), as a real double-click on that node would.
            fixture.Ui(() => AddinFixture.Raise(pane.tvProject, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0)));
        }

        private T Shown<T>(Func<T, bool> which = null) where T : Form
        {
            T form = null;
            // Polls the open forms for a visible form of type T that passes the optional test. The
            // assignment inside the predicate keeps the form that was found, and the type name
            // labels the wait if it fails.
            fixture.WaitUntil(() => (form = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (which == null || which(f)))) != null, typeof(T).Name);
            return form;
        }

        private string Page(Form form)
        {
            // Single fails unless the form holds exactly one WebView2; the page text is read from
            // its first child control.
            return fixture.Ui(() => AddinFixture.Controls(form).OfType<WebView2>().Single().Controls[0].Text);
        }

        [Fact]
        public void PaneShowsTheTypeRootsAndTheConfiguredColumns()
        {
            Assert.Equal("Back Office", fixture.Ui(() => pane.Text));
            Assert.Equal(new[] { "Litigation", "Contracts", "Entities", "Invoices" }, fixture.Ui(() => pane.tvProject.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()));
            Assert.Contains("Open Back Office", fixture.Ui(() => AddinFixture.Controls(pane).OfType<ToolStrip>().First().Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
            // The list view's columns must match the visible column headers from the user
            // settings, in the same order.
            Assert.Equal(fixture.Ui(() => UserSettings.getInstance().ColumnHeaders.Values.Where(h => h.Visible).Select(h => h.Text).ToArray()),
                fixture.Ui(() => pane.documentListView.Columns.Cast<ColumnHeader>().Select(c => c.Text).ToArray()));
            Assert.Contains("File Name", fixture.Ui(() => pane.documentListView.Columns.Cast<ColumnHeader>().Select(c => c.Text).ToArray()));
        }

        [Fact]
        public void RefreshReloadsTheTreeFromTheServerOrShowsNotConnected()
        {
            var recent = new[] { "Litigation", "Recently Opened" };
            Assert.Equal(new[] { "Northwind Patent Claim" }, Texts(fixture.Expand(recent)));
            // Adds a second record to the recent filter on the server only. The next expand still
            // shows one record, which shows that expanding reuses what was loaded until Refresh
            // reloads it.
            fixture.Server("POST", "matters/litigation/filters/lit-recent/add", new Newtonsoft.Json.Linq.JObject { ["id"] = "M2" });
            try
            {
                Assert.Equal(new[] { "Northwind Patent Claim" }, Texts(fixture.Expand(recent)));
                fixture.WaitUntil(Toolbar("Refresh Documents"), "Refresh");
                // A "next" paging node may appear once the filter has more records, so it is left
                // out before comparing.
                Assert.Equal(new[] { "Harper Estate Dispute", "Northwind Patent Claim" }, Texts(fixture.Expand(recent)).Where(t => t != "next"));
            }
            finally
            {
                // Takes the record out of the filter again and reloads the pane, so later tests
                // see the original list.
                fixture.Server("POST", "matters/litigation/filters/lit-recent/purge/M2");
                fixture.Ui(() => pane.refresh());
            }
            // With the add-in in RESET state, Refresh disables the tree and puts "Not connected."
            // in the toolbar's last item.
            Global.AddInState = Global.AddinState.RESET;
            try
            {
                fixture.WaitUntil(Toolbar("Refresh Documents"), "Refresh");
                Assert.False(fixture.Ui(() => pane.tvProject.Enabled));
                Assert.Equal("Not connected.", fixture.Ui(() => AddinFixture.Controls(pane).OfType<ToolStrip>().First().Items.Cast<ToolStripItem>().Last().Text));
            }
            finally
            {
                // Restoring AUTHENTICATED and refreshing again must enable the tree again; the
                // assertion after the finally block checks this.
                Global.AddInState = Global.AddinState.AUTHENTICATED;
                fixture.Ui(() => pane.refresh());
            }
            Assert.True(fixture.Ui(() => pane.tvProject.Enabled));
        }

        [Theory]
        [InlineData(false, "Litigation", "Recently Opened", "Harper Estate Dispute", "matters/litigation/filters/lit-recent", "M2")]
        [InlineData(true, "Entities", "Companies", "Ellen Harper", "entities/filters/companies", "E2")]
        public void SearchAddsToAFilterAndRemoveFolderTakesItOut(bool entities, string root, string filter, string name, string members, string id)
        {
            // Runs once for a matter filter and once for an entity filter; the radio button picks
            // which kind of record the search dialog looks for.
            var search = fixture.Opens<frmSearch>(() => AddinFixture.Controls(pane).OfType<ToolStrip>().First().Items.Cast<ToolStripItem>().First(i => i.Text == "Search").PerformClick());
            fixture.Ui(() =>
            {
                var controls = AddinFixture.Controls(search).ToList();
                ((RadioButton)controls.First(c => c.Name == (entities ? "rbEntities" : "rbMatters"))).Checked = true;
                var filters = (ComboBox)controls.First(c => c.Name == "cboFilter");
                // The filter is chosen by its Name among the combo box's Filter items; First
                // throws if the server offers no such filter.
                filters.SelectedItem = filters.Items.Cast<Galsator.Common.Rest.Model.Filter>().First(f => f.Name == filter);
                controls.First(c => c.Name == "txtSearch").Text = "Harper";
            });
            fixture.Click(search, "Search");
            fixture.Ui(() =>
            {
                var results = (ListBox)AddinFixture.Controls(search).First(c => c.Name == "lstResults");
                // The search text must match exactly one record, so choosing index 0 adds the
                // expected id.
                Assert.Equal(1, results.Items.Count);
                results.SelectedIndex = 0;
            });
            fixture.Click(search, "Add");
            // Add closes the dialog once the record is on the server, which the member check then
            // confirms.
            fixture.WaitUntil(() => !search.Visible, "the search dialog to close");
            Assert.Contains(id, Members(members));
            var node = Child(fixture.Expand(root, filter), name);

            fixture.WaitUntil(Choose(node, "Remove Folder"), "Remove Folder");
            Assert.DoesNotContain(id, Members(members));
            // After Remove Folder the selection moves to the filter node, and the removed record
            // is no longer among its children.
            var parent = fixture.Ui(() => pane.tvProject.SelectedNode);
            Assert.Equal(filter, parent.Text);
            Assert.DoesNotContain(name, Texts(parent));
        }

        [Fact]
        public void ExpandingLoadsFiltersRecordsFoldersAndTheirDocuments()
        {
            Assert.Equal(new[] { "My Litigation", "Recently Opened" }, Texts(fixture.Expand("Litigation")));
            Assert.Equal(new[] { "Acme Corp v. Brightline Ltd", "Harper Estate Dispute", "next" }, Texts(fixture.Expand("Litigation", "My Litigation")));
            Assert.Equal(new[] { "Correspondence" }, Texts(fixture.Expand("Litigation", "My Litigation", "Acme Corp v. Brightline Ltd")));
            // Expanding a record also lists its documents; the number after each name is the list
            // item's image index.
            Assert.Equal(new[] { "Budget M1.csv:6", "Notes M1.txt:10" }, Documents());
            fixture.Expand("Litigation", "My Litigation", "Acme Corp v. Brightline Ltd", "Correspondence");
            Assert.Equal(new[] { "Letter to client.eml:20" }, Documents());
            Assert.Equal(new[] { "Companies", "My Contacts" }, Texts(fixture.Expand("Entities")));
            fixture.Expand("Entities", "My Contacts", "Acme Corp");
            Assert.Equal(new[] { "Notes E1.txt:10" }, Documents());
            Assert.Equal(new[] { "All Invoices", "Awaiting Approval", "On Hold" }, Texts(fixture.Expand("Invoices")));
            Assert.Equal(new[] { "INV-2026-0101", "INV-2026-0102", "next" }, Texts(fixture.Expand("Invoices", "All Invoices")));

            // A long list keeps the server's order.
            var parent = "Long " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var id = (string)fixture.Server("POST", "folders", new Newtonsoft.Json.Linq.JObject { ["name"] = parent, ["parentId"] = "FD-M4" })["id"];
            var names = Enumerable.Range(1, 30).Select(i => "Part " + (31 - i)).ToArray();
            foreach (var name in names)
                fixture.Server("POST", "folders", new Newtonsoft.Json.Linq.JObject { ["name"] = name, ["parentId"] = id });
            // Thirty folders are posted as "Part 30" down to "Part 1" (i = 1 gives 31 - 1 = 30).
            // An ordinal sort would give "Part 1", "Part 10", "Part 11" and so on, so comparing
            // the unsorted children shows the server's order is kept. The random suffix keeps
            // folders from earlier runs out of this parent.
            Assert.Equal(names, Shown(fixture.Expand("Contracts", "My Contracts", "Acme Supply Agreement", parent)));
        }

        [Fact]
        public void NextAndPreviousPageThroughAFilter()
        {
            var filter = fixture.Expand("Contracts", "My Contracts");
            // The first page holds two records and a "next" node; double-clicking "next" shows the
            // last record and a "previous" node, and "previous" brings back the first page.
            Assert.Equal(new[] { "Acme Supply Agreement", "Contoso Office Lease", "next" }, Shown(filter));
            DoubleClick(Child(filter, "next"));
            Assert.Equal(new[] { "Fabrikam Distribution Deal", "previous" }, Shown(filter));
            DoubleClick(Child(filter, "previous"));
            Assert.Equal(new[] { "Acme Supply Agreement", "Contoso Office Lease", "next" }, Shown(filter));
        }

        [Fact]
        public void TreeMenuFitsTheNode()
        {
            // With nothing copied, Paste starts off everywhere; it is cleared again in the finally
            // block so later tests start the same way.
            fixture.Ui(() => pane.copiedDocuments.Clear());
            var filter = fixture.Expand("Litigation", "My Litigation");
            var menu = Menu(filter);
            Assert.Equal(new[] { "off", "hidden", "off", "off" }, new[] { menu["View in Back Office"], menu["View Summary"], menu["Remove Folder"], menu["Paste"] });
            menu = Menu(Child(filter, "next"));
            Assert.Equal(new[] { "hidden", "hidden", "hidden", "off" }, new[] { menu["View in Back Office"], menu["View Summary"], menu["Remove Folder"], menu["Paste"] });
            Assert.Equal("hidden", Menu(fixture.Expand("Contracts", "My Contracts", "Acme Supply Agreement"))["View Summary"]);
            menu = Menu(Child(fixture.Expand("Invoices", "All Invoices"), "INV-2026-0101"));
            Assert.Equal(new[] { "on", "on", "off" }, new[] { menu["View in Back Office"], menu["View Summary"], menu["Remove Folder"] });
            var matter = fixture.Expand("Litigation", "My Litigation", "Acme Corp v. Brightline Ltd");
            menu = Menu(matter);
            Assert.Equal(new[] { "on", "on", "on", "on", "off" }, new[] { menu["View in Back Office"], menu["Create Sub-Folder"], menu["View Summary"], menu["Remove Folder"], menu["Paste"] });

            fixture.Ui(() => pane.documentListView.Items[0].Selected = true);
            // Copying the first listed document turns Paste on for the record's folder, while the
            // filter node above the record keeps it off.
            fixture.Ui(() => pane.cmsDocumentListview.Items.Cast<ToolStripItem>().First(i => i.Text == "Copy").PerformClick());
            try
            {
                Assert.Equal("on", Menu(fixture.Ui(() => matter.Nodes[0]))["Paste"]);
                Assert.Equal("off", Menu(fixture.Ui(() => matter.Parent))["Paste"]);
            }
            finally
            {
                fixture.Ui(() => pane.copiedDocuments.Clear());
            }
        }

        [Fact]
        public void CreateSubFolderAsksForANameAndCreatesItOnTheServer()
        {
            // The random suffix keeps the new folder's name unique, so the server checks cannot
            // match a folder left by another run.
            var name = "Pleadings " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var matter = fixture.Expand("Litigation", "My Litigation", "Harper Estate Dispute");
            var done = Choose(matter, "Create Sub-Folder");
            var box = Shown<Form>(f => f.Text == "Name Required");
            fixture.Ui(() => AddinFixture.Controls(box).OfType<TextBox>().Single().Text = name);
            // The name dialog is modal, so Choose has returned only its finished flag; OK is
            // clicked first and the flag is waited on afterwards.
            fixture.Click(box, "OK");
            fixture.WaitUntil(done, "Create Sub-Folder");
            Assert.Contains(name, fixture.Server("GET", "folders/FD-M2/children").Select(f => (string)f["name"]));
            Assert.Equal(new[] { "Correspondence", name }, Texts(fixture.Expand("Litigation", "My Litigation", "Harper Estate Dispute")));

            done = Choose(matter, "Create Sub-Folder");
            box = Shown<Form>(f => f.Text == "Name Required");
            fixture.Click(box, "Cancel");
            fixture.WaitUntil(done, "Create Sub-Folder");
            // Cancel creates nothing: the record keeps its two folders, the existing one and the
            // one made above.
            Assert.Equal(2, fixture.Server("GET", "folders/FD-M2/children").Count());

            // An entity record offers the same Create Sub-Folder item and creates the folder under
            // its own parent id on the server.
            done = Choose(fixture.Expand("Entities", "My Contacts", "Ellen Harper"), "Create Sub-Folder");
            box = Shown<Form>(f => f.Text == "Name Required");
            fixture.Ui(() => AddinFixture.Controls(box).OfType<TextBox>().Single().Text = name);
            fixture.Click(box, "OK");
            fixture.WaitUntil(done, "Create Sub-Folder");
            Assert.Contains(name, fixture.Server("GET", "folders/FD-E2/children").Select(f => (string)f["name"]));
        }

        [Fact]
        public void SummaryOfAMatterAndApprovalOfAnInvoice()
        {
            Choose(fixture.Expand("Litigation", "My Litigation", "Acme Corp v. Brightline Ltd"), "View Summary");
            var matter = Shown<frmStatusSummary>();
            // The summary page loads after the form opens, so the test waits until the record's
            // number appears in its text.
            fixture.WaitUntil(() => Page(matter).Contains("2026-001"), "the matter summary");
            Assert.Contains("Acme Corp v. Brightline Ltd", Page(matter));
            fixture.Ui(() => matter.Close());

            Choose(Child(fixture.Expand("Invoices", "All Invoices"), "INV-2026-0101"), "View Summary");
            var invoice = Shown<frmInvoiceSummary>();
            fixture.WaitUntil(() => Page(invoice).Contains("INV-2026-0101"), "the invoice summary");
            try
            {
                foreach (var action in new[] { "Approve:APPROVED", "On Hold:ON_HOLD" })
                {
                    fixture.Click(invoice, action.Split(':')[0]);
                    // Each button changes the invoice's status on the server before the click
                    // returns, and the page then shows the new status.
                    Assert.Equal(action.Split(':')[1], (string)fixture.Server("GET", "invoices/all-invoices").First(i => (string)i["id"] == "I1")["status"]);
                    Assert.Contains(action.Split(':')[1], Page(invoice));
                }
                // Reject with no comment is refused with a modal message, so it is started without
                // waiting and the message is answered first.
                var done = Start(() => AddinFixture.Controls(invoice).OfType<Button>().First(b => b.Text == "Reject").PerformClick());
                Assert.Equal("This action could not be completed. See your system administrator.", fixture.Answer());
                fixture.WaitUntil(done, "the refused rejection");
                // The comment goes into the first text box that is not read-only, and Reject then
                // sends it with the status.
                fixture.Ui(() => AddinFixture.Controls(invoice).OfType<TextBox>().First(t => !t.ReadOnly).Text = "Rates above the agreed cap");
                fixture.Click(invoice, "Reject");
                var rejected = fixture.Server("GET", "invoices/all-invoices").First(i => (string)i["id"] == "I1");
                Assert.Equal("REJECTED", (string)rejected["status"]);
                Assert.Equal("Rates above the agreed cap", (string)rejected["rejectionComments"]);

                fixture.Click(invoice, "Next >");
                Assert.Contains("INV-2026-0102", Page(invoice));
                // The second invoice is the last one in the list, so "Next >" is disabled on it.
                Assert.False(fixture.Ui(() => AddinFixture.Controls(invoice).OfType<Button>().First(b => b.Text == "Next >").Enabled));
            }
            finally
            {
                fixture.Ui(() => invoice.Close());
            }
        }

        [Fact]
        public void OpenInSystemHandsOnTheRecordsPage()
        {
            fixture.Expand("Litigation", "My Litigation");
            var done = Toolbar("Open Back Office");
            // Open is refused while a filter node is selected; a document folder goes on to the
            // launcher instead.
            Assert.Equal("This action is not allowed.", fixture.Answer());
            fixture.WaitUntil(done, "Open");
            fixture.Expand("Litigation", "My Litigation", "Acme Corp v. Brightline Ltd", "Correspondence");
            done = Toolbar("Open Back Office");
            // No desktop opener here: the launcher's not-found error is what the add-in shows.
            Assert.Equal("Cannot find the specified file", fixture.Answer());
            fixture.WaitUntil(done, "Open");
        }

        [Fact]
        public void ToolbarVersionAndHelp()
        {
            var done = Toolbar("Version");
            // The version message must end with the version line, after whatever text comes before
            // it.
            Assert.EndsWith("\nVersion 1.0.0.0", fixture.Answer());
            fixture.WaitUntil(done, "Version");
            Toolbar("Help");
            var help = Shown<frmHelpBrowser>();
            fixture.Ui(() => help.Close());
            // Help writes the guide PDF to the temp folder, which must exist once the help browser
            // has opened.
            Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), "GalsatorOfficeLinkGuide.pdf")));
        }

        [Fact]
        public void BrowserPaneShowsOnlyOnTheHiddenViewFolder()
        {
            var inbox = Store.Current.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            // Falls back to the inbox when the explorer has no current folder, so the finally
            // block always has a folder to restore.
            var current = fixture.Ui(() => Store.Current.Application.ActiveExplorer().CurrentFolder ?? inbox);
            try
            {
                fixture.Ui(() => Store.Current.SetCurrentFolder(inbox));
                // On an ordinary folder ShowPane gives null, so the browser pane is not shown
                // there.
                Assert.Null(fixture.Ui(() => fixture.Host.Explorer.ShowPane("frmTeamConnect")));
                fixture.Ui(() => Store.Current.SetCurrentFolder(inbox.Folders.Cast<MAPIFolder>().First(f => f.Name == "Back Office View")));
                var browser = fixture.Ui(() => fixture.Host.Explorer.ShowPane("frmTeamConnect"));
                Assert.Equal("Back Office", fixture.Ui(() => browser.Text));
            }
            finally
            {
                fixture.Ui(() => Store.Current.SetCurrentFolder(current));
                // After the folder is restored, the documents pane is fetched from the fixture
                // again, as the constructor does.
                fixture.Projects();
            }
        }
    }
}
