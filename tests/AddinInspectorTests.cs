/*
 * Drives the add-in's inspector pane end to end through its WinForms controls, then checks what
 * reached the server through the office service. Every control read or write goes through
 * fixture.Ui, and every asynchronous result is polled with fixture.WaitUntil. OpenPane opens an
 * inspector and waits for its loader, ShareNew builds on it to share a new item and pick a matter
 * or entity, and ChooseCategories and ChooseActivity change the links of an open pane. Being in
 * the "Addin" collection, these tests do not run in parallel with the collection's other tests and
 * share one fixture, with its synced folders and server data.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Service;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIns;
using SolsaRio;
using SolsaRio.Manager;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs F1-F7 (the inspector pane frmDetailsFlat with frmProjectSelect and frmActivitySelect) and I2
    /// (the matter summary and its email).
    /// </summary>
    [Collection("Addin")]
    public class AddinInspectorTests
    {
        /// <summary>
        /// Shared across the collection; it gives the tests the host, the UI-thread runner and the
        /// polling waits.
        /// </summary>
        private readonly AddinFixture fixture;

        public AddinInspectorTests(AddinFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Takes the first control of type T whose name matches exactly among the parent's
        /// controls; First throws when none matches, so a renamed control fails the test at once.
        /// </summary>
        private T Find<T>(Control parent, string name) where T : Control
        {
            return fixture.Ui(() => AddinFixture.Controls(parent).OfType<T>().First(c => c.Name == name));
        }

        /// <summary>Raises a control's protected event method, as its mouse or keyboard handling does.</summary>
        /// <summary>Opens the item's inspector and returns its pane once the loader has run.</summary>
        private frmDetailsFlat OpenPane(object item, out InspectorWindow window)
        {
            // The window goes through the local opened because an out parameter cannot be captured
            // by the lambda on the next line.
            InspectorWindow opened = window = fixture.Ui(() => fixture.Host.OpenInspector(item));
            // Single requires exactly one details pane per inspector and throws on none or
            // several.
            frmDetailsFlat pane = fixture.Ui(() => opened.Panes.OfType<frmDetailsFlat>().Single());
            Button share = Find<Button>(pane, "cbShare");
            // The loader counts as finished once cbShare is visible, and callers read the other
            // controls only after this wait.
            fixture.WaitUntil(() => share.Visible, "the pane's loader");
            return pane;
        }

        private object Synced(string folder, OlDefaultFolders parent, string subject)
        {
            object item = null;
            // The assignment inside the condition keeps the found item for the return, and ?.
            // treats a folder that does not exist yet as not yet synced instead of throwing; the
            // 60 widens this wait beyond the default.
            fixture.WaitUntil(() => (item = AddinFixture.Folder(parent, folder)?.Items.Cast<OutlookItem>().FirstOrDefault(i => i.Subject == subject)) != null, subject, 60);
            return item;
        }

        /// <summary>Shares a new item, chooses its matter or entity through frmProjectSelect and returns the pane.</summary>
        private frmDetailsFlat ShareNew(MAPIFolder folder, string kind, bool entity, string search, out InspectorWindow window)
        {
            // The new item is created on the UI thread in the given folder before its inspector
            // opens.
            frmDetailsFlat pane = OpenPane(fixture.Ui(() => Store.Current.CreateItem(folder, kind)), out window);
            fixture.Ui(() => Find<Button>(pane, "cbShare").PerformClick());
            LinkLabel project = Find<LinkLabel>(pane, "lblProjectName");
            Assert.True(fixture.Ui(() => project.Visible));
            Assert.Equal("[Select Project]", fixture.Ui(() => project.Text));
            // The link's protected OnLinkClicked is raised with its first link, and Opens returns
            // the frmProjectSelect that the click shows.
            frmProjectSelect select = fixture.Opens<frmProjectSelect>(() => AddinFixture.Raise(project, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(project.Links[0])));
            fixture.Ui(() =>
            {
                // When entity is false the radio buttons are left as they are, so the search runs
                // over matters.
                if (entity)
                    Find<RadioButton>(select, "rbEntities").Checked = true;
                Find<TextBox>(select, "txtSearch").Text = search;
            });
            fixture.Click(select, "Search");
            // The first result is taken, so the search text must put the wanted matter or entity
            // first.
            fixture.Ui(() => Find<ListBox>(select, "lstResults").SelectedIndex = 0);
            fixture.Click(select, "Select");
            // Both checks are needed: the dialog hides before the pane's link takes the chosen
            // name.
            fixture.WaitUntil(() => !select.Visible && project.Text != "[Select Project]", "the chosen matter or entity");
            return pane;
        }

        private void Close(InspectorWindow window)
        {
            fixture.Ui(() => window.Close());
        }

        /// <summary>Ticks these types, and only these, in frmCategorySelect opened from the pane's category link.</summary>
        private void ChooseCategories(frmDetailsFlat pane, params string[] names)
        {
            LinkLabel link = Find<LinkLabel>(pane, "lblCategory");
            frmCategorySelect select = fixture.Opens<frmCategorySelect>(() => AddinFixture.Raise(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0])));
            fixture.Ui(() =>
            {
                CheckedListBox list = Find<CheckedListBox>(select, "lstTypes");
                // Every type not named is unticked, so choices made earlier are replaced rather
                // than added to.
                for (int i = 0; i < list.Items.Count; i++)
                    list.SetItemChecked(i, names.Contains(list.Items[i].ToString()));
            });
            fixture.Click(select, "OK");
            // The link text must equal the names joined with ", " in the order given, so callers
            // pass them in the order the link shows them.
            fixture.WaitUntil(() => !select.Visible && link.Text == string.Join(", ", names), "the chosen categories");
        }

        /// <summary>Chooses this activity in frmActivitySelect opened from the pane's activity link.</summary>
        private void ChooseActivity(frmDetailsFlat pane, string name)
        {
            LinkLabel activity = Find<LinkLabel>(pane, "lblActivity");
            frmActivitySelect select = fixture.Opens<frmActivitySelect>(() => AddinFixture.Raise(activity, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(activity.Links[0])));
            fixture.Ui(() =>
            {
                ListBox list = Find<ListBox>(select, "lstActivities");
                // FindStringExact returns -1 for a name not in the list, which leaves nothing
                // selected.
                list.SelectedIndex = list.FindStringExact(name);
                // The choice is taken on the list's click, raised here right after the index is
                // set.
                AddinFixture.Raise(list, "OnClick", EventArgs.Empty);
            });
            fixture.WaitUntil(() => activity.Text == name, "the chosen activity");
        }

        [Theory]
        [InlineData("appointment", "Case management hearing", "Hearing", null)]
        [InlineData("task", "File defence statement", "Court Filing", "Drafting")]
        public void PaneShowsTheLinkOfASyncedItem(string kind, string subject, string category, string activity)
        {
            // Any kind other than "task" is looked up in the calendar folder.
            object item = kind == "task" ? Synced(Global.GALSATOR_TASKS, OlDefaultFolders.olFolderTasks, subject) : Synced(Global.GALSATOR_CALENDAR, OlDefaultFolders.olFolderCalendar, subject);
            frmDetailsFlat pane = OpenPane(item, out InspectorWindow window);
            try
            {
                Assert.Equal("Back Office Information", fixture.Ui(() => pane.Text));
                Assert.Equal("Shared with Back Office", fixture.Ui(() => Find<Label>(pane, "lblShareStatus").Text));
                Assert.True(fixture.Ui(() => Find<Button>(pane, "cbShare").Enabled));
                Assert.Equal("Acme Corp v. Brightline Ltd", fixture.Ui(() => Find<LinkLabel>(pane, "lblProjectName").Text));
                Assert.Equal(category, fixture.Ui(() => Find<Label>(pane, "lblCategory").Text));
                LinkLabel link = Find<LinkLabel>(pane, "lblActivity");
                // The activity link is expected to be visible only when the row gives an activity,
                // so the appointment row expects it hidden.
                Assert.Equal(activity != null, fixture.Ui(() => link.Visible));
                if (activity != null)
                    Assert.Equal(activity, fixture.Ui(() => link.Text));
            }
            finally
            {
                Close(window);
            }
        }

        [Fact]
        public void SharedNewAppointmentIsSentWithItsMatterOnSaveAndDroppedWhenGoneFromTheServer()
        {
            frmDetailsFlat pane = ShareNew(AddinFixture.Folder(OlDefaultFolders.olFolderCalendar, Global.GALSATOR_CALENDAR), "appointment", false, "Harper", out InspectorWindow window);
            // The inspector's hash code, as a string, is the key under which the cache holds the
            // item's pending edit.
            string key = window.Inspector.GetHashCode().ToString();
            // Sharing alone puts a pending appointment edit in the cache, before any save.
            Assert.NotNull(fixture.Ui(() => CacheManager.getInstance().getAppointmentEdit(key)));
            Assert.Equal("Harper Estate Dispute", fixture.Ui(() => Find<LinkLabel>(pane, "lblProjectName").Text));
            Assert.Equal("[Select Category]", fixture.Ui(() => Find<LinkLabel>(pane, "lblCategory").Text));
            ChooseCategories(pane, "Hearing");
            // The folder is created beforehand so the later check shows that saving and closing
            // removes it.
            string session = Global.WorkingPath + "Session Documents\\";
            Directory.CreateDirectory(session);
            fixture.Ui(() =>
            {
                ((Redemption.RDOAppointmentItem)window.Item).AllDayEvent = true;
                window.Start = new DateTime(2027, 3, 5);
                window.End = new DateTime(2027, 3, 6);
                window.Subject = "Inspector share test";
                window.Save();
                window.Close();
            });
            Assert.False(Directory.Exists(session));
            // Saving and closing clears the pending edit under the same key.
            Assert.Null(CacheManager.getInstance().getAppointmentEdit(key));
            string entryId = ((OutlookItem)window.Item).EntryID, id = null;
            // The server id shows up in the entry-ID index only once the saved item has been sent.
            fixture.WaitUntil(() => (id = TCDataStore.getInstance().readEntryIDIndex(entryId)) != null, "the server id");
            IOfficeService service = OfficeServiceImpl.GetInstance();
            var sent = service.GetAppointment(id);
            Assert.Equal("Inspector share test", sent.Subject);
            // An all-day appointment starts at the local midnight of its day.
            Assert.Equal(new DateTime(2027, 3, 5).ToUniversalTime(), sent.StartTime.Value.ToUniversalTime());
            // "Harper" found the matter with id M2, and the category "Hearing" is sent as the type
            // "hearing".
            Assert.Equal("M2", sent.MatterId);
            Assert.Equal(new[] { "hearing" }, sent.Types);

            // Once linked, other categories go out with the next save.
            pane = OpenPane(window.Item, out InspectorWindow linked);
            Assert.Equal("Hearing", fixture.Ui(() => Find<LinkLabel>(pane, "lblCategory").Text));
            ChooseCategories(pane, "Client Meeting", "Deadline");
            fixture.Ui(() =>
            {
                linked.Save();
                linked.Close();
            });
            // A count of two shows "Hearing" was replaced, not kept beside the two new types.
            fixture.WaitUntil(() => service.GetAppointment(id).Types.Count == 2, "the new categories on the server");
            Assert.Equal(new[] { "meeting", "deadline" }, service.GetAppointment(id).Types);

            // Deleting on the server directly leaves the local item linked to an id that no longer
            // exists.
            Assert.True(service.DeleteAppointment(sent));
            // Begin starts the open without waiting for it, and Answer returns the text of the
            // message the load brings up.
            fixture.Begin(() => fixture.Host.OpenInspector(window.Item));
            Assert.Equal("The resource that you were looking for could not be found.", fixture.Answer());
            // Begin returns no window, so the inspector is found among the open forms by its item.
            InspectorWindow reopened = fixture.Ui(() => System.Windows.Forms.Application.OpenForms.OfType<InspectorWindow>().Single(w => w.Item == window.Item));
            try
            {
                Label gone = Find<Label>(fixture.Ui(() => reopened.Panes.OfType<frmDetailsFlat>().Single()), "lbDelete");
                // The deleted notice is filled in asynchronously, hence the poll on lbDelete.
                fixture.WaitUntil(() => gone.Text.StartsWith("This event is no longer available."), "the deleted notice");
            }
            finally
            {
                Close(reopened);
            }
        }

        [Fact]
        public void SharedNewTaskIsSentWithItsEntityAndActivityOnSave()
        {
            // true switches the search to entities; "Contoso" is expected to resolve to E4.
            frmDetailsFlat pane = ShareNew(AddinFixture.Folder(OlDefaultFolders.olFolderTasks, Global.GALSATOR_TASKS), "task", true, "Contoso", out InspectorWindow window);
            try
            {
                Assert.Equal("[Select Activity]", fixture.Ui(() => Find<LinkLabel>(pane, "lblActivity").Text));
                ChooseActivity(pane, "Telephone Call");
                fixture.Ui(() =>
                {
                    window.Subject = "Inspector task test";
                    window.Save();
                    window.Close();
                });
            }
            finally
            {
                Close(window);
            }
            // EntryID is read after the save and close, when the item has one.
            string entryId = ((OutlookItem)window.Item).EntryID, id = null;
            fixture.WaitUntil(() => (id = TCDataStore.getInstance().readEntryIDIndex(entryId)) != null, "the server id");
            var sent = OfficeServiceImpl.GetInstance().GetTask(id);
            // A task's subject goes out as its Description.
            Assert.Equal("Inspector task test", sent.Description);
            Assert.Equal("E4", sent.EntityId);
            Assert.Equal("call", sent.ActivityId);

            // Once linked, chosen categories, then a chosen activity alone, go out with the next save.
            IOfficeService service = OfficeServiceImpl.GetInstance();
            pane = OpenPane(window.Item, out InspectorWindow linked);
            ChooseCategories(pane, "Court Filing", "Document Review");
            fixture.Ui(() => { linked.Save(); linked.Close(); });
            // Categories and the activity are saved in two rounds, so the second shows an activity
            // change alone is sent.
            fixture.WaitUntil(() => service.GetTask(id).Types.Count == 2, "the new categories on the server");
            pane = OpenPane(window.Item, out linked);
            ChooseActivity(pane, "Research");
            fixture.Ui(() => { linked.Save(); linked.Close(); });
            fixture.WaitUntil(() => service.GetTask(id).ActivityId == "research", "the new activity on the server");
            // The categories sent in the first round survive the activity-only save.
            Assert.Equal(new[] { "filing", "review" }, service.GetTask(id).Types);
            service.DeleteTask(sent);

            // Gone from the server, the task's pane shows the notice and no activity link to choose from.
            fixture.Begin(() => fixture.Host.OpenInspector(window.Item));
            Assert.Equal("The resource that you were looking for could not be found.", fixture.Answer());
            linked = fixture.Ui(() => System.Windows.Forms.Application.OpenForms.OfType<InspectorWindow>().Single(w => w.Item == window.Item));
            try
            {
                pane = fixture.Ui(() => linked.Panes.OfType<frmDetailsFlat>().Single());
                fixture.WaitUntil(() => Find<Label>(pane, "lbDelete").Text.StartsWith("This event is no longer available."), "the deleted notice");
                // Once the task is gone from the server, its activity link is hidden.
                Assert.False(fixture.Ui(() => Find<LinkLabel>(pane, "lblActivity").Visible));
            }
            finally
            {
                Close(linked);
            }
        }

        [Fact]
        public void SharedItemClosedUnsavedLeavesNoPendingEdit()
        {
            MAPIFolder folder = AddinFixture.Folder(OlDefaultFolders.olFolderTasks, Global.GALSATOR_TASKS);
            frmDetailsFlat pane = OpenPane(fixture.Ui(() => Store.Current.CreateItem(folder, "task")), out InspectorWindow window);
            // The key is taken before sharing, from the same inspector whose pending edit is
            // checked.
            string key = window.Inspector.GetHashCode().ToString();
            fixture.Ui(() => Find<Button>(pane, "cbShare").PerformClick());
            // Sharing an unsaved task puts a pending task edit in the cache.
            Assert.NotNull(fixture.Ui(() => CacheManager.getInstance().getTaskEdit(key)));
            Close(window);
            // Closing without saving drops the pending edit.
            Assert.Null(CacheManager.getInstance().getTaskEdit(key));
            // No EntryID shows the item was never saved, so nothing could have been sent.
            Assert.Null(((OutlookItem)window.Item).EntryID);
        }

        [Fact]
        public void MatterSummaryIsShownAndSentAsEmail()
        {
            // Expand walks the projects tree along these node texts and returns the matter's node.
            TreeNode matter = fixture.Expand("Litigation", "My Litigation", "Acme Corp v. Brightline Ltd");
            fixture.Ui(() =>
            {
                frmProjects projects = fixture.Projects();
                projects.tvProject.SelectedNode = matter;
                // The matter must be the selected node before the context menu's "View Summary" is
                // clicked.
                projects.tvProject.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "View Summary").PerformClick();
            });
            frmStatusSummary summary = null;
            // The summary form is found among the open forms, since the menu click returns
            // nothing.
            fixture.WaitUntil(() => (summary = System.Windows.Forms.Application.OpenForms.OfType<frmStatusSummary>().FirstOrDefault()) != null, "the summary");
            try
            {
                Control page = Find<Control>(summary, "webView");
                // The rendered summary's text is read from the first child of the webView control.
                fixture.WaitUntil(() => page.Controls[0].Text.Contains("Acme Corp v. Brightline Ltd"), "the summary text");
                // The email button is found by text containing "Email", and Opens returns the mail
                // inspector it shows.
                InspectorWindow mail = fixture.Opens<InspectorWindow>(() => AddinFixture.Controls(summary).OfType<Button>().First(b => b.Text.Contains("Email")).PerformClick());
                Assert.Equal("Matter Summary", fixture.Ui(() => mail.Subject));
                Assert.Contains("Acme Corp v. Brightline Ltd", ((MailItem)mail.Item).HTMLBody);
                Close(mail);
            }
            finally
            {
                // The summary form is closed even when an assertion fails.
                fixture.Ui(() => summary.Close());
            }
        }
    }
}
