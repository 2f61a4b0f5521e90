// Stand-in for Redemption (RDO objects and RedemptionLoader): the interfaces and enums the add-in uses, over the in-memory store.
using System;
using System.Collections;

namespace Redemption
{
    public interface RDOSession
    {
        object MAPIOBJECT { get; set; }
        RDOStores Stores { get; }
        RDOFolder GetFolderFromID(string EntryID, object EntryIDStore = null, object Flags = null);
        RDOMail GetMessageFromID(string EntryID, object EntryIDStore = null, object Flags = null);
        RDOMail GetMessageFromMsgFile(string FileName, bool CreateNew = false);
        RDOMail CreateMessageFromMsgFile(string FileName, object MessageClass = null, object FileFormat = null);
    }

    public interface RDOStores
    {
        RDOStore DefaultStore { get; }
    }

    public interface RDOStore
    {
        string EntryID { get; }
        RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType);
    }

    public interface RDOFolder
    {
        string Name { get; }
        string EntryID { get; }
        string FolderPath { get; }
        RDOFolders Folders { get; }
        RDOItems Items { get; }
        RDOItems HiddenItems { get; }
    }

    public interface RDOFolders : IEnumerable
    {
        RDOFolder this[object Index] { get; }
        RDOFolder Add(string Name, object Type = null);
    }

    public interface RDOItems : IEnumerable
    {
        int Count { get; }
        RDOMail Add(object Type = null);
        void Remove(int Index);
    }

    public interface RDOMail
    {
        string EntryID { get; }
        string Subject { get; set; }
        string Body { get; set; }
        string Categories { get; set; }
        string SentOnBehalfOfName { get; set; }
        RDOFolder Parent { get; }
        RDORecipients Recipients { get; set; }
        RDOAddressEntry Sender { get; }
        string SenderEmailAddress { get; }
        string SenderName { get; }
        bool UnRead { get; set; }
        DateTime SentOn { get; set; }
        DateTime ReceivedTime { get; set; }
        void Save();
        void Delete(object DeleteFlags = null);
        void SaveAs(string Path, object Type = null);
        void Import(string Path, object Type = null);
        RDOMail Move(RDOFolder DestFolder);
    }

    public interface RDOAppointmentItem : RDOMail
    {
        DateTime Start { get; set; }
        DateTime End { get; set; }
        DateTime StartUTC { get; set; }
        DateTime EndUTC { get; set; }
        bool AllDayEvent { get; set; }
        bool ReminderSet { get; set; }
        string Location { get; set; }
        string RequiredAttendees { get; }
        int ReminderMinutesBeforeStart { get; set; }
    }

    public interface RDOTaskItem : RDOMail
    {
        DateTime StartDate { get; set; }
        DateTime DueDate { get; set; }
        DateTime DateCompleted { get; set; }
        DateTime ReminderTime { get; set; }
        int ActualWork { get; set; }
        int Importance { get; set; }
        int PercentComplete { get; set; }
        rdoTaskStatus Status { get; set; }
        bool ReminderSet { get; set; }
    }

    public interface RDODocumentItem : RDOMail
    {
        void SetDocument(string Path);
        DateTime LastSaveDateTime { get; set; }
        DateTime CreateDateTime { get; set; }
    }

    public interface RDORecipients : IEnumerable
    {
        int Count { get; }
        RDORecipient AddEx(string Name, string Address, string AddressType, object Type = null);
    }

    public interface RDORecipient
    {
        string Address { get; }
        string Name { get; }
        int MeetingResponseStatus { get; }
    }

    public interface RDOAddressEntry
    {
        string SMTPAddress { get; }
        string Address { get; }
    }

    public static class RedemptionLoader
    {
        /// <summary>
        /// Setting either path does nothing in this stub, whereas Redemption's loader uses it to
        /// find its DLL.
        /// </summary>
        public static string DllLocation32Bit { set { } }
        public static string DllLocation64Bit { set { } }

        /// <summary>
        /// Gives a session over the in-memory store without loading any Redemption library, unlike
        /// the real loader, which creates the COM session object.
        /// </summary>
        public static RDOSession new_RDOSession()
        {
            return new OfficeStandIns.Session();
        }
    }

    public enum rdoDefaultFolders { olFolderInbox = 6 }

    public enum rdoItemType { olAppointmentItem, olTaskItem }

    public enum rdoMailRecipientType { olTo = 1 }

    public enum rdoMsgFileFormat { mffDefault }

    public enum rdoSaveAsType { olMSG, olRFC822, olRFC822_Redemption }

    public enum rdoTaskStatus { olTaskNotStarted, olTaskInProgress, olTaskComplete, olTaskWaiting, olTaskDeferred }
}
