/*
 * Drives the add-in hosted by the shared AddinFixture through start-up, Outlook quit and add-in
 * shutdown, the file transfer lock, server error handling and the ribbon's login, logout,
 * settings, help and version buttons. The tests share one fixture through the "Addin" collection,
 * so they run one after another against the same global state: Global.AddInState, the UserSettings
 * and OfficeServiceImpl singletons, and the static Integration instance and timers. A test that
 * changes that state puts it back in a finally block or by signing in again, so the next test
 * starts authenticated. Dialogs are driven in a fixed pattern: fixture.Begin starts an action,
 * fixture.Answer returns the text of the message box it raised and presses a button on it, and
 * fixture.Opens captures a form that an action opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.OL;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using Galsator.Common.UI;
using Galsator.Common.Utility;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIns;
using SolsaRio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs A1-A5 and B1-B4: start-up, folder listeners, quit clean-up, the transfer lock, the server
    /// error handlers and the ribbon's login, settings, help and version buttons.
    /// </summary>
    [Collection("Addin")]
    public class AddinLifecycleTests
    {
        private readonly AddinFixture fixture;

        public AddinLifecycleTests(AddinFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// First throws when no ribbon button has the caption, so a renamed caption fails the test
        /// here rather than later.
        /// </summary>
        private ADXRibbonButton Button(string caption)
        {
            return fixture.Host.RibbonButtons.First(b => b.Caption == caption);
        }

        private ADXRibbonTab Tab
        {
            get { return fixture.Host.Components<ADXRibbonTab>().First(); }
        }

        /// <summary>Fills the login dialog and presses Login.</summary>
        private void LogIn(Form login, string password = "Passw0rd!")
        {
            // The dialog's text boxes are found by control name and set inside fixture.Ui, the
            // same way every form is touched in these tests.
            fixture.Ui(() =>
            {
                AddinFixture.Controls(login).First(c => c.Name == "txtUserName").Text = "jsmith";
                AddinFixture.Controls(login).First(c => c.Name == "txtPassword").Text = password;
            });
            fixture.Click(login, "Login");
        }

        /// <summary>Logs in through the dialog that has just opened and checks the add-in is signed in again.</summary>
        private void LogInAgain(Form login)
        {
            LogIn(login);
            // Signing in raises this note first, and it must be answered before the sign-in can be
            // checked.
            Assert.StartsWith("Credentials will be used for both Outlook and Office addins.", fixture.Answer());
            // The state is polled because it is set by the add-in and not by this call. After it
            // reaches AUTHENTICATED, the dialog is hidden, a token is stored and the ribbon shows
            // Logout with Refresh enabled.
            fixture.WaitUntil(() => Global.AddInState == Global.AddinState.AUTHENTICATED, "the sign-in");
            Assert.False(login.Visible);
            Assert.False(string.IsNullOrEmpty(UserSettings.getInstance().AccessToken));
            Assert.Equal("Logout", Button("Logout").Caption);
            Assert.True(Button("Refresh").Enabled);
        }

        [Fact]
        public void StartupSignsInPullsTheEventsAndListensToTheFolders()
        {
            // The fixture has already started the add-in and signed it in, so this test only
            // checks what start-up left behind.
            Assert.Equal(Global.AddinState.AUTHENTICATED, Global.AddInState);
            Assert.Equal("Back Office", Tab.Caption);
            // Start-up writes Redemption.dll into the Resources folder under the working path.
            Assert.True(File.Exists(Path.Combine(Global.WorkingPath, "Resources", "Redemption.dll")));
            var view = AddinFixture.Folder(OlDefaultFolders.olFolderInbox, "Back Office View");
            // The frmTeamConnect pane is registered on the "Back Office View" folder under the
            // Inbox.
            Assert.Equal(view.FolderPath, fixture.Host.FormsManager.Items.First(i => i.FormClassName == "frmTeamConnect").FolderName);
            var calendar = AddinFixture.Folder(OlDefaultFolders.olFolderCalendar, Global.GALSATOR_CALENDAR);
            var tasks = AddinFixture.Folder(OlDefaultFolders.olFolderTasks, Global.GALSATOR_TASKS);
            // Appointments and tasks arrive through a sync that runs after start-up, so the
            // folders are polled until both hold items.
            fixture.WaitUntil(() => calendar.Items.Count > 0 && tasks.Items.Count > 0, "synced appointments and tasks");
            var hearing = calendar.Items.Cast<AppointmentItem>().First(a => a.Subject == "Case management hearing");
            // The shared calendar store maps server record "A1" to the Outlook entry ID of the
            // synced hearing, which links the record to the item.
            Assert.Equal(hearing.EntryID, TCDataStore.getInstance().readSharedCalendarValue("A1").outlookEntryID);
            // The same calendar is read through Redemption's RDO types to check the recipients and
            // the 15-minute reminder the sync copied from the server data.
            var meeting = calendar.Items.Cast<Redemption.RDOAppointmentItem>().First(a => a.Subject == "Lease renewal meeting");
            Assert.Equal(new[] { "jsmith@example.com", "facilities@contoso.example.com" }, meeting.Recipients.Cast<Redemption.RDORecipient>().Select(r => r.Address));
            Assert.True(meeting.ReminderSet && meeting.ReminderMinutesBeforeStart == 15);
            Assert.Contains("File defence statement", tasks.Items.Cast<TaskItem>().Select(t => t.Subject));
            // A calendar listener, a task listener and a deleted-items listener must each be
            // watching their folder. The last is found by type name, because the test names no
            // DeletedItemsEvents type.
            var listeners = ADXOutlookItemsEvents.Connections;
            Assert.Contains(listeners, l => l is CalendarItemEvents && l.FolderEntryIDs.Contains(calendar.EntryID));
            Assert.Contains(listeners, l => l is TaskItemEvents && l.FolderEntryIDs.Contains(tasks.EntryID));
            Assert.Contains(listeners, l => l.GetType().Name == "DeletedItemsEvents" && l.FolderEntryIDs.Contains(Store.Current.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems).EntryID));
        }

        /// <summary>
        /// A start while another program holds a bundled library file open: the error is shown and the add-in's
        /// instance is still created.
        /// </summary>
        [Fact]
        public void StartupGoesOnWhenALibraryFileIsLocked()
        {
            // SolsaRio.Integration's private static "instance" field is reached by reflection, and
            // its value is kept in first so the finally block can put it back.
            var integration = typeof(AddinModule).Assembly.GetType("SolsaRio.Integration");
            var instance = integration.GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var first = instance.GetValue(null);
            System.Exception error = null;
            try
            {
                // The stream allows only other readers, so any write to Redemption.dll fails while
                // it is open.
                using (new FileStream(Path.Combine(Global.WorkingPath, "Resources", "Redemption.dll"), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // With the field cleared, CreateInstance starts again from no instance.
                    instance.SetValue(null, null);
                    fixture.Begin(() =>
                    {
                        // Reflection wraps a thrown exception in a TargetInvocationException, so
                        // InnerException holds the one CreateInstance threw.
                        try { integration.GetMethod("CreateInstance").Invoke(null, new object[] { fixture.Module.OutlookApp }); }
                        catch (System.Exception e) { error = e.InnerException; }
                    });
                    // The error box names the Resources folder and appears while the file is still
                    // held.
                    Assert.Equal("Error creating files at location, " + Path.Combine(Global.WorkingPath, "Resources"), fixture.Answer());
                }
                // After the stream is released, either an error or a new instance ends the wait.
                // Assert.Null then shows that creation went on and did not throw.
                fixture.WaitUntil(() => error != null || instance.GetValue(null) != null, "the instance");
                Assert.Null(error);
            }
            finally
            {
                // Restoring the original instance keeps later tests on the add-in object the
                // fixture started.
                instance.SetValue(null, first);
            }
        }

        [Fact]
        public void QuitEmptiesTheTempFoldersAndShutdownDetachesTheListeners()
        {
            // Three temporary folders, one of them nested inside Galsator.
            var temp = new[] { "Session Documents", "TempDownload", "Galsator/old" }.Select(d => Path.Combine(Global.WorkingPath, d)).ToList();
            // Each folder is created and given a file, so each one is non-empty before the quit.
            temp.ForEach(d => File.WriteAllText(Path.Combine(Directory.CreateDirectory(d).FullName, "x.txt"), "x"));
            // This file sits directly in Galsator. After the quit, Galsator must still exist but
            // be empty.
            File.WriteAllText(Path.Combine(Global.WorkingPath, "Galsator", "y.txt"), "y");
            fixture.Ui(() => fixture.Host.Components<ADXOutlookAppEvents>().First().RaiseQuit());
            Assert.All(temp, d => Assert.False(Directory.Exists(d)));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Global.WorkingPath, "Galsator")));
            // Quitting leaves the item listeners attached; only the shutdown below removes them.
            Assert.Contains(ADXOutlookItemsEvents.Connections, l => l is CalendarItemEvents);

            // Shutdown detaches every GalsatorItemEvents listener and the deleted-items listener.
            fixture.Ui(() => fixture.Module.RaiseAddinBeginShutdown());
            Assert.DoesNotContain(ADXOutlookItemsEvents.Connections, l => l is GalsatorItemEvents || l.GetType().Name == "DeletedItemsEvents");
            // Raising startup-complete attaches the listeners again, so later tests find the
            // add-in in its started state.
            fixture.Ui(() => fixture.Module.RaiseAddinStartupComplete());
            Assert.Contains(ADXOutlookItemsEvents.Connections, l => l.GetType().Name == "DeletedItemsEvents");
        }

        [Fact]
        public void TransfersLockTheRibbonAndFailuresAreListed()
        {
            // Showing frmProjects creates the FileTransferManager singleton, which is polled for
            // before use.
            fixture.Host.ShowPane("frmProjects");
            fixture.WaitUntil(() => FileTransferManager.GetInstance() != null, "the transfer manager");
            Thread.Sleep(1000);
            // The target folder under the working path is never created, so this download fails
            // and the results dialog lists it.
            var file = new FileTransferManager.FileDownloadInfo(new FileObject { Id = "D-M1-1", Name = "Notes M1.txt" }, Path.Combine(Global.WorkingPath, "missing", "folder") + "/");
            var results = fixture.Opens<frmTransferResults>(() => FileTransferManager.GetInstance().startBulkFileDownloads(new List<FileTransferManager.FileDownloadInfo> { file }, null, null));
            // While the results dialog is open, Settings, Refresh and Logout are all disabled.
            Assert.False(Button("Settings").Enabled || Button("Refresh").Enabled || Button("Logout").Enabled);
            fixture.Click(results, "Close");
            // The buttons are polled because they unlock after the dialog is closed, not during
            // the click.
            fixture.WaitUntil(() => Button("Settings").Enabled && Button("Refresh").Enabled && Button("Logout").Enabled, "the ribbon to unlock");
        }

        [Fact]
        public void ServerErrorsShowTheirMessages()
        {
            var service = OfficeServiceImpl.GetInstance();
            // Each call makes the test server return an error, and the value is the exact message
            // the add-in must show for it. The dictionary runs them in insertion order, one
            // message box at a time.
            var calls = new Dictionary<System.Action, string>
            {
                { () => service.CreateFolder(new FolderObject { ParentId = "FD-M1" }), "This action could not be completed. See your system administrator." },
                { () => service.GetFolder("FD-none"), "The resource that you were looking for could not be found." },
                { () => service.CheckOut(service.GetFile("D-M2-1")), "This action could not be completed - operation not allowed. See your system administrator." },
                { () => service.DeleteTask(new Task()), "The action that you're trying to perform is not allowed by the service" },
            };
            // Begin starts each call without waiting for it to return, because the call stays
            // blocked in its message box until Answer reads the text and dismisses the box.
            foreach (var call in calls)
            {
                fixture.Begin(call.Key);
                Assert.Equal(call.Value, fixture.Answer());
            }
        }

        [Fact]
        public void ARefusedTokenAsksForTheLoginAgain()
        {
            var settings = UserSettings.getInstance();
            var login = fixture.Opens<frmAuthentication>(() =>
            {
                // A forged token makes the next request fail authorisation, which clears the
                // stored token and opens the login dialog.
                OfficeServiceImpl.GetInstance().UpdateSettings("forged", settings.Url, settings.proxyParams);
                OfficeServiceImpl.GetInstance().GetMatterTypes();
            });
            // The refused token leaves the access token as an empty string, not null.
            Assert.Equal("", settings.AccessToken);
            LogInAgain(login);
        }

        /// <summary>
        /// Both sync timers meet a refused token on their pool threads: one login dialog opens on the UI thread
        /// and no tick runs while it shows; signing in lets them sync again, Cancel leaves them idle.
        /// </summary>
        [Fact]
        public void ARefusedTokenMetByTheTimersAsksOnceOnTheUiThread()
        {
            var integration = typeof(AddinModule).Assembly.GetType("SolsaRio.Integration");
            // Reads the private static calendarTimer and taskTimer fields, which are
            // System.Timers.Timer instances that tick on pool threads.
            var timers = new[] { "calendarTimer", "taskTimer" }.Select(n => (System.Timers.Timer)integration.GetField(n, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).ToList();
            var calendar = AddinFixture.Folder(OlDefaultFolders.olFolderCalendar, Global.GALSATOR_CALENDAR);
            // Reads the calendar on the UI thread to see whether the sync has pulled an
            // appointment with the given subject.
            System.Func<string, bool> pulled = subject => fixture.Ui(() => calendar.Items.Cast<AppointmentItem>().Any(a => a.Subject == subject));
            // Lists the modal forms open now, which shows how many login dialogs the two timers
            // raised together.
            System.Func<Form[]> dialogs = () => fixture.Ui(() => System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray());
            var settings = UserSettings.getInstance();
            try
            {
                // The first round answers Login and the second answers Cancel. The add-in must be
                // signed in again before the second round can forge the token.
                foreach (var answer in new[] { "Login", "Cancel" })
                {
                    var login = fixture.Opens<frmAuthentication>(() =>
                    {
                        OfficeServiceImpl.GetInstance().UpdateSettings("forged", settings.Url, settings.proxyParams);
                        // A 200 ms interval makes both timers tick almost at once and meet the
                        // forged token.
                        timers.ForEach(t => t.Interval = 200);
                    });
                    // A 1500 ms pause gives room for several ticks. Still only one modal dialog
                    // may be open, and the state stays RESET while it shows.
                    Thread.Sleep(1500);
                    Assert.Equal(new Form[] { login }, dialogs());
                    Assert.Equal(Global.AddinState.RESET, Global.AddInState);
                    if (answer == "Login")
                        LogInAgain(login);
                    else
                        fixture.Click(login, "Cancel");
                    var subject = "Timer after " + answer;
                    // A new appointment is posted to the server under a subject that names the
                    // answer, so its arrival shows whether the timers have synced since.
                    fixture.Server("POST", "appointments", new Newtonsoft.Json.Linq.JObject { ["subject"] = subject, ["startTime"] = "2027-01-08T10:00:00Z", ["endTime"] = "2027-01-08T11:00:00Z" });
                    // Only after Login do the timers sync again; after Cancel the appointment must
                    // never arrive.
                    if (answer == "Login")
                        fixture.WaitUntil(() => pulled(subject), "the timers' sync");
                }
                Thread.Sleep(1500);
                // After Cancel and another pause, the appointment has not been pulled, the Login
                // button's image is not 5 and Refresh is still disabled.
                Assert.False(pulled("Timer after Cancel") || Button("Login").Image == 5 || Button("Refresh").Enabled);
                Assert.Empty(dialogs());
                // A ribbon login restores the signed-in state for the tests that follow.
                LogInAgain(fixture.Opens<frmAuthentication>(() => fixture.Host.ClickRibbonButton("Login")));
            }
            finally
            {
                // A 300000 ms interval, five minutes, keeps the timers from ticking during the
                // other tests.
                timers.ForEach(t => t.Interval = 300000);
                Thread.Sleep(500);
                // The wait holds until both timers report Enabled again.
                fixture.WaitUntil(() => timers.All(t => t.Enabled), "the timers to finish their runs");
            }
        }

        [Fact]
        public void AnUnavailableServiceHidesTheAddinUntilRestored()
        {
            // A local listener on a free port answers only its first request, because
            // BeginGetContext is called once, and that answer is status 503.
            var listener = new HttpListener();
            var url = "http://127.0.0.1:" + RestServerFixture.FreePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            listener.BeginGetContext(r =>
            {
                var context = listener.EndGetContext(r);
                context.Response.StatusCode = 503;
                context.Response.Close();
            }, null);
            var settings = UserSettings.getInstance();
            // Each pane item's Enabled value is recorded here, because the 503 handling disables
            // them and the finally block restores them.
            var items = fixture.Host.FormsManager.Items.ToDictionary(i => i, i => i.Enabled);
            try
            {
                // On a pool thread, as the sync timers meet it; the box shows on the UI thread.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    // The service is pointed at the listener but keeps its current token, so the
                    // request fails with 503 and not on authorisation.
                    OfficeServiceImpl.GetInstance().UpdateSettings(settings.AccessToken, url + "outlook-office/v1/~DBAlias", settings.proxyParams);
                    OfficeServiceImpl.GetInstance().GetMatterTypes();
                });
                fixture.WaitUntil(() => System.Windows.Forms.Application.OpenForms.Cast<Form>().Any(f => f.Visible && !f.InvokeRequired && f.GetType().Name == "MessageBoxForm"), "the box on the UI thread");
                Assert.Equal("Your Back Office add-in is unavailable.  Please contact your system administrator.", fixture.Answer());
                // An unavailable service hides the ribbon tab and disables every pane item.
                Assert.False(Tab.Visible);
                Assert.All(items.Keys, i => Assert.False(i.Enabled));
            }
            finally
            {
                listener.Close();
                // Restores the real URL, the tab and each item's recorded Enabled value on the UI
                // thread.
                fixture.Ui(() =>
                {
                    OfficeServiceImpl.GetInstance().UpdateSettings(settings.AccessToken, settings.Url, settings.proxyParams);
                    Tab.Visible = true;
                    foreach (var item in items)
                        item.Key.Enabled = item.Value;
                });
            }
        }

        [Fact]
        public void LogOutAndLogInThroughTheRibbon()
        {
            fixture.Begin(() => fixture.Host.ClickRibbonButton("Logout"));
            // Cancel at the confirmation box leaves the token in place.
            Assert.Equal("Are you sure you want to log out?", fixture.Answer("Cancel"));
            Assert.False(string.IsNullOrEmpty(UserSettings.getInstance().AccessToken));

            fixture.Begin(() => fixture.Host.ClickRibbonButton("Logout"));
            // Confirming the logout opens the login dialog without a ribbon click, so Opens is
            // given an empty action.
            fixture.Answer();
            var login = fixture.Opens<frmAuthentication>(() => { });
            Assert.Equal(Global.AddinState.RESET, Global.AddInState);
            // The cleared token is also written to UserSettings.json as an empty string.
            Assert.Contains("\"AccessToken\": \"\"", File.ReadAllText(Path.Combine(Global.WorkingPath, "UserSettings.json")));
            fixture.Click(login, "Cancel");
            // Cancelling the login keeps the add-in in RESET, and Refresh stays disabled.
            fixture.WaitUntil(() => Global.AddInState == Global.AddinState.RESET, "the cancelled login");
            Assert.False(Button("Login").Image == 5 || Button("Refresh").Enabled);

            login = fixture.Opens<frmAuthentication>(() => fixture.Host.ClickRibbonButton("Login"));
            LogIn(login, "wrong");
            // A wrong password keeps the dialog open and fills lblMessage. The same dialog is then
            // used for the correct login.
            Assert.True(fixture.Ui(() => login.Visible && AddinFixture.Controls(login).First(c => c.Name == "lblMessage").Text.Length > 0));
            LogInAgain(login);
        }

        [Fact]
        public void SettingsCheckTheUrlAndKeepAReachableOne()
        {
            var url = UserSettings.getInstance().Url;
            var form = fixture.Opens<frmSettings>(() => fixture.Host.ClickRibbonButton("Settings"));
            var txtUrl = (TextBox)AddinFixture.Controls(form).First(c => c.Name == "txtUrl");
            Assert.Equal(url, txtUrl.Text);
            // A URL on a free port that nothing listens on.
            var unreachable = "http://127.0.0.1:" + RestServerFixture.FreePort() + "/outlook-office/v1/~DBAlias";
            // Both a URL with an ftp scheme and the unreachable one are refused with a message
            // that quotes them, and the form stays open.
            foreach (var wrong in new[] { "ftp://server/", unreachable })
            {
                fixture.Ui(() => txtUrl.Text = wrong);
                fixture.Begin(() => fixture.Click(form, "OK"));
                Assert.Contains(wrong, fixture.Answer());
                Assert.True(form.Visible);
            }
            // The unreachable URL still reaches UserSettings.json while the form is open.
            Assert.Contains(unreachable, File.ReadAllText(Path.Combine(Global.WorkingPath, "UserSettings.json")));
            fixture.Ui(() => txtUrl.Text = url);
            // After the original URL is entered again, OK closes the form and the file no longer
            // holds the unreachable URL. The add-in stays signed in and can fetch matter M1.
            fixture.Click(form, "OK");
            fixture.WaitUntil(() => !form.Visible, "the settings to close");
            Assert.DoesNotContain(unreachable, File.ReadAllText(Path.Combine(Global.WorkingPath, "UserSettings.json")));
            Assert.Equal(Global.AddinState.AUTHENTICATED, Global.AddInState);
            Assert.NotNull(OfficeServiceImpl.GetInstance().GetMatter("M1"));
        }

        [Fact]
        public void HelpAndVersionOpenTheirWindows()
        {
            // The help window is captured when the Help button opens it and then closed.
            var help = fixture.Opens<frmHelpBrowser>(() => fixture.Host.ClickRibbonButton("Help"));
            fixture.Ui(() => help.Close());
            fixture.Begin(() => fixture.Host.ClickRibbonButton("Version"));
            // The version box shows the add-in's name and its version on a second line.
            Assert.Equal("Galsator Office Link for Outlook\nVersion 1.0.0.0", fixture.Answer());
        }
    }
}
