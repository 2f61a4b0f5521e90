/*
 * Connects an Outlook add-in to a remote office service through a single shared instance.
 * CreateInstance builds it with the Outlook application, writes the bundled Redemption DLLs to a
 * working folder, opens a Redemption session on Outlook's own MAPI session and sets up a hidden
 * view folder under the inbox. When the add-in is active, a background worker starts timers that
 * pull changed appointments and tasks from the service, remove items the service reports deleted
 * and write new or changed items into Outlook folders, with a datastore mapping service ids to
 * Outlook entry ids. The two timer handlers share one Redemption session and take one lock in
 * turn. A service file can also be downloaded to a temporary folder and shown in the hidden view
 * folder as a mail or document item. CreateInstance must run before GetInstance or the static
 * accessors are used.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Timers;

using log4net;
using Galsator.Common.Helpers;
using Microsoft.Office.Interop.Outlook;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using Galsator.Common.Utility;
using Redemption;
using Marshal = System.Runtime.InteropServices.Marshal;
using AddinExpress.MSO;

using System.Windows.Forms;
using SolsaRio.Manager;
using Galsator.Common.UI;
using SolsaRio.Properties;

namespace SolsaRio
{
    /// <summary>
    /// Single shared instance holding the Outlook application, the Redemption sessions, the default
    /// store and the hidden view folder; it is built only through CreateInstance and reached
    /// through the static accessors.
    /// </summary>
    class Integration
    {
        #region Private Members

        /// <summary>
        /// Stays null until CreateInstance runs and is never reset afterwards.
        /// </summary>
        private static Integration instance = null;
        private static readonly ILog log = LogManager.GetLogger(typeof(Integration));
        /// <summary>
        /// Written by ShowDocumentInOutlookExplorer only when the browser form has no open
        /// instances; being static, it is shared by every caller.
        /// </summary>
        public static string currentProjectID;
        #endregion

        #region Public Members
        /// <summary>
        /// The same application object is also handed to TCDataStore in the constructor.
        /// </summary>
        public _Application application = null;        
        /// <summary>
        /// Hidden folder under the inbox named after the system name plus " View"; it is null when
        /// setup failed, and ShowDocumentInOutlookExplorer then skips selecting it.
        /// </summary>
        private RDOFolder viewFolder = null;
        /// <summary>
        /// Redemption session attached to Outlook's MAPI session; the static Session accessor
        /// returns it.
        /// </summary>
        private RDOSession viewSession = null;
        /// <summary>
        /// Separate Redemption session created on the background worker, used by both timer
        /// handlers under syncLock.
        /// </summary>
        private RDOSession threadSession = null;
        private RDOSession galsatorSession = null;
        /// <summary>
        /// Default store of viewSession; its EntryID is passed along with the view folder's EntryID
        /// when that folder is resolved through the Outlook namespace.
        /// </summary>
        public RDOStore galsatorStore = null;

        CacheManager cacheManager;
        IOfficeService officeService;
        #endregion

        #region Timer to refresh
        /// <summary>
        /// Created by bw_autoRefresh only when appointments are enabled; it stays null otherwise.
        /// </summary>
        private static System.Timers.Timer calendarTimer;
        private static System.Timers.Timer taskTimer;
        // Both timers' runs write the one data store, so they take this lock in turn.
        private static readonly object syncLock = new object();
        /// <summary>
        /// The MAPI object taken from viewSession, kept so the background worker can attach its own
        /// session to the same Outlook profile.
        /// </summary>
        private object threadMAPIObject;

        #endregion

        #region Constructor

        /// <summary>
        /// Constuctor, Private due to singleton..
        /// </summary>
        /// <param name="application"></param>
        private Integration(_Application application)
        {
            this.application = application;
            TCDataStore.application = application;
            cacheManager = Manager.CacheManager.getInstance();
            officeService = OfficeServiceImpl.GetInstance();
            // InitializeInstance runs last because the sync it may start reads the application,
            // the cache manager and the office service set just above.
            InitializeInstance();

        }

        #endregion

        #region Methods

        /// <summary>
        /// Get an instance
        /// </summary>
        /// <returns></returns>
        public static Integration GetInstance()
        {

            // Returns null if CreateInstance has not run yet.
            return instance;
        }

        /// <summary>
        /// Create an instance
        /// </summary>
        /// <param name="application"></param>
        public static void CreateInstance(_Application application)
        {
            // Later calls keep the first instance and ignore the application they pass.
            if (instance == null)
            {

                instance = new Integration(application);



            }
        }


        public static RDOSession Session()
        {
            // Dereferences instance directly, so calling this before CreateInstance throws a
            // NullReferenceException; FolderView and Application behave the same way.
            return instance.viewSession;
        }

        public static RDOFolder FolderView()
        {
            return instance.viewFolder;
        }

        public static _Application Application()
        {
            return instance.application;
        }


        public static void OpenURL(string url)
        {
            try
            {
                // Process.Start hands the URL to the Windows shell, which opens it with the
                // associated program.
                Process.Start(url);
            }
            catch (Win32Exception x)
            {


                // Only the file-not-found error code is shown to the user; any other
                // Win32Exception is dropped without a message.
                if (x.ErrorCode == Global.WINDOWS_FILE_NOT_FOUND)
                {
                    Global.ShowError(x.Message, x);
                }
                else
                {
                    // Ignore
                }
            }
            catch (Exception x)
            {
                Global.ShowError(x.Message, x);
            }
        }




        /// <summary>
        /// Initlalize the Working Directory, Creates the working folders if needed
        /// </summary>
        void InitializeWorkingDirectories()
        {
            // Counts the folders actually created, not the steps passed: if WorkingPath already
            // exists and creating the second folder throws, errorLoc is still 0 and the first
            // message is shown.
            int errorLoc = 0;

            try
            {

                // Create the process folder first
                String strFilePath = Global.WorkingPath;
                // CreateDirectory also creates any missing parent folders of WorkingPath.
                if (!Directory.Exists(strFilePath))
                {
                    Directory.CreateDirectory(strFilePath);

                    errorLoc++;
                }

                //Create the Integration folder if missing
                strFilePath = Global.WorkingPath + "Galsator";
                if (!Directory.Exists(strFilePath))
                {
                    // "Galsator" is appended without a separator, so this folder lies inside
                    // WorkingPath only when that path ends with a separator.
                    Directory.CreateDirectory(strFilePath);

                    errorLoc++;
                }

            }
            catch
            (
                 Exception x
            )
            {
                String sErrorMessage = string.Empty;
                switch (errorLoc)
                {
                    case 0:
                        sErrorMessage = "Folder could not be created in User's Home directory.";
                        break;

                    case 1:
                        sErrorMessage = "Settings folder could not be created in User's Home directory.";
                        break;

                    default:
                        break;
                }

                // Leaving the state anything other than active means InitializeInstance skips
                // starting the background sync and both timer handlers do nothing, since each of
                // them checks for the active state.
                Global.AddInState = Global.AddinState.notIntialized;

                Global.ShowError(sErrorMessage + "\n" + x.Message, x);
            }
        }






        /// <summary>
        /// Prepares the working folders, writes both Redemption DLLs and points RedemptionLoader at
        /// them, opens the view session on Outlook's MAPI object, then finds or creates the hidden
        /// view folder and, when the add-in is active, starts the background refresh.
        /// </summary>
        private void InitializeInstance()
        {

            

            // Runs first so WorkingPath exists before the Resources folder is created inside it.
            InitializeWorkingDirectories();

            string basePath = Galsator.Common.Helpers.Global.WorkingPath;
            string resourcesFolder = Path.Combine(basePath, "Resources");
            try
            {
                // CreateDirectory does nothing when the folder already exists, so this is harmless
                // on later starts.
                Directory.CreateDirectory(resourcesFolder);
                var fileLocation = Path.Combine(resourcesFolder, "Redemption.dll");
                byte[] data = Resources.Redemption;
                // WriteAllBytes overwrites any DLL left from an earlier start.
                File.WriteAllBytes(fileLocation, data);
                // Both DLL paths are set before the first new_RDOSession call, since
                // RedemptionLoader loads the library matching the process bitness from these
                // paths.
                RedemptionLoader.DllLocation32Bit = fileLocation;


                fileLocation = Path.Combine(resourcesFolder, "Redemption64.dll");
                byte[] data1 = Resources.Redemption64;
                File.WriteAllBytes(fileLocation, data1);
                RedemptionLoader.DllLocation64Bit = fileLocation;

                viewSession = RedemptionLoader.new_RDOSession();
                // Sharing Outlook's MAPIOBJECT lets the Redemption session use the profile Outlook
                // is already logged on to, without a separate logon.
                viewSession.MAPIOBJECT = AddinModule.CurrentInstance.OutlookApp.Session.MAPIOBJECT;
                // Stored now, on this thread, so bw_autoRefresh can attach its own session to the
                // same MAPI object later.
                threadMAPIObject = viewSession.MAPIOBJECT;
                galsatorSession = RedemptionLoader.new_RDOSession();
                
            }
            catch(IOException ex)
            {
                Global.ShowError("Error creating files at location, " + resourcesFolder);
                Global.HandleError(ex.Message);
                // Only IOException is caught; returning here leaves galsatorStore and viewFolder
                // null and starts no sync, while any other exception type leaves the constructor.
                return;
            }


            //Get Default Galsator Store
            galsatorStore = viewSession.Stores.DefaultStore;

            try
            {
                RDOFolder outlookInbox;
                // Inbox of the default store; the view folder is created as one of its subfolders.
                outlookInbox = galsatorStore.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);

                try
                {
                    // A missing folder is handled both by the null check below and, if the lookup
                    // throws instead, by the catch that follows.
                    viewFolder = outlookInbox.Folders[UserSettings.getInstance().GetSystemName() + " View"];


                    if (viewFolder == null)
                    {
                        viewFolder = outlookInbox.Folders.Add(UserSettings.getInstance().GetSystemName() + " View");
                    }

                    outlookInbox.HiddenItems.Add(viewFolder);

                }
                catch (System.Exception err1)
                {

                    // Execution continues after this; if viewFolder is still null, reading its
                    // FolderPath below throws into the outer catch, which clears viewFolder and
                    // skips starting the sync.
                    Global.ShowError("Can not create the service folder for Galsator Addin, please check logs for more details", err1);

                }

                
                // Tells the add-in module where the view folder lives so its browser form can use
                // that folder path.
                AddinModule.CurrentInstance.setBrowserFormFolderName(viewFolder.FolderPath);
                if (Global.AddInState == Global.AddinState.active)
                {

                    // BackgroundWorker runs bw_autoRefresh on a thread-pool thread; that method
                    // only creates the thread session and the timers, then returns.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += new DoWorkEventHandler(bw_autoRefresh);
                    bw.RunWorkerAsync();
                }

            }
            catch (Exception x)
            {

                viewFolder = null;

                Global.HandleError(x);
            }
        }

        /// <summary>
        /// Builds the session the timers use and starts one timer per enabled item type; the first
        /// sync happens only after one full interval, not at once.
        /// </summary>
        private void bw_autoRefresh(object sender, DoWorkEventArgs e)
        {
            threadSession = RedemptionLoader.new_RDOSession();
            // Attaches to the MAPI object captured in InitializeInstance, so both sessions work on
            // the same Outlook profile.
            threadSession.MAPIOBJECT = threadMAPIObject;

            SettingsManager sm = new SettingsManager(officeService);
            if (sm.IsAppointmentsEnabled())
            {
                // The interval is in milliseconds; System.Timers.Timer throws ArgumentException
                // when it is zero, negative or above Int32.MaxValue.
                calendarTimer = new System.Timers.Timer(sm.SyncInterval());
                calendarTimer.Elapsed += new ElapsedEventHandler(_calendarTimer_Elapsed);
                // AutoReset defaults to true, so Elapsed keeps firing on thread-pool threads until
                // the handler stops the timer.
                calendarTimer.Enabled = true;  // Enable it   

            }
            // Both timers can run at once with the same interval; syncLock keeps their runs from
            // overlapping.
            if(sm.IsTasksEnabled())
            {
                taskTimer = new System.Timers.Timer(sm.SyncInterval());
                taskTimer.Elapsed += new ElapsedEventHandler(_taskTimer_Elapsed);
                taskTimer.Enabled = true;  // Enable it 
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; when the add-in is not active the tick is skipped but the
        /// timer keeps running, so the check is repeated on the next tick.
        /// </summary>
        private void _taskTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Global.AddInState == Global.AddinState.active)
            {
                log4net.NDC.Push("auto refresh");
                // Stopping before the work keeps ticks from piling up while a slow run is still
                // busy; the next interval counts from the restart, so with 300000 ms and a 20 s
                // run, runs start about 320 s apart.
                taskTimer.Stop();
                // LoadTasks catches its own exceptions, so the restart and the log context pop
                // below are always reached.
                lock (syncLock) LoadTasks(threadSession);
                
                taskTimer.Start();
                // Pops the context pushed above; NDC is kept per thread, so push and pop must
                // happen on the same thread, as they do here.
                log4net.NDC.Pop();
            }
        }

        /// <summary>
        /// Mirrors _taskTimer_Elapsed for calendar items; the shared lock means a calendar run
        /// waits for a task run that is in progress, and the other way round.
        /// </summary>
        private void _calendarTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Global.AddInState == Global.AddinState.active)
            {
                log4net.NDC.Push("auto refresh");
                calendarTimer.Stop();
                lock (syncLock) LoadCalendar(threadSession);
                
                calendarTimer.Start();
                log4net.NDC.Pop();
            }
        }

        #endregion

        #region Load Calendar


        /// <summary>
        /// Gets the TeamConnect Calendar
        /// </summary>
        /// <returns></returns>
        public MAPIFolder GetCalendarFolder()
        {
            
            // Looks up a fixed folder name, creating it under the default calendar if not found,
            // and then resolves the returned EntryID through the Outlook namespace.
            string calendarEntryId = FindFolderByName("TeamConnect Calendar 1.8", ADXOlDefaultFolders.ADXOlFolderCalendar, true);

            return application.GetNamespace("MAPI").GetFolderFromID(calendarEntryId);
        }

        public MAPIFolder GetTasksFolder()
        {

            // Same lookup as GetCalendarFolder, but with a fixed tasks folder name, falling back
            // to the default tasks folder.
            string tasksEntryId = FindFolderByName("TeamConnect Tasks 1.8", ADXOlDefaultFolders.ADXOlFolderTasks, true);

            return application.GetNamespace("MAPI").GetFolderFromID(tasksEntryId);
        }


        /// <summary>
        /// This will load all the calendar events for the curent user.
        /// </summary>
        public void LoadCalendar(RDOSession session)
        {


            try
            {
                log.Info("Calendar auto refresh started.");
                string cal;
                SettingsManager sm = new SettingsManager(officeService);

                // The setting chooses between two configured folder names; FindFolderByName with
                // createIfNotExists true creates the folder if it is missing.
                if (sm.isDefaultCalendarEnabled())
                {
                    cal = Global.DEFAULT_CALENDAR;
                }
                else
                {
                    cal = Global.GALSATOR_CALENDAR;
                }
                string calendarEntryId = FindFolderByName(cal, ADXOlDefaultFolders.ADXOlFolderCalendar, true);
                UserSettings userSettings = UserSettings.getInstance();

                if (calendarEntryId != string.Empty)
                {

                    RDOFolder calendarFolder = session.GetFolderFromID(calendarEntryId);
                    // Deletions run before the fetch, so an appointment removed on the service is
                    // gone from Outlook before changed appointments are written.
                    removeDeletedAppointmentsInSuite(session);
                                 
                    // Appointment types are refreshed before processing, in this order, once per
                    // run.
                    OfficeServiceImpl.GetInstance().refreshAppointmentsTypes();
                    

                    if (calendarFolder != null)
                    {
                        // read config for last time calendar was synched
                        string lastSync = userSettings.LastCalendarSync;

                        // An empty or missing value is passed unchanged to GetAppointments; only a
                        // stored time gets the buffer.
                        if (!string.IsNullOrWhiteSpace(lastSync))
                        {

                            DateTime lastWithBuffer = Convert.ToDateTime(lastSync);
                            // Goes back one sync interval as a buffer: with a last sync of
                            // 10:00:00 and a 300000 ms interval, changes since 09:55:00 are
                            // requested; the K specifier writes the local UTC offset.
                            lastSync = lastWithBuffer.Subtract(TimeSpan.FromMilliseconds(sm.SyncInterval())).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ssK");
                        }
                        // The new time is taken before the fetch; if the fetch or processing
                        // throws, save below is skipped, so this run does not write the new time.
                        userSettings.LastCalendarSync = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ssK");
                        // get latest/changed calendar events from server, using this previous sync time
                        List<Appointment> appointments = officeService.GetAppointments(lastSync);


                        //for each appointment returned from server, add or update in the outlook calendar
                        foreach (var appointment in appointments)
                        {
                            #region addOrUpdateAppointment
                            // ProcessAppointment catches its own errors, so one failing
                            // appointment does not stop the rest of the loop.
                            ProcessAppointment(calendarFolder, appointment, session);
                            #endregion
                        }
                    }
                }

                // Saved even when no calendar folder id was found, which also writes the sync time
                // set above when it was set.
                userSettings.save();

                log.Info("Calendar auto refresh finished.");
            }
            catch (Exception x)
            {
                // Any failure of the run, including in FindFolderByName or the fetch, ends up
                // here.
                Global.ShowError("Error loading calendar. See logs for more details.", x);
            }

        }




        /// <summary>
        /// Get the list of deleted appointments  from TeamConnect using the ids
        /// of existing appointments stored in the SharedDataStore.
        /// This deletes the appointment from outlook calendar
        /// </summary>
        private void removeDeletedAppointmentsInSuite(RDOSession session)
        {
            TCDataStore tcDataStore = null;

            string ids = null;

            List<string> deletedAppointments = null;

            try
            {
                tcDataStore = TCDataStore.getInstance();

                ids = tcDataStore.getAppointmentIds();

                // With no stored ids the service is not asked, deletedAppointments stays null and
                // the method does nothing more.
                if (!string.IsNullOrEmpty(ids))
                {
                    deletedAppointments = officeService.GetDeletedEvents(Global.APPOINTMENTTYPE, ids);
                }


                if (deletedAppointments != null)
                {

                    foreach (var appointmentId in deletedAppointments)
                    {

                        // Ids the datastore has no entry id for are skipped without a log entry.
                        String entryIdFromDatastore = tcDataStore.readUniqueKeyIndex(appointmentId);

                        if (entryIdFromDatastore != null)
                        {



                            RDOAppointmentItem item = null;
                            try
                            {
                                //Delete the appointment from outlook calendar and remove the entry from the datastore

                                object appointmentItem;
                                try
                                {
                                    // A lookup failure or a failed cast is treated as the item
                                    // already being gone; the entry below is still removed.
                                    appointmentItem = (RDOAppointmentItem)session.GetMessageFromID(entryIdFromDatastore);
                                }
                                catch (Exception ex)
                                {
                                    appointmentItem = null;
                                }

                                if (appointmentItem != null)
                                {
                                    item = (RDOAppointmentItem)appointmentItem;
                                    item.Delete();
                                }
                                // Runs whether or not an item was found; only an exception from
                                // Delete skips it, and that leaves the entry for the service to
                                // report again next run.
                                tcDataStore.removeDatastoreEntryId(entryIdFromDatastore, appointmentId);
                                
                            }
                            catch (Exception x)
                            {
                                
                                // Failures are logged at Info level only, one per id, and the loop
                                // continues with the next id.
                                log.Info("Event not found, or cannot delete event, for ID: " + appointmentId + "." + x.Message);
                            }

                        }//end if
                    }//end for
                }//end if
            }
            catch (Exception ex)
            {
                log.Error("Error while removing non existent appointments. " + ex.Message);
            }
        }


        /// <summary>
        /// This will load all the Task events for the curent user.
        /// </summary>
        public void LoadTasks(RDOSession session)
        {


            try
            {
                log.Info("Task auto refresh started.");
                string tasksFolderName;
                SettingsManager sm = new SettingsManager(officeService);

                // The same setting that picks the calendar folder name also picks the tasks folder
                // name here.
                if (sm.isDefaultCalendarEnabled())
                {
                    tasksFolderName = Global.DEFAULT_TASKS;
                }
                else
                {
                    tasksFolderName = Global.GALSATOR_TASKS;
                }
                
                string taskEntryId = FindFolderByName(tasksFolderName, ADXOlDefaultFolders.ADXOlFolderTasks, true);
                UserSettings userSettings = UserSettings.getInstance();

                if (taskEntryId != string.Empty)
                {

                    RDOFolder tasksFolder = session.GetFolderFromID(taskEntryId);
                    // Deleted tasks are removed before changed ones are written, as for
                    // appointments.
                    removeDeletedTasksInSuite(session);
                    OfficeServiceImpl.GetInstance().refreshTaskType();

                    if (tasksFolder != null)
                    {
                        // read config for last time tasks were synched
                        string lastSync = userSettings.LastTaskSync;

                        if (!string.IsNullOrWhiteSpace(lastSync))
                        {

                            DateTime lastWithBuffer = Convert.ToDateTime(lastSync);
                            // Same buffer as for the calendar: one sync interval is subtracted
                            // from the stored time before asking for changes.
                            lastSync = lastWithBuffer.Subtract(TimeSpan.FromMilliseconds(sm.SyncInterval())).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ssK");
                        }
                        // Like the calendar, the new time is set before the fetch and persisted
                        // only if save below is reached.
                        userSettings.LastTaskSync = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ssK");
                        // get latest/changed tasks from server, using this previous sync time
                        List<Task> taskList = officeService.GetTasks(lastSync);
                        // The tasks pane rebuilds on its next entry when changes came in.
                        if (taskList.Count > 0) cacheManager.refreshTasks = true;


                        //for each task returned from server, add or update in the outlook tasks
                        foreach (var task in taskList)
                        {
                            #region addOrUpdateAppointment
                            // ProcessTask catches its own errors, so one failing task does not
                            // stop the loop.
                            ProcessTask(tasksFolder, task,session);
                            #endregion
                        }
                    }
                }

                userSettings.save();

                log.Info("Task auto refresh finished.");
            }
            catch (Exception x)
            {
                // Failures anywhere in the run land here and are shown to the user.
                Global.ShowError("Error loading tasks. See logs for more details.", x);
            }

        }

        /// <summary>
        /// Mirrors removeDeletedAppointmentsInSuite for task items: ask the service which stored
        /// task ids are deleted, delete each mapped item, then drop its datastore entry.
        /// </summary>
        private void removeDeletedTasksInSuite(RDOSession session)
        {
            TCDataStore tcDataStore = null;

            string ids = null;

            List<string> deletedTasks = null;

            try
            {
                tcDataStore = TCDataStore.getInstance();

                ids = tcDataStore.getTaskIds();

                // No stored task ids means no service call and nothing to remove.
                if (!string.IsNullOrEmpty(ids))
                {
                    deletedTasks = officeService.GetDeletedEvents(Global.TASKTYPE, ids);
                }


                if (deletedTasks != null)
                {

                    foreach (var taskId in deletedTasks)
                    {

                        String entryIdFromDatastore = tcDataStore.readUniqueKeyIndex(taskId);

                        if (entryIdFromDatastore != null)
                        {



                            RDOTaskItem item = null;
                            try
                            {
                                //Delete the task from outlook and remove the entry from the datastore

                                object taskItem;
                                try
                                {
                                    // A missing item or failed cast falls through as null, and the
                                    // datastore entry is still removed below.
                                    taskItem = (RDOTaskItem)session.GetMessageFromID(entryIdFromDatastore);
                                }
                                catch
                                {
                                    taskItem = null;
                                }

                                if (taskItem != null)
                                {
                                    item = (RDOTaskItem)taskItem;
                                    item.Delete();
                                }
                                // Reached only if Delete did not throw; otherwise the entry stays
                                // and the failure is logged below.
                                tcDataStore.removeDatastoreEntryId(entryIdFromDatastore, taskId);
                            }
                            catch (Exception x)
                            {
                                log.Info("Event not found, or cannot delete event, for ID: " + taskId + "." + x.Message);
                            }

                        }//end if
                    }//end for
                }//end if
            }
            catch (Exception ex)
            {
                log.Error("Error while removing non existent tasks. " + ex.Message);
            }
        }
        /// <summary>
        /// Deletes the folder with the given EntryID.
        /// </summary>
        /// <param name="entryID">Outlook's EntryID for the folder</param>
        public void RemoveFolderByID(string entryID)
        {
            // Null or empty ids are ignored; an id Outlook cannot resolve makes GetFolderFromID
            // throw to the caller.
            if (entryID != null && entryID.Length > 0)
            {
                Folder folder = (Folder)application.GetNamespace("MAPI").GetFolderFromID(entryID);
                folder.Delete();
            }

        }


        /// <summary>
        /// Returns the EntryID of the folder with the folderName among the folders beside the inbox.
        /// If it isn't present, it is looked up or created under the default calendar or tasks folder.
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public string FindFolderByName(string folderName, ADXOlDefaultFolders folderType, bool createIfNotExists)
        {

            string entryID = string.Empty;


            //Find folderName among the folders beside the inbox
            NameSpace nameSpace = application.GetNamespace("MAPI");
            MAPIFolder inbox = nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);


            // The inbox's parent is the root of its store, so this loop looks at the inbox's
            // siblings, not at its subfolders.
            MAPIFolder actualinbox = inbox.Parent as MAPIFolder;

            Folders inboxSubFolders = actualinbox.Folders;
            // Outlook collections are 1-based, hence the loop from 1 to Count inclusive.
            for (int i = 1; i <= inboxSubFolders.Count; i++)
            {
                MAPIFolder folder = inboxSubFolders[i];
                if (folder.Name == folderName)
                {
                    entryID = folder.EntryID;
                    break;
                }
                // Non-matching folders are released as the loop goes; the matching folder is left
                // unreleased once its EntryID has been read.
                if (Marshal.IsComObject(folder)) Marshal.ReleaseComObject(folder);
            }
            // The non-short-circuit & gives the same result as && here since both sides are plain
            // bools.
            if (entryID == string.Empty & createIfNotExists)
            {
                MAPIFolder baseFolder = null;

                // Only calendar and tasks types are accepted as a fallback; any other type throws
                // before the COM objects below are released.
                if (folderType == ADXOlDefaultFolders.ADXOlFolderCalendar)
                {
                    baseFolder = nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
                }
                else if (folderType == ADXOlDefaultFolders.ADXOlFolderTasks)
                {
                    baseFolder = nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderTasks);
                }
                else
                {
                    throw new Exception("Not a valid folder type for " + (officeService.GetSettings().SystemName ?? "System") + " Integration");
                }
                MAPIFolder folder;
                try
                {
                    // The Outlook Folders indexer throws when the name is missing, and that throw
                    // is what leads to creating the folder in the catch.
                    folder = baseFolder.Folders[folderName];
                }
                catch
                {
                    folder = baseFolder.Folders.Add(folderName);
                }

                // A folder created here sits under the calendar or tasks folder, so later calls
                // again miss it at the root and find it here through the indexer.
                entryID = folder.EntryID;

            }

            if (inboxSubFolders != null)
                if (Marshal.IsComObject(inboxSubFolders)) Marshal.ReleaseComObject(inboxSubFolders);

            if (actualinbox != null)
                if (Marshal.IsComObject(actualinbox)) Marshal.ReleaseComObject(actualinbox);

            if (inbox != null)
                if (Marshal.IsComObject(inbox)) Marshal.ReleaseComObject(inbox);

            if (nameSpace != null)
                if (Marshal.IsComObject(nameSpace)) Marshal.ReleaseComObject(nameSpace);

            // Empty only when createIfNotExists is false and no top-level folder matched.
            return entryID;
        }

        #region ProcessAppointment
        /// <summary>
        /// Process the appointment received from the TeamConnect server.
        /// </summary>
        /// <param name="calendarFolder"></param>
        /// <param name="appointment"></param>
        private void ProcessAppointment(RDOFolder calendarFolder, Appointment appointment, RDOSession session)
        {
            try
            {
                // Appointments the datastore marks as deleted are skipped entirely.
                if (!TCDataStore.getInstance().isDeleted(appointment.Id)) { 

                    //Search the datastore for the entryId of the appointment
                    AbstractDataStoreObject datastore = TCDataStore.getInstance().readSharedCalendarValue(appointment.Id);
                    string entryId = null;

                    if (datastore != null)
                    {
                        entryId = datastore.outlookEntryID;
                    }
                    //If Entry Id is available, try to get the appointment Item
                    RDOAppointmentItem appointmentItem = null;
                    object OutlookAppointment = null;

                    // Without a stored entry id, OutlookAppointment stays null and a new item is
                    // added below.
                    if (entryId != null && entryId.Length > 0)
                    {
                        try
                        {
                            // GetItemFromID through Outlook throws when the item no longer exists,
                            // which leads to the catch below.
                            OutlookAppointment = application.GetNamespace("MAPI").GetItemFromID(entryId);

                            if (OutlookAppointment != null)
                            {
                                appointmentItem = (RDOAppointmentItem)session.GetMessageFromID(entryId);

                                AppointmentManager am = new AppointmentManager(officeService);
                                // Translates the Outlook item back to the service model so it can
                                // be compared with the version just received.
                                Appointment suiteAppointment = am.translate(appointmentItem, false);


                                //If there is any change in the appointment in outlook, set it to null so that 
                                //it can be updated again.
                                if (am.hasChanged(appointment, suiteAppointment) || am.attendeesAddedOrRemoved(appointment, (AppointmentItem)OutlookAppointment) 
                                    || appointmentItem.Parent.Name.Contains("Deleted Items"))
                                {
                                    OutlookAppointment = null;  //this had changes, recreate it

                                    if (appointmentItem.Parent.Name.Contains("Deleted Items"))
                                    {
                                        // Dropping the reference makes a new item be created in
                                        // the calendar instead of updating the one in Deleted
                                        // Items.
                                        appointmentItem = null;
                                    }
                                    // A pending delete marker for this entry id is used up here
                                    // and forces a new item.
                                    if (CacheManager.getInstance().getAppointmentDelete(entryId) != null)
                                    {
                                        CacheManager.getInstance().removeAppointmentDelete(entryId);
                                        OutlookAppointment = null;
                                        appointmentItem = null;
                                    }
                                }


                            }
                        }
                        catch (Exception ex)
                        {
                            //error getting appointment from cache, clear cache and redo it
                            if(CacheManager.getInstance().getAppointmentDelete(entryId) != null)
                            {
                                // OutlookAppointment is null here only if GetItemFromID itself
                                // threw or this marker existed; if a later step threw, it keeps
                                // its value and the appointment is not rewritten this run.
                                CacheManager.getInstance().removeAppointmentDelete(entryId);
                                OutlookAppointment = null;
                                appointmentItem = null;
                            }
                            Global.HandleError(ex.Message);
                        }
                    }

                    //If appointmentItem is null, create new one and set the datastore in TCDataStore
                    if (OutlookAppointment == null)
                    {
                        // A new item is added when none was found or it was dropped above; an
                        // existing item is updated in place unless the appointment is all-day.
                        if (appointmentItem == null)
                            appointmentItem = (RDOAppointmentItem)calendarFolder.Items.Add(rdoItemType.olAppointmentItem);
                        else
                            //Need to delete and create a new one so that outlook wont show reply/reply all.
                            if (appointment.AllDay == true)
                            {
                                appointmentItem.Delete();
                                if (Marshal.IsComObject(appointmentItem)) Marshal.ReleaseComObject(appointmentItem);
                                appointmentItem = null;
                                appointmentItem = (RDOAppointmentItem)calendarFolder.Items.Add(rdoItemType.olAppointmentItem);
                            }


                        /*
                         * Workaround for a Redemption code regression that caused all dates to shift by one day, either 
                         * forward or backwards, depending on the TimeZone. Directly setting the default UTC DateTime marks it as 
                         * Local time, instead of Unknown as desired. We can exploit this behavior to work around the regression, 
                         * by first DateTimeKind as Local, then as UTC.
                         */
                        appointment.StartTime = DateTime.SpecifyKind(appointment.StartTime.Value, DateTimeKind.Utc);
                        // StartTime and EndTime must both have values; Nullable.Value throws on
                        // null and sends the appointment to the outer catch.
                        appointment.EndTime = DateTime.SpecifyKind(appointment.EndTime.Value, DateTimeKind.Utc);
                        appointmentItem.Start = DateTime.SpecifyKind(appointmentItem.Start, DateTimeKind.Local);
                        appointmentItem.End = DateTime.SpecifyKind(appointmentItem.End, DateTimeKind.Local);

                        /*
                         * All-day events may show up a day off because of the time zone conversion, so the original
                         * UTC start & end dates of all-day events are kept in a map of <IdSuite, UTC dates>, to be used
                         * when syncing back to Suite.
                         */
                        appointmentItem.AllDayEvent = appointment.AllDay.Value;

                        if (appointment.AllDay.Value)
                        {
                            // Dictionary.Add throws on a duplicate key, so any earlier entry for
                            // this id is removed before the new dates are stored.
                            if (cacheManager.allDayUTCDates.ContainsKey(appointment.Id))
                            {
                                cacheManager.allDayUTCDates.Remove(appointment.Id);
                            }

                            var dates = new List<DateTime>();
                            dates.Add(appointment.StartTime.Value);
                            dates.Add(appointment.EndTime.Value);

                            cacheManager.allDayUTCDates.Add(appointment.Id, dates);
                        }
                        //RTC-20793 Redemption Fix 08/02/2017
                        //Setting the Appointment' start to Local may fail to save if its within summer
                        appointmentItem.Start = appointment.StartTime.Value.ToLocalTime();
                        // The UTC properties are set straight after the local ones, so the stored
                        // instant comes from the service's UTC values.
                        appointmentItem.StartUTC = appointment.StartTime.Value;
                        appointmentItem.End = appointment.EndTime.Value.ToLocalTime();
                        appointmentItem.EndUTC = appointment.EndTime.Value;
                        appointmentItem.Location = appointment.Location;
                        appointmentItem.Subject = appointment.Subject;
                        appointmentItem.Recipients = null;

                        //add recipients
                        HashSet<string> currentAttendees = new HashSet<string>();
                        // Addresses already on the item are collected so attendees are not added a
                        // second time; the HashSet compares addresses case-sensitively.
                        foreach (RDORecipient recpt in appointmentItem.Recipients)
                        {
                            currentAttendees.Add(recpt.Address);
                        }


                        foreach (var attendee in appointment.Attendees)
                        {
                            if (!currentAttendees.Contains(attendee.Address))
                            {
                                appointmentItem.Recipients.AddEx(attendee.Name, attendee.Address, "SMTP", rdoMailRecipientType.olTo);
                            }
                        }


                        //parse contacts   
                        if (appointment.Notes != null && appointment.Notes.Length > 0)
                        {
                            var contacts = NoteManager.parseContactsNote(appointment.Notes);
                            appointmentItem.Body = NoteManager.parseNonContactsNote(appointment.Notes);
                            if (contacts.Length > 0)
                            {
                                // Contacts parsed from the notes are separated by semicolons; each
                                // is added with the token used as both name and address.
                                var tokens = contacts.Split(';');
                                foreach (var token in tokens)
                                {
                                    // Contains is a substring test on the RequiredAttendees
                                    // string, and when that string is null no contact token is
                                    // added at all.
                                    if ((appointmentItem.RequiredAttendees != null) && (!appointmentItem.RequiredAttendees.Contains(token)))
                                    {
                                        appointmentItem.Recipients.AddEx(token, token, "SMTP", OlMeetingRecipientType.olRequired);
                                    }
                                }
                            }
                        }
                        //tag it so on refresh it only updates ITS appointments
                        appointmentItem.Categories = officeService.GetSettings().SystemName;

                        //set reminder
                        appointmentItem.ReminderSet = appointment.Reminder == true ? true : false;
                        // A null Reminder counts as false above, while the minutes are copied as
                        // given.
                        appointmentItem.ReminderMinutesBeforeStart = appointment.ReminderMinutesBefore;

                        // The change event of this save is not sent back to the server.
                        if (appointmentItem.EntryID != null) GalsatorItemEvents.SyncSaves[appointmentItem.EntryID] = true;
                        // The datastore is written after Save, with the EntryID the item has once
                        // saved, together with the start time.
                        appointmentItem.Save();

                        //save to datastore
                        TCDataStore.getInstance().writeSharedCalendarValue(appointment.Id, appointmentItem.EntryID, appointment.StartTime.ToString());

                    }
                } //End IsDeleted


            }
            catch (Exception e)
            {
                // Errors are reported per appointment, so LoadCalendar's loop goes on with the
                // next one.
                Global.HandleError("Error executing ProcessAppointment " + e.Message);
            }
        }

        


        #endregion
        #region ProcessTask
        /// <summary>
        /// Process the task received from the server.
        /// </summary>
        /// <param name="taskFolder"></param>
        /// <param name="task"></param>
        private void ProcessTask(RDOFolder taskFolder, Task task, RDOSession session)
        {
            //Search the datastore for the entryId of the task
            try
            {
                
                AbstractDataStoreObject datastore = TCDataStore.getInstance().readSharedTaskValue(task.Id);
                string entryId = null;

                if (datastore != null)
                {
                    entryId = datastore.outlookEntryID;
                }
                //If Entry Id is available, try to get the task Item
                RDOTaskItem taskItem = null;
                object OutlookTask = null;

                // Whitespace-only ids count as missing, so a new task item is created.
                if (!string.IsNullOrWhiteSpace(entryId))
                {
                    try
                    {
                        // Throws when the item is gone, which leaves OutlookTask null and leads to
                        // a new item below.
                        OutlookTask = application.GetNamespace("MAPI").GetItemFromID(entryId);

                        if (OutlookTask != null)
                        {
                            taskItem = (RDOTaskItem)session.GetMessageFromID(entryId);

                            TaskManager tm = new TaskManager(officeService);
                            Task suiteTask = tm.translate(taskItem, false);


                            //If there is any change in the task in outlook, set it to null so that 
                            //it can be updated again.
                            if (tm.hasChanged(task, suiteTask))
                            {
                                OutlookTask = null;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.HandleError(ex.Message);
                    }
                }

                //If taskItem is null, create new one and set the datastore in TCDataStore
                if (OutlookTask == null)
                {
                    // An existing item found above is updated in place; only a missing one is
                    // replaced by a newly added item.
                    if (taskItem == null)
                        taskItem = (RDOTaskItem)taskFolder.Items.Add(rdoItemType.olTaskItem);


                    taskItem.Subject = task.Description;


                    // Null and the MinValue or MaxValue sentinels leave the date unset; otherwise
                    // the UTC value is converted to local time and cut to its date.
                    if (task.StartDate != null && task.StartDate != DateTime.MinValue && task.StartDate != DateTime.MaxValue)
                    {
                        task.StartDate = DateTime.SpecifyKind((DateTime)task.StartDate, DateTimeKind.Utc);
                        // The date is taken after conversion: 23:00 UTC in a UTC+2 zone becomes
                        // 01:00 local, so the following day is stored.
                        taskItem.StartDate = TimeZoneInfo.ConvertTimeFromUtc((DateTime)task.StartDate, TimeZoneInfo.Local).Date;
                    }

                    if (task.DueDate != null && task.DueDate != DateTime.MinValue && task.DueDate != DateTime.MaxValue)
                    {
                        task.DueDate = DateTime.SpecifyKind((DateTime)task.DueDate, DateTimeKind.Utc);
                        taskItem.DueDate = TimeZoneInfo.ConvertTimeFromUtc((DateTime)task.DueDate, TimeZoneInfo.Local).Date;
                    }

                    //Set the Importance
                    //Convert.ToString turns null into an empty string
                    switch (Convert.ToString((object)task.Importance).ToUpper())
                    {
                        // Matching is case-insensitive through ToUpper; a value other than these
                        // three leaves Importance as it was.
                        case "LOW":
                            taskItem.Importance = (int)OlImportance.olImportanceLow;
                            break;
                        case "NORMAL":
                            taskItem.Importance = (int)OlImportance.olImportanceNormal;
                            break;
                        case "HIGH":
                            taskItem.Importance = (int)OlImportance.olImportanceHigh;
                            break;

                    }

                    // Service status strings map one to one onto Redemption task states; unknown
                    // strings leave Status unchanged.
                    switch (Convert.ToString((object)task.Status).ToUpper())
                    {
                        case "NOT_STARTED":
                            taskItem.Status = rdoTaskStatus.olTaskNotStarted;
                            break;

                        case "DEFERRED":
                            taskItem.Status = rdoTaskStatus.olTaskDeferred;
                            break;
                        case "IN_PROGRESS":
                            taskItem.Status = rdoTaskStatus.olTaskInProgress;
                            break;
                        case "WAITING":
                            taskItem.Status = rdoTaskStatus.olTaskWaiting;
                            break;

                        case "COMPLETE":
                            taskItem.Status = rdoTaskStatus.olTaskComplete;
                            break;

                    }
                    //Task details
                    if (task.Notes != null)
                        taskItem.Body = task.Notes;

                    // A null CompletedPercent is written as 0.
                    taskItem.PercentComplete = Convert.ToInt32(task.CompletedPercent != null ? task.CompletedPercent : 0);

                    if (task.CompletedDate != null)
                    {
                        task.CompletedDate = DateTime.SpecifyKind((DateTime)task.CompletedDate, DateTimeKind.Utc);
                        // The completion date goes through the same UTC-to-local conversion and
                        // date cut as the start and due dates.
                        taskItem.DateCompleted = TimeZoneInfo.ConvertTimeFromUtc((DateTime)task.CompletedDate, TimeZoneInfo.Local).Date;
                    }

                    // Convert.ToInt32 turns a null into 0.
                    taskItem.ActualWork = Convert.ToInt32(task.ActualWork);
                    // Tags the item with the system name, or "System" when that setting is null.
                    taskItem.Categories = officeService.GetSettings().SystemName ?? "System";
                    // A null Reminder counts as no reminder, as for appointments.
                    taskItem.ReminderSet = task.Reminder == true ? true : false;

                    if (task.ReminderDate != null)
                    {
                        task.ReminderDate = DateTime.SpecifyKind((DateTime)task.ReminderDate, DateTimeKind.Utc);
                        // Unlike the start and due dates, the reminder keeps its time of day in
                        // local time.
                        taskItem.ReminderTime = ((DateTime)task.ReminderDate).ToLocalTime();
                    }



                    try
                    {
                        // The marker is set before Save so the change event raised by that save
                        // can find it.
                        if (taskItem.EntryID != null) GalsatorItemEvents.SyncSaves[taskItem.EntryID] = true;
                        taskItem.Save();



                        //save to datastore
                        TCDataStore.getInstance().writeSharedTaskValue(task.Id, taskItem.EntryID, task.StartDate.ToString());

                    }
                    catch (Exception e)
                    {
                        Global.HandleError(e);
                        // On a save failure, the item's entry id is stored as a deleted key and
                        // nothing is written to the task map.
                        TCDataStore.getInstance().storeDeletedKey(taskItem.EntryID);
                    }
                }
              

                

            }
            catch (Exception e)
            {
                // Errors are reported per task, so LoadTasks goes on with the next one.
                Global.HandleError("Error executing PerformTask: " + e.Message);
            }
        }

        #endregion




        /// <summary>
        /// Builds up the TeamConnect URL.
        /// </summary>
        /// <returns>If projectKey is null, it just returns the TeamConnect URL,
        /// otherwise returns the URL to the project.</returns>
        public string GetTeamConnectURL(string projectKey = null)
        {
            string result = UserSettings.getInstance().Url;
            if (projectKey != null && result.Length > 0)
            {
                if (result.Contains("login"))
                {
                    result = result.Replace("login", "entityrecord\\");
                }
                else
                {
                    result = result + "entityrecord\\";
                }

                result = result + projectKey;
            }
            else if (result.Length > 0)
            { 
                if(!result.Contains("login"))
                    result = result + "login";
            }else
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Clears the hidden view folder, selects it in the active explorer, downloads the file to
        /// a temporary folder and shows it there as an imported mail or as a document item, then
        /// deletes the temporary folder.
        /// </summary>
        public void ShowDocumentInOutlookExplorer(FileObject file, string currentProjectID)
        {
           

            string fileId = file.Id;

            Galsator.Common.Rest.Model.Settings settings = officeService.GetSettings();

            // Settings are read before this check, so the service is called even when the method
            // returns early.
            if (string.IsNullOrWhiteSpace(fileId))
                return;

            RDOSession session = Integration.Session();
            // Reattaches the shared view session to Outlook's current MAPI object before it is
            // used below.
            session.MAPIOBJECT = Integration.Application().Session.MAPIOBJECT;

            RDOFolder folderView = Integration.FolderView();

            AddinModule currentInstance = AddinModule.CurrentInstance;


            Explorer exp = currentInstance.OutlookApp.ActiveExplorer();

            if(folderView!= null)
            {
                // Every earlier item is removed first, so the folder only shows the file opened
                // now.
                Integration.ClearHiddenFolder(folderView);

                _NameSpace ns = currentInstance.OutlookApp.Session;
                // The folder is resolved through the Outlook namespace, passing the store's
                // EntryID, so the explorer can select it.
                MAPIFolder folder = ns.GetFolderFromID(folderView.EntryID, Integration.GetInstance().galsatorStore.EntryID);

                try
                {

                    currentInstance.setBrowserFormFolderName(folder.FolderPath);
                    //Activate the Galsator Integration Folder
                    exp.CurrentFolder = folder;

                    // The project id is stored only when no browser form instance is open.
                    if (currentInstance.getBrowserForm().FormInstanceCount == 0)
                    {

                        Integration.currentProjectID = currentProjectID;

                    }
                    

                }
                catch (Exception x)
                {
                    Global.HandleError(x);
                }
                                       
                
            }

            // The file is fetched again by id; a null result leads to the deleted-file message at
            // the end.
            file = officeService.GetFile(fileId, true);
            if (file != null)
            {
                //Download to a temporary location so it doesn't mess with the user's computer
                string fileLocation = Global.WorkingPath + "TempDownload\\";
                // CreateDirectory does nothing when the folder exists, so leftovers from a failed
                // earlier run do not stop the download.
                Directory.CreateDirectory(fileLocation);

                FileStream fs = null;
                BinaryWriter bw = null;   //helper class, writes primitive data to the fs
                try
                {
                    //only the file name part is used, so the download stays in the temporary folder
                    fileLocation = fileLocation + Path.GetFileName(file.Name);

                    // The extension is kept so it survives the shortening below.
                    String extension = System.IO.Path.GetExtension(fileLocation);
                    int LengthExtension = extension.Length;
                    

                    //shorten if file name is greater than 150 chars, arbitrary
                    if (fileLocation.Length >= 150)
                    {
                        //1tk- 207080
                        fileLocation = fileLocation.Substring(0, 149 - LengthExtension) + extension;
                    }
                    // FileMode.Create overwrites an existing file of the same name.
                    fs = new FileStream(fileLocation, FileMode.Create, FileAccess.Write, FileShare.Read);
                    bw = new BinaryWriter(fs);

                    // With no content, an empty file is left at fileLocation.
                    if(file.Content != null)
                        bw.Write(file.Content.Content);



                }
                catch (Exception x)
                {
                    Global.HandleError(x);
                    
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                        fs = null;
                    }
                    if (bw != null)
                    {
                        bw.Close();
                        bw = null;
                    }
                }

                // Only RFC 822 and Outlook MSG content types are imported as mail; every other
                // type becomes a document item.
                if (file.ContentType != null && (file.ContentType.Equals("message/rfc822") || file.ContentType.Equals("application/vnd.ms-outlook")))
                {
                    try
                    {
                        string tempFileLocation = fileLocation + ".tmp";

                        // A new MSG file is created at the .tmp path first, and the downloaded
                        // file is then imported into it.
                        RDOMail rdoMail = session.CreateMessageFromMsgFile(tempFileLocation, "IPM.Note", rdoMsgFileFormat.mffDefault);

                        if (file.ContentType.Equals("message/rfc822"))
                        {
                            rdoMail.Import(fileLocation, rdoSaveAsType.olRFC822_Redemption);
                        }
                        else if(file.ContentType.Equals("application/vnd.ms-outlook"))
                        {
                            rdoMail.Import(fileLocation, rdoSaveAsType.olMSG);
                        }


                        // Gives the imported mail a fixed sender display name when it has none.
                        if (rdoMail.SentOnBehalfOfName == null)
                        {
                            rdoMail.SentOnBehalfOfName = "Galsator Outlook Addin Email";
                        }

                        rdoMail.UnRead = false;

                        rdoMail.Save();

                        // The saved message is moved into the hidden view folder so the explorer
                        // can show it there.
                        rdoMail.Move(session.GetFolderFromID(folderView.EntryID));



                        Microsoft.Office.Interop.Outlook.View outlookView = exp.CurrentView as Microsoft.Office.Interop.Outlook.View;
                        // Resetting and applying the current view refreshes the explorer so the
                        // new item shows up.
                        outlookView.Reset();
                        outlookView.Apply();

                        #region Clean Up Code

                        if (rdoMail != null)
                        {
                            if (Marshal.IsComObject(rdoMail)) Marshal.ReleaseComObject(rdoMail);
                        }
                        
                        // Both the downloaded file and the .tmp MSG are deleted after the move.
                        File.Delete(fileLocation);
                        File.Delete(tempFileLocation);

                        #endregion
                    }
                    catch (System.Exception)//this exception is thrown if the EMLtoMSG cant open the file
                    {
                        // Every failure in the mail branch is reported with the same message;
                        // files left behind are removed with the download folder below.
                        Global.HandleError(new System.Exception("EMLTOMSG: File Not Found"));
                    }
                    //renamed to .tmp because filenames need to have an extension (apparently)
                }
                else
                {
                    #region Document Item Implementation

                    // Unlike the mail branch, this Add is outside the try, so an exception from it
                    // reaches the caller.
                    RDODocumentItem documentItem = (RDODocumentItem)folderView.Items.Add("IPM.Document");
                    


                    try
                    {
                        // Embeds the downloaded file in the document item; the file is deleted
                        // only after the item has been saved.
                        documentItem.SetDocument(fileLocation);
                        documentItem.SentOnBehalfOfName = file.AuthorName;

                        // The dates are set only when both the modifier and the modified date are given.
                        if (file.ModifiedBy != null && file.ModifiedOn.HasValue)
                        {
                            documentItem.SentOn = file.ModifiedOn.Value;
                            documentItem.LastSaveDateTime = file.ModifiedOn.Value;
                            documentItem.ReceivedTime = file.ModifiedOn.Value;
                        }

                        if (file.CreatedOn.HasValue)
                        {
                            // The creation date is set on its own, independent of the modifier
                            // check above.
                            documentItem.CreateDateTime = file.CreatedOn.Value;
                        }



                        

                        documentItem.Save();

                        Microsoft.Office.Interop.Outlook.View outlookView = exp.CurrentView as Microsoft.Office.Interop.Outlook.View;
                        outlookView.Reset();
                        outlookView.Apply();

                        File.Delete(fileLocation);

                    }
                    catch (Exception x)
                    {
                        Global.HandleError(x);
                    }
                    finally
                    {
                        // Released in finally so the COM reference is dropped whether or not the
                        // save worked.
                        if (documentItem != null) if (Marshal.IsComObject(documentItem)) Marshal.ReleaseComObject(documentItem);
                    }

                    #endregion
                }

                //Delete Everything in the Download Folder (Security)

                
                try
                {

                    // Deletes the whole download folder recursively, which also removes files left
                    // by a failed branch above.
                    if (Directory.Exists(Global.WorkingPath + @"TempDownload\"))
                        Directory.Delete(Global.WorkingPath + @"TempDownload\", true);

                }
                catch (Exception x)
                {
                    Global.HandleError(x);
                }


            }
            else
            {
                // A null result from GetFile is taken to mean the file was deleted on the service
                // side.
                MessageBox.Show("This file has been deleted from the " + (settings.SystemName ?? "System") + " database. Please refresh your " + (settings.SystemName ?? "System") + " view.");                
            }
        }

        /// <summary>
        /// Removes items from the highest index down, so removing one does not shift the ones still
        /// to come: with three items it removes 3, then 2, then 1; a removal that throws leaves
        /// that item and the loop goes on.
        /// </summary>
        private static void ClearHiddenFolder(RDOFolder hiddenFolder)
        {
            int i = hiddenFolder.Items.Count;
            while( i > 0 )
            {
                try
                {
                    hiddenFolder.Items.Remove(i);

                }
                catch
                {

                }
                i--;
            }
        }
        #endregion
    }
}
