// Stand-in for a Redemption session: reaches the in-memory store through MAPIOBJECT, and opens message files without it.
using System.Runtime.InteropServices;
using Redemption;

namespace OfficeStandIns
{
    internal sealed class Session : RDOSession
    {
        private Store store;

        public object MAPIOBJECT
        {
            get { return store; }
            // Takes only the in-memory Store, so anything else throws InvalidCastException;
            // Redemption takes the MAPI session from Outlook's Namespace.MAPIOBJECT.
            set { store = (Store)value; }
        }

        public RDOStores Stores
        {
            get { return LoggedOn; }
        }

        public RDOFolder GetFolderFromID(string EntryID, object EntryIDStore = null, object Flags = null)
        {
            return LoggedOn.FindFolder(EntryID);
        }

        public RDOMail GetMessageFromID(string EntryID, object EntryIDStore = null, object Flags = null)
        {
            return LoggedOn.FindItem(EntryID);
        }

        public RDOMail GetMessageFromMsgFile(string FileName, bool CreateNew = false)
        {
            StoreItem item = StoreItem.Create("IPM.Note", null, false);
            item.MsgFile = FileName;
            if (!CreateNew)
                MessageFile.Read(item, FileName);
            return item;
        }

        public RDOMail CreateMessageFromMsgFile(string FileName, object MessageClass = null, object FileFormat = null)
        {
            StoreItem item = StoreItem.Create(MessageClass as string ?? "IPM.Note", null, false);
            item.MsgFile = FileName;
            return item;
        }

        private Store LoggedOn
        {
            get { return store ?? throw new COMException("The session is not logged on."); }
        }
    }
}
