// Stand-in for Outlook and Redemption items: one item of the in-memory store (mail, appointment, task, document), seen through both object models.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace OfficeStandIns
{
    internal abstract class StoreItem : RDOMail
    {
        internal StoreFolder Folder;
        internal string MsgFile;
        internal readonly RecipientList RecipientList = new RecipientList();
        internal readonly List<FileAttachment> AttachmentList = new List<FileAttachment>();

        // A new item for the folder (or none); items created in the store are sent by its user.
        internal static StoreItem Create(string messageClass, StoreFolder folder, bool byUser)
        {
            StoreItem item;
            if (messageClass.StartsWith("IPM.Appointment"))
                item = new Appointment();
            else if (messageClass.StartsWith("IPM.Task"))
                item = new TaskEntry();
            else if (messageClass.StartsWith("IPM.Document"))
                item = new Document();
            else
                item = new MailMessage();
            item.Folder = folder;
            if (byUser)
                item.SenderName = item.SenderEmailAddress = Store.Current.UserAddress;
            return item;
        }

        public string EntryID { get; internal set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public string HTMLBody { get; set; }

        public string Categories { get; set; }

        public string SentOnBehalfOfName { get; set; }

        public string SenderEmailAddress { get; internal set; }

        public string SenderName { get; internal set; }

        public bool UnRead { get; set; }

        public DateTime SentOn { get; set; }

        public DateTime ReceivedTime { get; set; }

        public RDOFolder Parent
        {
            get { return Folder; }
        }

        public RDOAddressEntry Sender
        {
            get { return SenderEmailAddress == null ? null : new AddressEntry(SenderEmailAddress); }
        }

        // Only ever set to null, which clears them.
        public RDORecipients Recipients
        {
            get { return RecipientList; }
            set { RecipientList.Clear(); }
        }

        public void Save()
        {
            if (EntryID != null)
                Store.Current.Changed(this);
            else if (Folder != null)
                Store.Current.Put(this, Folder);
            else if (MsgFile != null)
                MessageFile.Write(this, MsgFile);
        }

        public void Delete()
        {
            Store.Current.Delete(this);
        }

        public void Delete(object DeleteFlags = null)
        {
            Store.Current.Remove(this);
        }

        public object Move(MAPIFolder DestFldr)
        {
            Store.Current.Put(this, (StoreFolder)DestFldr);
            return this;
        }

        public RDOMail Move(RDOFolder DestFolder)
        {
            Store.Current.Put(this, (StoreFolder)DestFolder);
            return this;
        }

        public void SaveAs(string Path, object Type = null)
        {
            MessageFile.Write(this, Path);
        }

        public void Import(string Path, object Type = null)
        {
            MessageFile.Read(this, Path);
        }

        public void Display(object Modal = null)
        {
            Store.Current.Display(this, Modal is bool && (bool)Modal);
        }
    }

    internal sealed class MailMessage : StoreItem, MailItem
    {
        public Attachments Attachments
        {
            get { return new AttachmentAdder(this); }
        }
    }

    internal sealed class Appointment : StoreItem, AppointmentItem, RDOAppointmentItem
    {
        private DateTime startUtc, endUtc;

        public Appointment()
        {
            startUtc = DateTime.UtcNow.Date.AddHours(DateTime.UtcNow.Hour + 1);
            endUtc = startUtc.AddMinutes(30);
            GlobalAppointmentID = Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        public DateTime Start
        {
            get { return startUtc.ToLocalTime(); }
            set { startUtc = value.ToUniversalTime(); }
        }

        public DateTime End
        {
            get { return endUtc.ToLocalTime(); }
            set { endUtc = value.ToUniversalTime(); }
        }

        public DateTime StartUTC
        {
            get { return startUtc; }
            set { startUtc = DateTime.SpecifyKind(value, DateTimeKind.Utc); }
        }

        public DateTime EndUTC
        {
            get { return endUtc; }
            set { endUtc = DateTime.SpecifyKind(value, DateTimeKind.Utc); }
        }

        public bool AllDayEvent { get; set; }

        public bool ReminderSet { get; set; } = true;

        public int ReminderMinutesBeforeStart { get; set; } = 15;

        public string Location { get; set; }

        public string GlobalAppointmentID { get; }

        // The required attendees with their addresses, "; "-joined.
        public string RequiredAttendees
        {
            // Outlook lists only the attendees' display names here, but this stub adds each
            // address in angle brackets, or gives the address alone when the name equals it.
            get { return string.Join("; ", RecipientList.Items.Where(r => r.Type == 1).Select(r => r.Name == r.Address ? r.Address : r.Name + " <" + r.Address + ">")); }
        }

        public Account SendUsingAccount
        {
            get { return new AddressEntry(Store.Current.UserAddress); }
        }

        public string Organizer
        {
            get { return SenderName; }
        }
    }

    internal sealed class TaskEntry : StoreItem, TaskItem, RDOTaskItem
    {
        private static readonly DateTime None = new DateTime(4501, 1, 1);

        public DateTime StartDate { get; set; } = None;

        public DateTime DueDate { get; set; } = None;

        public DateTime DateCompleted { get; set; } = None;

        public DateTime ReminderTime { get; set; } = None;

        public int ActualWork { get; set; }

        public int Importance { get; set; } = (int)OlImportance.olImportanceNormal;

        public int PercentComplete { get; set; }

        public rdoTaskStatus Status { get; set; }

        public bool ReminderSet { get; set; }
    }

    internal sealed class Document : StoreItem, DocumentItem, RDODocumentItem
    {
        public DateTime LastSaveDateTime { get; set; }

        public DateTime CreateDateTime { get; set; }

        public void SetDocument(string Path)
        {
            Subject = System.IO.Path.GetFileName(Path);
            AttachmentList.Clear();
            AttachmentList.Add(new FileAttachment(Subject, File.ReadAllBytes(Path)));
        }
    }

    internal sealed class FileAttachment : Attachment
    {
        public readonly string Name;
        public readonly byte[] Data;

        public FileAttachment(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }
    }

    internal sealed class AttachmentAdder : Attachments
    {
        private readonly StoreItem item;

        public AttachmentAdder(StoreItem item)
        {
            this.item = item;
        }

        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            // Only a file path works as Source, since another object throws InvalidCastException,
            // and Type and Position are ignored; Outlook can also attach an Outlook item.
            string path = (string)Source;
            FileAttachment attachment = new FileAttachment(DisplayName as string ?? Path.GetFileName(path), File.ReadAllBytes(path));
            item.AttachmentList.Add(attachment);
            return attachment;
        }
    }

    // The sender's address entry, also the account an appointment is sent with.
    internal sealed class AddressEntry : RDOAddressEntry, Account
    {
        public AddressEntry(string address)
        {
            Address = address;
        }

        public string Address { get; }

        public string SMTPAddress
        {
            get { return Address; }
        }

        public string SmtpAddress
        {
            get { return Address; }
        }
    }

    internal sealed class Recipient : RDORecipient
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public int Type { get; set; }

        public int MeetingResponseStatus { get; set; }
    }

    internal sealed class RecipientList : RDORecipients
    {
        private readonly List<Recipient> list = new List<Recipient>();

        public int Count
        {
            get { lock (list) return list.Count; }
        }

        internal Recipient[] Items
        {
            get { lock (list) return list.ToArray(); }
        }

        public RDORecipient AddEx(string Name, string Address, string AddressType, object Type = null)
        {
            Recipient recipient = new Recipient { Name = Name, Address = Address, Type = Type == null ? 1 : Convert.ToInt32(Type) };
            lock (list)
                list.Add(recipient);
            return recipient;
        }

        internal void Clear()
        {
            lock (list)
                list.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }
}
