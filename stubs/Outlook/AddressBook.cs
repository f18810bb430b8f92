/*
 * Stand-in for Outlook's address entries and recipients (Microsoft.Office.Interop.Outlook), kept
 * in memory. A recipient made from a text resolves to the session's entry of that name or address
 * and, failing that, to a one-off SMTP entry when the text is an e-mail address, as Outlook does;
 * one made from an entry id stands for that entry.
 */
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0,
        olOutlookContactAddressEntry = 10,
        olSmtpAddressEntry = 30
    }

    public class AddressEntry
    {
        internal AddressEntry(NameSpace session, string id, string name, string address, string type, OlAddressEntryUserType userType)
        {
            Session = session;
            ID = id;
            Name = name;
            Address = address;
            Type = type;
            AddressEntryUserType = userType;
            PropertyAccessor = new PropertyAccessor(this);
        }

        public NameSpace Session { get; }

        public string ID { get; }

        public string Name { get; }

        public string Address { get; }

        public string Type { get; }

        public OlAddressEntryUserType AddressEntryUserType { get; }

        public PropertyAccessor PropertyAccessor { get; }
    }

    public class Recipient
    {
        private readonly NameSpace session;
        private readonly string text;
        private AddressEntry entry;

        internal Recipient(NameSpace session, string text, AddressEntry entry)
        {
            this.session = session;
            this.text = text;
            this.entry = entry;
            PropertyAccessor = new PropertyAccessor(this);
        }

        public string Name
        {
            get { return AddressEntry.Name; }
        }

        public string Address
        {
            get { return AddressEntry.Address; }
        }

        public bool Resolved { get; private set; }

        public PropertyAccessor PropertyAccessor { get; }

        public AddressEntry AddressEntry
        {
            get { return Known() ?? new AddressEntry(session, null, text, text, "SMTP", OlAddressEntryUserType.olSmtpAddressEntry); }
        }

        public bool Resolve()
        {
            Resolved = Known() != null || text.Contains("@");
            return Resolved;
        }

        private AddressEntry Known()
        {
            return entry ?? (entry = session.FindAddressEntry(text));
        }
    }

    public class Recipients
    {
        private readonly NameSpace session;
        private readonly List<Recipient> recipients = new List<Recipient>();

        internal Recipients(NameSpace session)
        {
            this.session = session;
        }

        public int Count
        {
            get { return recipients.Count; }
        }

        /// <summary>
        /// Counts from 1, as Outlook's collections do.
        /// </summary>
        public Recipient this[int Index]
        {
            get { return recipients[Index - 1]; }
        }

        public Recipient Add(string Name)
        {
            var recipient = session.CreateRecipient(Name);
            recipients.Add(recipient);
            return recipient;
        }
    }
}
