/*
 * Stand-in for Outlook's MAPI session (NameSpace in Microsoft.Office.Interop.Outlook), kept in
 * memory. The Add methods stand for the mailbox the host holds: they store folders, items and
 * address entries, which the Get...FromID methods then find by their ids (without regard to case)
 * or answer with a COMException, as Outlook does for an unknown id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _NameSpace
    {
        MAPIFolder GetFolderFromID(string EntryIDFolder, string EntryIDStore);
    }

    public class NameSpace : _NameSpace
    {
        private const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);

        private readonly Dictionary<string, MAPIFolder> folders = new Dictionary<string, MAPIFolder>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> items = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, AddressEntry> addressEntries = new Dictionary<string, AddressEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Settable here so the host can choose the signed-in user; in Outlook CurrentUser is
        /// read-only and comes from the profile.
        /// </summary>
        public Recipient CurrentUser { get; set; }

        public MAPIFolder AddFolder(string entryID, string storeID)
        {
            var folder = new MAPIFolder(this, entryID, storeID);
            folders.Add(Key(entryID, storeID), folder);
            return folder;
        }

        public MailItem AddMailItem(MAPIFolder folder, string entryID)
        {
            return Store(folder, entryID, new MailItem(this, folder, entryID));
        }

        public AppointmentItem AddAppointmentItem(MAPIFolder folder, string entryID)
        {
            return Store(folder, entryID, new AppointmentItem(this, folder, entryID));
        }

        public ContactItem AddContactItem(MAPIFolder folder, string entryID)
        {
            return Store(folder, entryID, new ContactItem(this, folder, entryID));
        }

        public AddressEntry AddAddressEntry(string id, string name, string address, string type, OlAddressEntryUserType userType)
        {
            var entry = new AddressEntry(this, id, name, address, type, userType);
            addressEntries.Add(id, entry);
            return entry;
        }

        /// <summary>
        /// Items are stored under their id joined with their folder's store id, so a call without
        /// the store id throws a COMException here. In Outlook, EntryIDStore is optional and the
        /// item can still be found without it.
        /// </summary>
        public object GetItemFromID(string EntryIDItem, string EntryIDStore)
        {
            return Find(items, Key(EntryIDItem, EntryIDStore));
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, string EntryIDStore)
        {
            return Find(folders, Key(EntryIDFolder, EntryIDStore));
        }

        public AddressEntry GetAddressEntryFromID(string ID)
        {
            return Find(addressEntries, ID);
        }

        public Recipient GetRecipientFromID(string EntryID)
        {
            return new Recipient(this, EntryID, GetAddressEntryFromID(EntryID));
        }

        public Recipient CreateRecipient(string RecipientName)
        {
            return new Recipient(this, RecipientName, null);
        }

        /// <summary>
        /// The stored entry whose name or address is the given text, or null.
        /// </summary>
        internal AddressEntry FindAddressEntry(string text)
        {
            return addressEntries.Values.FirstOrDefault(e => string.Equals(e.Address, text, StringComparison.OrdinalIgnoreCase) || string.Equals(e.Name, text, StringComparison.OrdinalIgnoreCase));
        }

        private T Store<T>(MAPIFolder folder, string entryID, T item)
        {
            items.Add(Key(entryID, folder.StoreID), item);
            return item;
        }

        private static string Key(string entryID, string storeID)
        {
            return entryID + "|" + storeID;
        }

        private static T Find<T>(Dictionary<string, T> store, string key)
        {
            T found;
            if (key == null || !store.TryGetValue(key, out found))
            {
                throw new COMException("The operation failed. An object could not be found.", MAPI_E_NOT_FOUND);
            }

            return found;
        }
    }
}
