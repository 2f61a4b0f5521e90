using System;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;

namespace Galsator.Common.Utility
{
    /// <summary>
    /// Feature flags and sync interval from the server settings, read on each call. Without
    /// settings every feature is off.
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// Five minutes, used when the server gives no interval.
        /// </summary>
        private const int DEFAULT_SYNC_INTERVAL = 300000;

        private IOfficeService officeService;

        /// <summary>
        /// The service may still be null here; it is only used by the methods.
        /// </summary>
        public SettingsManager(IOfficeService officeService)
        {
            this.officeService = officeService;
        }

        public bool IsAppointmentsEnabled() { return flag(s => s.AppointmentsEnabled); }
        public bool IsTasksEnabled() { return flag(s => s.TasksEnabled); }
        public bool IsDocumentsEnabled() { return flag(s => s.DocumentsEnabled); }
        public bool IsInvoicingEnabled() { return flag(s => s.InvoicingEnabled); }
        public bool IsBrowserEnabled() { return flag(s => s.BrowserEnabled); }
        public bool isDefaultCalendarEnabled() { return flag(s => s.DefaultCalendarEnabled); }

        /// <summary>
        /// In milliseconds, always above zero as the sync timers need.
        /// </summary>
        public double SyncInterval()
        {
            Settings settings = officeService.GetSettings();
            return settings != null && settings.SyncInterval > 0 ? settings.SyncInterval : DEFAULT_SYNC_INTERVAL;
        }

        private bool flag(Func<Settings, bool?> value)
        {
            Settings settings = officeService.GetSettings();
            return settings != null && value(settings) == true;
        }
    }
}
