using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Galsator.Common.Helpers;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using OfficeStandIns;
using SolsaRio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs B5 and C1-C6: calendar and task sync by the Refresh button and the timers, and the
    /// appointments and tasks the user shares in Outlook.
    /// </summary>
    [Collection("Addin")]
    public class AddinSyncTests
    {
        private readonly AddinFixture fixture;
        private readonly MAPIFolder calendar = AddinFixture.Folder(OlDefaultFolders.olFolderCalendar, Global.GALSATOR_CALENDAR);
        private readonly MAPIFolder tasks = AddinFixture.Folder(OlDefaultFolders.olFolderTasks, Global.GALSATOR_TASKS);

        public AddinSyncTests(AddinFixture fixture)
        {
            this.fixture = fixture;
        }

        private static T Item<T>(MAPIFolder folder, string subject) where T : class
        {
            return folder.Items.Cast<OutlookItem>().FirstOrDefault(i => i.Subject == subject) as T;
        }

        private string Log()
        {
            return string.Concat(System.IO.Directory.GetFiles(Global.WorkingPath, "GalsatorOfficeLinkOutlook*").Select(f =>
            {
                using (var log = new System.IO.StreamReader(new System.IO.FileStream(f, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)))
                    return log.ReadToEnd();
            }));
        }

        private int Ticks()
        {
            return Count("auto refresh finished");
        }

        private int Count(string text)
        {
            return Log().Split(new[] { text }, System.StringSplitOptions.None).Length;
        }

        private JToken ServerItem(string list, string field, string value)
        {
            return fixture.Server("GET", list).FirstOrDefault(x => (string)x[field] == value);
        }

        private string Post(string list, JObject body)
        {
            return (string)fixture.Server("POST", list, body)["id"];
        }

        private void Refresh()
        {
            fixture.Ui(() => fixture.Host.ClickRibbonButton("Refresh"));
        }

        /// <summary>
        /// A new item in the folder through the inspector: shared with the system (and given a matter)
        /// in the inspector pane if asked, then saved and closed.
        /// </summary>
        private T Save<T>(MAPIFolder folder, string subject, bool share, string matter = null) where T : class
        {
            var inspector = fixture.Ui(() =>
            {
                Store.Current.SetCurrentFolder(folder);
                return fixture.Host.NewItem(folder == calendar ? "appointment" : "task");
            });
            if (share)
            {
                var pane = fixture.Ui(() => inspector.Panes.First(p => p is frmDetailsFlat));
                Button shareButton = null;
                fixture.WaitUntil(() => (shareButton = AddinFixture.Controls(pane).OfType<Button>().First(b => b.Name == "cbShare")).Visible, "the share button");
                fixture.Ui(() => shareButton.PerformClick());
                if (matter != null)
                {
                    var link = AddinFixture.Controls(pane).OfType<LinkLabel>().First(l => l.Name == "lblProjectName");
                    var select = fixture.Opens<frmProjectSelect>(() => AddinFixture.Raise(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0])));
                    fixture.Ui(() => AddinFixture.Controls(select).First(c => c.Name == "txtSearch").Text = matter);
                    fixture.Click(select, "Search");
                    fixture.Ui(() => ((ListBox)AddinFixture.Controls(select).First(c => c.Name == "lstResults")).SelectedIndex = 0);
                    fixture.Click(select, "Select");
                    fixture.WaitUntil(() => !select.Visible, "the matter choice");
                }
            }
            fixture.Ui(() =>
            {
                inspector.Subject = subject;
                inspector.Start = new System.DateTime(2027, 2, 1, 10, 0, 0);
                inspector.End = new System.DateTime(2027, 2, 1, 11, 0, 0);
                inspector.Save();
                inspector.Close();
                Store.Current.SetCurrentFolder(Store.Current.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
            });
            return fixture.Ui(() => Item<T>(folder, subject));
        }

        /// <summary>Opens a saved item's inspector, gives it this subject (and end or due date), saves and closes it once its pane has loaded.</summary>
        private void Edit(object item, string subject, System.DateTime? end = null)
        {
            var inspector = fixture.Ui(() => fixture.Host.OpenInspector(item));
            var pane = fixture.Ui(() => inspector.Panes.First(p => p is frmDetailsFlat));
            fixture.WaitUntil(() => AddinFixture.Controls(pane).OfType<Button>().First(b => b.Name == "cbShare").Visible, "the pane's loader");
            fixture.Ui(() =>
            {
                inspector.Subject = subject;
                inspector.End = end ?? inspector.End;
                inspector.Save();
                inspector.Close();
            });
        }

        [Fact]
        public void RefreshPullsNewChangedAndDeletedEvents()
        {
            var contacts = "Agenda\n--****Non TeamConnect attendees. Please do not edit this section.****--\ncourt.reporter@example.com;clerk@example.com\n--****--\n\n";
            var appointment = Post("appointments", new JObject { ["subject"] = "Refresh check", ["location"] = "Room 1", ["notes"] = contacts, ["startTime"] = "2027-01-05T10:00:00Z", ["endTime"] = "2027-01-05T11:00:00Z" });
            var allDay = Post("appointments", new JObject { ["subject"] = "Refresh all day", ["allDay"] = true, ["startTime"] = "2027-01-07T00:00:00Z", ["endTime"] = "2027-01-08T00:00:00Z" });
            var task = Post("tasks", new JObject { ["description"] = "Refresh task", ["startDate"] = "2027-01-05T09:00:00Z", ["dueDate"] = "2027-01-09T17:00:00Z", ["importance"] = "HIGH", ["status"] = "NOT_STARTED" });
            Refresh();
            var pulled = Item<Redemption.RDOAppointmentItem>(calendar, "Refresh check");
            Assert.Equal("Room 1", pulled.Location);
            Assert.Equal(new System.DateTime(2027, 1, 5, 10, 0, 0, System.DateTimeKind.Utc).ToLocalTime(), pulled.Start);
            Assert.Equal("Back Office", pulled.Categories);
            Assert.Equal(new[] { "court.reporter@example.com", "clerk@example.com" }, pulled.Recipients.Cast<Redemption.RDORecipient>().Select(r => r.Address));
            Assert.Equal(pulled.EntryID, TCDataStore.getInstance().readSharedCalendarValue(appointment).outlookEntryID);
            Assert.True(Item<Redemption.RDOAppointmentItem>(calendar, "Refresh all day").AllDayEvent);
            var pulledTask = Item<Redemption.RDOTaskItem>(tasks, "Refresh task");
            Assert.Equal(new System.DateTime(2027, 1, 5), pulledTask.StartDate);
            Assert.Equal((int)OlImportance.olImportanceHigh, pulledTask.Importance);

            fixture.Server("PUT", "appointments/" + appointment, new JObject { ["subject"] = "Refresh check moved", ["location"] = "Room 2" });
            fixture.Server("PUT", "appointments/" + allDay, new JObject { ["subject"] = "Refresh all day moved" });
            fixture.Server("PUT", "tasks/" + task, new JObject { ["description"] = "Refresh task renamed", ["status"] = "IN_PROGRESS" });
            Refresh();
            var changed = Item<Redemption.RDOAppointmentItem>(calendar, "Refresh check moved");
            Assert.Equal(pulled.EntryID, changed.EntryID);
            Assert.Equal("Room 2", changed.Location);
            // The sync's own write of the changed item is not sent back.
            Assert.Equal(2, (int)fixture.Ui(() => fixture.Server("GET", "appointments/" + appointment))["version"]);
            Assert.NotNull(Item<AppointmentItem>(calendar, "Refresh all day moved"));
            Assert.Null(Item<AppointmentItem>(calendar, "Refresh all day"));
            Assert.Equal(Redemption.rdoTaskStatus.olTaskInProgress, Item<Redemption.RDOTaskItem>(tasks, "Refresh task renamed").Status);

            fixture.Server("DELETE", "appointments/" + appointment);
            fixture.Server("DELETE", "tasks/" + task);
            Refresh();
            Assert.Null(Item<AppointmentItem>(calendar, "Refresh check moved"));
            Assert.Null(Item<TaskItem>(tasks, "Refresh task renamed"));
        }

        /// <summary>
        /// The timers run every SyncInterval; each is made to tick sooner, alone, until its job is done.
        /// The task has no importance or status, which the pull takes as none.
        /// </summary>
        [Fact]
        public void TheTimersSyncOnEachTick()
        {
            var integration = typeof(AddinModule).Assembly.GetType("SolsaRio.Integration");
            System.Func<string, System.Timers.Timer> timer = n => (System.Timers.Timer)integration.GetField(n, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Post("appointments", new JObject { ["subject"] = "Timer check", ["startTime"] = "2027-01-06T10:00:00Z", ["endTime"] = "2027-01-06T11:00:00Z" });
            Post("tasks", new JObject { ["description"] = "Timer task", ["startDate"] = "2027-01-06T09:00:00Z" });
            var jobs = new[] { ("calendarTimer", (System.Func<bool>)(() => Item<AppointmentItem>(calendar, "Timer check") != null)), ("taskTimer", () => Item<TaskItem>(tasks, "Timer task") != null) };
            foreach (var (name, done) in jobs)
            {
                var tick = timer(name);
                Assert.True(tick.Enabled && tick.Interval == 300000);
                try
                {
                    tick.Interval = 200;
                    // Three ticks, so that a pool thread runs more than one.
                    var ticks = Ticks() + 3;
                    fixture.WaitUntil(() => done() && Ticks() >= ticks, name + "'s sync");
                }
                finally
                {
                    tick.Interval = 300000;
                    System.Threading.Thread.Sleep(500);
                    fixture.WaitUntil(() => tick.Enabled, name + " to finish its run");
                }
            }
            // Each tick logs in the context "auto refresh" alone.
            Assert.DoesNotContain("auto refresh auto refresh", Log());
        }

        /// <summary>
        /// The two timers tick together, as they do every interval: both runs write the one data store,
        /// and each pulled appointment and task still comes once, with no error in the log.
        /// </summary>
        [Fact]
        public void TheTwoTimersTickingTogetherLoseNothing()
        {
            var subjects = Enumerable.Range(1, 40).Select(i => "Together " + i).ToArray();
            foreach (var subject in subjects)
            {
                Post("appointments", new JObject { ["subject"] = subject, ["startTime"] = "2027-01-12T10:00:00Z", ["endTime"] = "2027-01-12T11:00:00Z" });
                Post("tasks", new JObject { ["description"] = subject, ["startDate"] = "2027-01-12T09:00:00Z" });
            }
            var errors = Count(" ERROR ");
            var integration = typeof(AddinModule).Assembly.GetType("SolsaRio.Integration");
            var instance = integration.GetMethod("GetInstance").Invoke(null, null);
            var ticks = new[] { "_calendarTimer_Elapsed", "_taskTimer_Elapsed" }.Select(n => System.Threading.Tasks.Task.Run(() =>
                integration.GetMethod(n, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(instance, new object[] { null, null }))).ToArray();
            System.Threading.Tasks.Task.WaitAll(ticks);
            Assert.All(subjects, s => Assert.Equal(new[] { 1, 1 }, fixture.Ui(() => new[] { calendar, tasks }.Select(f => f.Items.Cast<OutlookItem>().Count(i => i.Subject == s)).ToArray())));
            Assert.Equal(errors, Count(" ERROR "));
        }

        [Fact]
        public void ASharedNewAppointmentGoesToTheServerOnItsFirstSave()
        {
            var local = Save<AppointmentItem>(calendar, "Kept in Outlook", false);
            var shared = Save<AppointmentItem>(calendar, "Shared on save", true, "Acme");
            fixture.WaitUntil(() => ServerItem("appointments", "subject", "Shared on save") != null, "the shared appointment on the server");
            var sent = ServerItem("appointments", "subject", "Shared on save");
            Assert.Equal("M1", (string)sent["matterId"]);
            Assert.Equal("user@example.com", (string)sent["creator"]);
            Assert.Equal(new System.DateTime(2027, 2, 1, 10, 0, 0).ToUniversalTime(), ((System.DateTime)sent["startTime"]).ToUniversalTime());
            Assert.Equal((string)sent["id"], TCDataStore.getInstance().readEntryIDIndex(shared.EntryID));
            Assert.Null(ServerItem("appointments", "subject", "Kept in Outlook"));
            Assert.Null(TCDataStore.getInstance().readEntryIDIndex(local.EntryID));

            // Later saves of the linked item send its changes.
            Edit(shared, "Shared on save, moved");
            fixture.WaitUntil(() => (string)fixture.Server("GET", "appointments/" + sent["id"])["subject"] == "Shared on save, moved", "the change on the server");
            // A save with no change sends nothing.
            var version = (int)fixture.Server("GET", "appointments/" + sent["id"])["version"];
            Edit(shared, "Shared on save, moved");
            Edit(shared, "Shared on save, moved again");
            fixture.WaitUntil(() => (string)fixture.Server("GET", "appointments/" + sent["id"])["subject"] == "Shared on save, moved again", "the second change");
            Assert.Equal(version + 1, (int)fixture.Server("GET", "appointments/" + sent["id"])["version"]);
        }

        /// <summary>
        /// The first save has no subject, which the server refuses; the saves after it, in inspectors
        /// opened again, send the task and then its change.
        /// </summary>
        [Fact]
        public void ASharedNewTaskGoesToTheServerOnItsFirstSave()
        {
            var shared = Save<TaskItem>(tasks, "", true, "Harper");
            Assert.Equal("This action could not be completed. See your system administrator.", fixture.Answer());
            Assert.Equal("Task Id was not created properly, check logs for more Information", fixture.Answer());
            Edit(shared, "Task shared on save");
            fixture.WaitUntil(() => ServerItem("tasks", "description", "Task shared on save") != null, "the shared task on the server");
            var sent = ServerItem("tasks", "description", "Task shared on save");
            Assert.Equal("M2", (string)sent["matterId"]);
            Assert.Equal((string)sent["id"], TCDataStore.getInstance().readEntryIDIndex(shared.EntryID));
            Edit(shared, "Task shared on save, renamed");
            fixture.WaitUntil(() => (string)fixture.Server("GET", "tasks/" + sent["id"])["description"] == "Task shared on save, renamed", "the change on the server");
        }

        /// <summary>
        /// A pulled task given a due date in Outlook sends it when the server's copy has no dates, and
        /// sends its start date as the due date when the server's copy has a start date alone.
        /// </summary>
        [Fact]
        public void APulledTaskGivenADueDateSendsIt()
        {
            var undated = Post("tasks", new JObject { ["description"] = "Undated task" });
            var started = Post("tasks", new JObject { ["description"] = "Started task", ["startDate"] = "2027-01-06T09:00:00Z" });
            Refresh();
            Edit(Item<TaskItem>(tasks, "Undated task"), "Undated task", new System.DateTime(2027, 1, 8));
            Edit(Item<TaskItem>(tasks, "Started task"), "Started task", new System.DateTime(2027, 1, 8));
            fixture.WaitUntil(() => (string)fixture.Server("GET", "tasks/" + started)["dueDate"] != null, "the due dates on the server");
            Assert.Equal(new System.DateTime(2027, 1, 8).ToUniversalTime(), ((System.DateTime)fixture.Server("GET", "tasks/" + undated)["dueDate"]).ToUniversalTime());
            Assert.Equal(new System.DateTime(2027, 1, 6, 9, 0, 0, System.DateTimeKind.Utc), ((System.DateTime)fixture.Server("GET", "tasks/" + started)["dueDate"]).ToUniversalTime());
        }

        /// <summary>
        /// The store read again, as at the next start, keeps its mail links and deleted keys; two lines that
        /// link one Outlook item drop none of the lines after them.
        /// </summary>
        [Fact]
        public void TheDataStoreReadsBackItsLinksAndDeletedKeys()
        {
            var store = TCDataStore.getInstance();
            var path = System.IO.Path.Combine(Global.WorkingPath, "GalsatorDataStore.ds");
            fixture.Ui(() =>
            {
                store.writeSharedMailValue("MAIL-1", "E-MAIL-1", "M1", true);
                store.storeDeletedKey("DELETED-1");
                System.IO.File.WriteAllLines(path, new[] { "3,TASK-1,E-TASK,", "3,TASK-2,E-TASK," }.Concat(System.IO.File.ReadAllLines(path)));
                store.loadDataStore();
                store.saveDataStore();
                store.loadDataStore();
                store.loadDeletedStore();
            });
            var mail = store.readSharedMailValue("MAIL-1");
            Assert.Equal(new object[] { "E-MAIL-1", "M1", true }, new object[] { mail.outlookEntryID, mail.projectKey, mail.attachmentsOnly });
            Assert.True(store.isDeleted("DELETED-1"));
            fixture.Ui(() => new[] { "MAIL-1", "TASK-1", "TASK-2" }.ToList().ForEach(id => store.removeDatastoreEntryId(store.readUniqueKeyIndex(id), id)));
        }

        [Fact]
        public void DeletingASharedAppointmentDeletesItForItsCreatorOnly()
        {
            var mine = Save<AppointmentItem>(calendar, "Mine to delete", true);
            var theirs = Save<AppointmentItem>(calendar, "Theirs to leave", true);
            fixture.WaitUntil(() => ServerItem("appointments", "subject", "Theirs to leave") != null, "both appointments on the server");
            fixture.Ui(() => mine.Delete());
            fixture.WaitUntil(() => ServerItem("appointments", "subject", "Mine to delete") == null, "the creator's delete");

            Store.Current.UserAddress = "other@example.com";
            try
            {
                fixture.Ui(() => theirs.Delete());
                fixture.WaitUntil(() => TCDataStore.getInstance().readUniqueKeyIndex(theirs.GlobalAppointmentID) == null, "the link to go");
            }
            finally
            {
                Store.Current.UserAddress = "user@example.com";
            }
            Assert.NotNull(ServerItem("appointments", "subject", "Theirs to leave"));
        }
    }
}
