// Stand-in for the Outlook message store: one in-memory store behind the Outlook and Redemption stand-ins, and the API the host drives it with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace OfficeStandIns
{
    public sealed class Store : RDOStores, RDOStore
    {
        private static readonly object created = new object();
        private static Store current;

        internal readonly object Sync = new object();
        private readonly string entryID = NewID();
        private readonly Dictionary<string, StoreFolder> folders = new Dictionary<string, StoreFolder>();
        private readonly Dictionary<string, StoreItem> items = new Dictionary<string, StoreItem>();
        private readonly Dictionary<object, OutlookInspector> inspectors = new Dictionary<object, OutlookInspector>();
        private readonly StoreFolder root, inbox, calendar, tasks, deletedItems;
        private readonly OutlookApplication application;
        private MAPIFolder currentFolder;
        private object[] selection = new object[0];
        private OutlookInspector activeInspector;
        private readonly Handlers<Action<string, object>> added = new Handlers<Action<string, object>>();
        private readonly Handlers<Action<string, object>> changed = new Handlers<Action<string, object>>();
        private readonly Handlers<Action<MAPIFolder>> folderChanged = new Handlers<Action<MAPIFolder>>();
        private readonly Handlers<Action<Inspector, bool>> displayed = new Handlers<Action<Inspector, bool>>();

        private Store()
        {
            root = AddFolder(null, "Top of Information Store", "IPM.Note");
            inbox = AddFolder(root, "Inbox", "IPM.Note");
            calendar = AddFolder(root, "Calendar", "IPM.Appointment");
            tasks = AddFolder(root, "Tasks", "IPM.Task");
            deletedItems = AddFolder(root, "Deleted Items", "IPM.Note");
            currentFolder = inbox;
            application = new OutlookApplication(this);
        }

        public static Store Current
        {
            get
            {
                lock (created)
                {
                    return current ?? (current = new Store());
                }
            }
        }

        public Application Application
        {
            get { return application; }
        }

        public MAPIFolder Root
        {
            get { return root; }
        }

        public string UserAddress { get; set; } = "user@example.com";

        public MAPIFolder GetDefaultFolder(OlDefaultFolders f)
        {
            switch (f)
            {
                case OlDefaultFolders.olFolderInbox: return inbox;
                case OlDefaultFolders.olFolderCalendar: return calendar;
                case OlDefaultFolders.olFolderTasks: return tasks;
                case OlDefaultFolders.olFolderDeletedItems: return deletedItems;
            }
            // Only four default folders exist in this stub, so any other kind throws the not-found
            // error, where Outlook also returns folders such as Contacts or Outbox.
            throw NotFound();
        }

        public event Action<string, object> ItemAdded
        {
            add { added.Add(value); }
            remove { added.Remove(value); }
        }

        public event Action<string, object> ItemChanged
        {
            add { changed.Add(value); }
            remove { changed.Remove(value); }
        }

        public event Action<MAPIFolder> CurrentFolderChanged
        {
            add { folderChanged.Add(value); }
            remove { folderChanged.Remove(value); }
        }

        public event Action<Inspector, bool> DisplayRequested
        {
            add { displayed.Add(value); }
            remove { displayed.Remove(value); }
        }

        /// <summary>The message class of the items a folder holds: IPM.Note, IPM.Appointment or IPM.Task.</summary>
        public string FolderKind(MAPIFolder f)
        {
            return ((StoreFolder)f).Kind;
        }

        public void SetCurrentFolder(MAPIFolder f)
        {
            lock (Sync)
            {
                currentFolder = f;
            }
        }

        public void SetSelection(params object[] items)
        {
            lock (Sync)
            {
                selection = items;
            }
        }

        public Inspector OpenInspector(object item)
        {
            lock (Sync)
            {
                OutlookInspector inspector;
                if (!inspectors.TryGetValue(item, out inspector))
                {
                    inspector = new OutlookInspector(item);
                    inspectors.Add(item, inspector);
                }
                activeInspector = inspector;
                return inspector;
            }
        }

        public void CloseInspector(object item)
        {
            lock (Sync)
            {
                inspectors.Remove(item);
                activeInspector = inspectors.Values.LastOrDefault();
            }
        }

        public object CreateItem(MAPIFolder folder, string kind)
        {
            string messageClass = kind == "appointment" ? "IPM.Appointment" : kind == "task" ? "IPM.Task" : "IPM.Note";
            return StoreItem.Create(messageClass, (StoreFolder)folder, true);
        }

        internal MAPIFolder CurrentFolder
        {
            get { lock (Sync) return currentFolder; }
            set
            {
                SetCurrentFolder(value);
                folderChanged.Raise(h => h(value), true);
            }
        }

        internal object[] Selection
        {
            get { lock (Sync) return selection; }
        }

        internal Inspector ActiveInspector
        {
            get { lock (Sync) return activeInspector; }
        }

        internal void Display(StoreItem item, bool modal)
        {
            Inspector inspector = OpenInspector(item);
            displayed.Raise(h => h(inspector, modal), true);
        }

        internal StoreFolder AddFolder(StoreFolder parent, string name, string kind)
        {
            lock (Sync)
            {
                StoreFolder folder = new StoreFolder(parent, name, kind, NewID());
                folders.Add(folder.EntryID, folder);
                if (parent != null)
                    parent.Children.Add(folder);
                return folder;
            }
        }

        internal void MoveFolder(StoreFolder folder)
        {
            lock (Sync)
            {
                folder.ParentFolder.Children.Remove(folder);
                folder.ParentFolder = deletedItems;
                deletedItems.Children.Add(folder);
            }
        }

        internal StoreFolder FindFolder(string id)
        {
            lock (Sync)
            {
                StoreFolder folder;
                return folders.TryGetValue(id ?? "", out folder) ? folder : throw NotFound();
            }
        }

        internal StoreItem FindItem(string id)
        {
            lock (Sync)
            {
                StoreItem item;
                return items.TryGetValue(id ?? "", out item) ? item : throw NotFound();
            }
        }

        // The item enters the folder: its first save, or a move. Its EntryID is kept once given.
        internal void Put(StoreItem item, StoreFolder folder)
        {
            lock (Sync)
            {
                if (item.EntryID == null)
                    item.EntryID = NewID();
                else if (item.Folder != null)
                    item.Folder.Contents.Remove(item);
                items[item.EntryID] = item;
                item.Folder = folder;
                item.MsgFile = null;
                folder.Contents.Add(item);
            }
            added.Raise(h => h(folder.EntryID, item), false);
        }

        internal void Changed(StoreItem item)
        {
            changed.Raise(h => h(item.Folder.EntryID, item), false);
        }

        internal void Remove(StoreItem item)
        {
            lock (Sync)
            {
                if (item.EntryID != null)
                    items.Remove(item.EntryID);
                if (item.Folder != null)
                    item.Folder.Contents.Remove(item);
            }
        }

        // An Outlook delete moves the item to Deleted Items; deleting it there removes it.
        internal void Delete(StoreItem item)
        {
            if (item.EntryID == null)
                return;
            if (item.Folder == deletedItems)
                Remove(item);
            else
                Put(item, deletedItems);
        }

        internal static COMException NotFound()
        {
            return new COMException("The operation failed. An object could not be found.", unchecked((int)0x8004010F));
        }

        private static string NewID()
        {
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        string RDOStore.EntryID
        {
            get { return entryID; }
        }

        RDOFolder RDOStore.GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            return (StoreFolder)GetDefaultFolder((OlDefaultFolders)(int)FolderType);
        }

        /// <summary>
        /// This store is the only one and is also its own collection, which offers no indexing or
        /// count, unlike Redemption's RDOStores, which lists every store of the profile.
        /// </summary>
        RDOStore RDOStores.DefaultStore
        {
            get { return this; }
        }
    }

    // Event handlers with the SynchronizationContext of the thread that added them; a raise is queued to it, or run there and waited for.
    internal sealed class Handlers<T> where T : Delegate
    {
        private readonly List<KeyValuePair<T, SynchronizationContext>> list = new List<KeyValuePair<T, SynchronizationContext>>();

        public void Add(T handler)
        {
            lock (list)
                list.Add(new KeyValuePair<T, SynchronizationContext>(handler, SynchronizationContext.Current ?? new SynchronizationContext()));
        }

        public void Remove(T handler)
        {
            lock (list)
            {
                int i = list.FindLastIndex(p => p.Key.Equals(handler));
                if (i >= 0)
                    list.RemoveAt(i);
            }
        }

        public void Raise(Action<T> call, bool wait)
        {
            KeyValuePair<T, SynchronizationContext>[] copy;
            lock (list)
                copy = list.ToArray();
            foreach (var p in copy)
            {
                if (wait)
                    p.Value.Send(_ => call(p.Key), null);
                else
                    p.Value.Post(_ => call(p.Key), null);
            }
        }
    }
}
