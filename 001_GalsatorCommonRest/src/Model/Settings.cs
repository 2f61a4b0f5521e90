using System.Collections.Generic;

namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// Server-side settings. SyncInterval is in milliseconds; the size limits are in MB.
    /// </summary>
    public class Settings
    {
        public string SystemName { get; set; }
        public int SyncInterval { get; set; }
        public double? DocumentUploadSizeLimit { get; set; }
        public double? AttachmentSizeWarning { get; set; }
        public bool? CanCreateFolders { get; set; }
        public bool? DocumentDeleteEnabled { get; set; }
        public bool? DocumentCutEnabled { get; set; }
        public bool? VersionsEnabled { get; set; }
        public bool? TasksActivitiesEnabled { get; set; }
        /// <summary>
        /// The extension given to uploaded mail, "eml" or "msg".
        /// </summary>
        public string EmailFormat { get; set; }
        public bool? AppointmentsEnabled { get; set; }
        public bool? TasksEnabled { get; set; }
        public bool? DocumentsEnabled { get; set; }
        public bool? InvoicingEnabled { get; set; }
        public bool? BrowserEnabled { get; set; }
        public bool? DefaultCalendarEnabled { get; set; }
        /// <summary>
        /// Document list columns the user may see, keyed ViewFileName, ViewAuthor, ViewCategory,
        /// ViewCreatedOn, ViewLastModifiedOn, ViewFileSize, ViewType, ViewCC, ViewTo, ViewSubject.
        /// </summary>
        public Dictionary<string, bool> ColumnSettings { get; set; }
    }
}
