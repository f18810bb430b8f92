/*
 * Captures an address entry's details as plain values, so callers can use them without holding the
 * COM object. It is built from a recipient, whose own fields and MAPI properties fill it, or with
 * FromOutlookAddressEntry, which reads the name, address and type fields from the entry, optionally
 * resolves an SMTP address, and fills the remaining properties with fixed values.
 */
using System;
using System.Net.Mail;
using caltevia.Common.Core;
using caltevia.Common.Outlook.Extensions;
using Microsoft.Office.Interop.Outlook;

namespace caltevia.Common.Outlook.AddressEntries
{
    /// <summary>
    /// Represents information known about a specific recipeint.
    /// </summary>
    public class RecipientInfo
    {
        /// <summary>
        /// The smtp address if it was obtained.
        /// </summary>
        public MailAddress SmtpAddress { get; private set; }

        /// <summary>
        /// The name of the recipient
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// True if this recipient has the configuration address
        /// as the organizer field in the addressEntry.
        /// </summary>
        public Boolean IsOrganizer { get; private set; }

        /// <summary>
        /// True if the address is deleted on the inspector while it is open.
        /// </summary>
        public Boolean IsDeletedOnCurrentException { get; private set; }

        /// <summary>
        /// True, if the originating recipient is marked as sendable.
        /// </summary>
        public Boolean IsSendable { get; private set; }

        /// <summary>
        /// True, if the originating recipient was resolved
        /// </summary>
        public Boolean IsResolved { get; private set; }

        /// <summary>
        /// Returns true if this Recipient has already been
        /// submitted over SMTP.
        /// </summary>
        public Boolean HasAlreadyBeenSubmitted { get; private set; }

        /// <summary>
        /// The original address of the recipient as supplied by outlook
        /// unchanged.
        /// </summary>
        public String OriginalAddress { get; private set; }

        /// <summary>
        /// The type of address type of the outlook originating address entry.
        /// </summary>
        public AddressEntryType OriginalAddressEntryType { get; private set; }

        /// <summary>
        /// The original address entry type as a raw string; for AddressEntryType.Other.
        /// </summary>
        public String OriginalAddressEntryTypeRaw { get; private set; }

        /// <summary>
        /// The original address entry user type.
        /// </summary>
        public OlAddressEntryUserType OriginalAddressEntryUserType { get; private set; }

        /// <summary>
        /// The recipient type of this outlook recipient (CC, To, BCC, etc).
        /// </summary>
        public RecipientType RecipientType { get; private set; }

        /// <summary>
        /// The original address entry object type.
        /// </summary>
        public AddressEntryObjectType AddressEntryObjectType { get; private set; }
        
        /// <summary>
        /// Private so instances come only from the recipient constructor and the factory below.
        /// </summary>
        private RecipientInfo()
        {
        }

        /// <summary>
        /// Reads the recipient's own fields and MAPI properties, and the type fields of its address
        /// entry; the SMTP address is resolved only when getSmtpAddress is true.
        /// </summary>
        internal RecipientInfo(Recipient recipient, Boolean getSmtpAddress)
        {
            using (COMHelper helper = new COMHelper())
            {
                AddressEntry entry = recipient.AddressEntry;
                helper.Add(entry);

                if (getSmtpAddress)
                {
                    SmtpAddress = entry.GetSmtpAddress();
                }

                Name = recipient.Name;
                OriginalAddress = recipient.Address;
                IsResolved = recipient.Resolved;
                RecipientFlags flags = recipient.GetRecipientFlags();
                IsSendable = (flags & RecipientFlags.Sendable) == RecipientFlags.Sendable;
                IsOrganizer = (flags & RecipientFlags.Organizer) == RecipientFlags.Organizer;
                IsDeletedOnCurrentException = (flags & RecipientFlags.ExceptionalDeleted) == RecipientFlags.ExceptionalDeleted;
                RecipientType = recipient.GetRecipientType();
                HasAlreadyBeenSubmitted = recipient.GetHasBeenSubmitted();
                OriginalAddressEntryType = entry.GetAddressEntryType();
                OriginalAddressEntryTypeRaw = entry.Type;
                OriginalAddressEntryUserType = entry.AddressEntryUserType;
                AddressEntryObjectType = entry.GetAddressEntryObjectType();
            }
        }

        /// <summary>
        /// Resolving the SMTP address is optional, so callers that need only name and type fields
        /// can skip that lookup by leaving getSmtpAddress false.
        /// </summary>
        internal static RecipientInfo FromOutlookAddressEntry(AddressEntry entry, Boolean getSmtpAddress = false)
        {
            RecipientInfo info = new RecipientInfo();
            using (COMHelper helper = new COMHelper())
            {
                PropertyAccessor accessor = entry.PropertyAccessor;
                helper.Add(accessor);

                if (getSmtpAddress)
                {
                    // Left null when getSmtpAddress is false, so a null SmtpAddress does not mean
                    // the entry lacks an SMTP address.
                    info.SmtpAddress = entry.GetSmtpAddress();
                }

                info.OriginalAddress = entry.Address;
                info.Name = entry.Name;
                // OriginalAddressEntryTypeRaw keeps the entry's Type string next to the parsed
                // value, so types mapped to AddressEntryType.Other can still be told apart.
                info.OriginalAddressEntryType = entry.GetAddressEntryType();
                info.OriginalAddressEntryTypeRaw = entry.Type;
                info.OriginalAddressEntryUserType = entry.AddressEntryUserType;
                // These values are fixed for every entry rather than read from it: default object
                // type, organizer and resolved set to true, recipient type To, and not yet
                // submitted. IsSendable and IsDeletedOnCurrentException are never assigned, so
                // they stay false.
                info.AddressEntryObjectType = AddressEntryObjectType.Default;
                info.IsOrganizer = true;
                info.IsResolved = true;
                info.RecipientType = RecipientType.To;
                info.HasAlreadyBeenSubmitted = false;
            }
            return info;
        }
    }
}
