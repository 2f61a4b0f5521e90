// Stand-in for Outlook and Redemption folders: one folder of the in-memory store, seen as MAPIFolder and RDOFolder, with its folder and item collections.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace OfficeStandIns
{
    internal sealed class StoreFolder : Folder, RDOFolder
    {
        internal readonly List<StoreFolder> Children = new List<StoreFolder>();
        internal readonly List<StoreItem> Contents = new List<StoreItem>();
        internal readonly string Kind;
        internal StoreFolder ParentFolder;
        private readonly FolderList folders;
        private readonly ItemList items;

        public StoreFolder(StoreFolder parent, string name, string kind, string entryID)
        {
            ParentFolder = parent;
            Name = name;
            Kind = kind;
            EntryID = entryID;
            folders = new FolderList(this);
            items = new ItemList(this, Contents);
        }

        public string Name { get; }

        public string EntryID { get; }

        public string FolderPath
        {
            get { return ParentFolder == null ? "\\\\" + Name : ParentFolder.FolderPath + "\\" + Name; }
        }

        public object Parent
        {
            get { return (object)ParentFolder ?? Store.Current.Application.Session; }
        }

        public RDOItems HiddenItems
        {
            // Each call gives a new empty list, so it always counts zero, whereas Redemption's
            // HiddenItems reads the folder's associated messages.
            get { return new ItemList(null, new List<StoreItem>()); }
        }

        public void Delete()
        {
            Store.Current.MoveFolder(this);
        }

        Folders MAPIFolder.Folders
        {
            get { return folders; }
        }

        RDOFolders RDOFolder.Folders
        {
            get { return folders; }
        }

        Items MAPIFolder.Items
        {
            get { return items; }
        }

        RDOItems RDOFolder.Items
        {
            get { return items; }
        }
    }

    // Sub-folders, 1-based. By name, a miss throws in Outlook and gives null in Redemption.
    internal sealed class FolderList : Folders, RDOFolders
    {
        private readonly StoreFolder owner;

        public FolderList(StoreFolder owner)
        {
            this.owner = owner;
        }

        public int Count
        {
            get { lock (Store.Current.Sync) return owner.Children.Count; }
        }

        MAPIFolder Folders.this[object Index]
        {
            get { return Find(Index) ?? throw Store.NotFound(); }
        }

        RDOFolder RDOFolders.this[object Index]
        {
            get { return Find(Index); }
        }

        MAPIFolder Folders.Add(string Name, object Type)
        {
            // Type is ignored here, so the new folder always holds the parent's kind of item,
            // whereas Outlook makes a folder of the given type.
            return Store.Current.AddFolder(owner, Name, owner.Kind);
        }

        RDOFolder RDOFolders.Add(string Name, object Type)
        {
            // Type is ignored here as well, so the new folder always takes the parent's kind,
            // unlike Redemption, which honours the requested folder type.
            return Store.Current.AddFolder(owner, Name, owner.Kind);
        }

        public IEnumerator GetEnumerator()
        {
            lock (Store.Current.Sync)
                return owner.Children.ToArray().GetEnumerator();
        }

        private StoreFolder Find(object index)
        {
            lock (Store.Current.Sync)
            {
                string name = index as string;
                if (name != null)
                    return owner.Children.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                int i = Convert.ToInt32(index);
                return i >= 1 && i <= owner.Children.Count ? owner.Children[i - 1] : null;
            }
        }
    }

    // Items of a folder, 1-based. Hidden items are a list of their own that nothing is saved into.
    internal sealed class ItemList : Items, RDOItems
    {
        private readonly StoreFolder folder;
        private readonly List<StoreItem> list;

        public ItemList(StoreFolder folder, List<StoreItem> list)
        {
            this.folder = folder;
            this.list = list;
        }

        public int Count
        {
            get { lock (Store.Current.Sync) return list.Count; }
        }

        public object this[object Index]
        {
            get { return At(Convert.ToInt32(Index)); }
        }

        public RDOMail Add(object Type = null)
        {
            string messageClass = Type as string;
            if (Type is rdoItemType)
                messageClass = (rdoItemType)Type == rdoItemType.olAppointmentItem ? "IPM.Appointment" : "IPM.Task";
            return StoreItem.Create(messageClass ?? folder?.Kind ?? "IPM.Note", folder, true);
        }

        public void Remove(int Index)
        {
            Store.Current.Remove(At(Index));
        }

        public IEnumerator GetEnumerator()
        {
            lock (Store.Current.Sync)
                return list.ToArray().GetEnumerator();
        }

        private StoreItem At(int index)
        {
            lock (Store.Current.Sync)
            {
                if (index < 1 || index > list.Count)
                    throw Store.NotFound();
                return list[index - 1];
            }
        }
    }
}
