// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the interfaces and enums the add-in and the host use.
using System;
using System.Collections;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIns
{
    // What Outlook's item interfaces have in common, so that the host can list, edit, move and delete any item.
    public interface OutlookItem
    {
        string EntryID { get; }
        string Subject { get; set; }
        string Body { get; set; }
        void Display(object Modal = null);
        void Save();
        void Delete();
        object Move(MAPIFolder DestFldr);
    }
}

namespace Microsoft.Office.Interop.Outlook
{
    using OfficeStandIns;

    public interface _Application
    {
        NameSpace GetNamespace(string Type);
        NameSpace Session { get; }
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        object CreateItem(OlItemType ItemType);
    }

    public interface Application : _Application
    {
    }

    public interface _NameSpace
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null);
        object GetItemFromID(string EntryIDItem, object EntryIDStore = null);
        object MAPIOBJECT { get; }
    }

    public interface NameSpace : _NameSpace
    {
    }

    public interface MAPIFolder
    {
        string Name { get; }
        string EntryID { get; }
        string FolderPath { get; }
        object Parent { get; }
        Folders Folders { get; }
        Items Items { get; }
        void Delete();
    }

    public interface Folder : MAPIFolder
    {
    }

    public interface Folders : IEnumerable
    {
        int Count { get; }
        MAPIFolder this[object Index] { get; }
        MAPIFolder Add(string Name, object Type = null);
    }

    public interface Items : IEnumerable
    {
        int Count { get; }
        /// <summary>
        /// Items here offers only Count and an indexer, whereas Outlook's Items also has members
        /// such as Add, Find, Restrict and Sort.
        /// </summary>
        object this[object Index] { get; }
    }

    public interface Selection : IEnumerable
    {
    }

    public interface _Explorer
    {
        object CurrentView { get; }
        MAPIFolder CurrentFolder { get; set; }
        Selection Selection { get; }
    }

    public interface Explorer : _Explorer
    {
    }

    public interface View
    {
        void Reset();
        void Apply();
    }

    public interface Inspector
    {
        object CurrentItem { get; }
    }

    public interface Account
    {
        string SmtpAddress { get; }
    }

    public interface Attachment
    {
    }

    public interface Attachments
    {
        Attachment Add(object Source, object Type, object Position, object DisplayName);
    }

    /// <summary>
    /// Here every item interface extends OutlookItem, while in Outlook's interop the item
    /// interfaces share no such base interface.
    /// </summary>
    public interface _MailItem : OutlookItem
    {
        string HTMLBody { get; set; }
        Attachments Attachments { get; }
        void SaveAs(string Path, object Type = null);
    }

    public interface MailItem : _MailItem
    {
    }

    public interface AppointmentItem : OutlookItem
    {
        DateTime Start { get; set; }
        DateTime End { get; set; }
        DateTime StartUTC { get; }
        string GlobalAppointmentID { get; }
        string RequiredAttendees { get; }
        Account SendUsingAccount { get; }
        string Organizer { get; }
    }

    public interface TaskItem : OutlookItem
    {
        DateTime StartDate { get; set; }
        DateTime DueDate { get; set; }
    }

    public interface DocumentItem : OutlookItem
    {
    }

    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderInbox = 6, olFolderCalendar = 9, olFolderTasks = 13 }

    public enum OlItemType { olMailItem = 0 }

    public enum OlImportance { olImportanceLow = 0, olImportanceNormal = 1, olImportanceHigh = 2 }

    public enum OlSaveAsType { olMSG = 3, olMSGUnicode = 9 }

    public enum OlMailRecipientType { olTo = 1 }

    public enum OlMeetingRecipientType { olRequired = 1 }
}
