using System;
using System.IO;
using System.Windows.Forms;
using log4net;

namespace Galsator.Common.Helpers
{
    /// <summary>
    /// Add-in state, working folder, constants and the log and message-box helpers shared by the
    /// add-in and the setup.
    /// </summary>
    public static class Global
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Global));

        /// <summary>
        /// Only notIntialized, RESET and AUTHENTICATED are ever set. The names that are only read
        /// and mean "signed in and connected" share AUTHENTICATED's value; NotOnline shares RESET's.
        /// </summary>
        public enum AddinState
        {
            notIntialized,
            RESET,
            AUTHENTICATED,
            NOT_LICENSED,
            NORMAL = AUTHENTICATED,
            Ready = AUTHENTICATED,
            active = AUTHENTICATED,
            Online = AUTHENTICATED,
            OL = AUTHENTICATED,
            NotOnline = RESET
        }

        /// <summary>
        /// Read on the timer threads as well as the UI thread.
        /// </summary>
        public static volatile AddinState AddInState;

        /// <summary>
        /// Per-user working folder, ending with a separator so callers can append names.
        /// </summary>
        public static readonly string WorkingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galsator") + Path.DirectorySeparatorChar;

        // Data store line types, compared as text and parsed as numbers by TCDataStore.
        public const string DS_MAIL_TYPE = "1";
        public const string DS_APPT_TYPE = "2";
        public const string DS_TASK_TYPE = "3";

        /// <summary>
        /// Tasks dated this many days back or later are listed by TCDataStore.getTaskIds.
        /// </summary>
        public const int DAYSBACK = -30;

        // Outlook folder names: the default folders, or the sub-folders created under them.
        public const string DEFAULT_CALENDAR = "Calendar";
        public const string GALSATOR_CALENDAR = "Galsator Calendar";
        public const string DEFAULT_TASKS = "Tasks";
        public const string GALSATOR_TASKS = "Galsator Tasks";

        // Event types the REST client compares case-sensitively in GetDeletedEvents.
        public const string APPOINTMENTTYPE = "Appointment";
        public const string TASKTYPE = "Task";

        /// <summary>
        /// Win32Exception.ErrorCode is the HRESULT E_FAIL (0x80004005) that Process.Start gives
        /// when the file or program is not found.
        /// </summary>
        public const int WINDOWS_FILE_NOT_FOUND = -2147467259;

        public const string REGEX_EMAIL_PATTERN = @"^[^@\s<>()\[\],;:""]+@[^@\s<>()\[\],;:""]+\.[a-z]{2,}$";

        public static void HandleError(Exception e)
        {
            log.Error(e.Message, e);
        }

        public static void HandleError(string message)
        {
            log.Error(message);
        }

        public static void HandleInfo(string message)
        {
            log.Info(message);
        }

        public static void ShowError(string message)
        {
            ShowError(message, null);
        }

        public static void ShowError(string message, Exception e)
        {
            log.Error(message, e);
            MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowWarning(string message)
        {
            log.Warn(message);
            MessageBox.Show(message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowInfo(string message)
        {
            log.Info(message);
            MessageBox.Show(message, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The caller replaces {plugin} with the host's name.
        /// </summary>
        public static string getVersionString(Type type)
        {
            return "Galsator Office Link for {plugin}\nVersion " + type.Assembly.GetName().Version;
        }

        /// <summary>
        /// Folder of the add-in assembly without a trailing separator. CodeBase gives the original
        /// folder when the host loads a shadow copy.
        /// </summary>
        public static string getAssemblyPath()
        {
            return Path.GetDirectoryName(new Uri(typeof(Global).Assembly.CodeBase).LocalPath);
        }
    }
}
