// Stand-in for the Outlook application, its MAPI namespace, the explorer with its view and selection, and inspectors, over the in-memory store.
using System.Collections;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIns
{
    internal sealed class OutlookApplication : Application
    {
        private readonly Store store;
        private readonly OutlookNameSpace session;
        private readonly OutlookExplorer explorer;

        public OutlookApplication(Store store)
        {
            this.store = store;
            session = new OutlookNameSpace(store);
            explorer = new OutlookExplorer(store);
        }

        public NameSpace Session
        {
            get { return session; }
        }

        public NameSpace GetNamespace(string Type)
        {
            return session;
        }

        public Explorer ActiveExplorer()
        {
            return explorer;
        }

        public Inspector ActiveInspector()
        {
            return store.ActiveInspector;
        }

        public object CreateItem(OlItemType ItemType)
        {
            // Every item type gives a new message of class IPM.Note here, whereas Outlook creates
            // an item of the type requested.
            return StoreItem.Create("IPM.Note", null, true);
        }
    }

    internal sealed class OutlookNameSpace : NameSpace
    {
        private readonly Store store;

        public OutlookNameSpace(Store store)
        {
            this.store = store;
        }

        // The token an RDOSession's MAPIOBJECT takes to reach this store.
        public object MAPIOBJECT
        {
            get { return store; }
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return store.GetDefaultFolder(FolderType);
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null)
        {
            // EntryIDStore is ignored and the one in-memory store is searched, whereas Outlook
            // uses it to pick the store that holds the folder.
            return store.FindFolder(EntryIDFolder);
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            return store.FindItem(EntryIDItem);
        }
    }

    internal sealed class OutlookExplorer : Explorer, View, Selection
    {
        private readonly Store store;

        public OutlookExplorer(Store store)
        {
            this.store = store;
        }

        public MAPIFolder CurrentFolder
        {
            get { return store.CurrentFolder; }
            set { store.CurrentFolder = value; }
        }

        public object CurrentView
        {
            get { return this; }
        }

        public Selection Selection
        {
            get { return this; }
        }

        public IEnumerator GetEnumerator()
        {
            return store.Selection.GetEnumerator();
        }

        /// <summary>
        /// Reset and Apply do nothing here; in Outlook, they restore the view's default settings
        /// and apply changes made to the view.
        /// </summary>
        public void Reset()
        {
        }

        public void Apply()
        {
        }
    }

    internal sealed class OutlookInspector : Inspector
    {
        public OutlookInspector(object item)
        {
            CurrentItem = item;
        }

        public object CurrentItem { get; }
    }
}
