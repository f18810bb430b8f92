/*
 * Extension methods on Outlook address entries: SMTP resolution is forwarded to
 * AddressEntryResolver, the Type string is mapped onto AddressEntryType, and an integer MAPI
 * property (the extended display type, else the plain one) is mapped onto AddressEntryObjectType by
 * inspecting its two lowest bytes.
 */
using System;
using System.Net.Mail;
using caltevia.Common.Core;
using caltevia.Common.Core.Logging;
using caltevia.Common.Outlook.AddressEntries;
using caltevia.Common.Outlook.Helper;

namespace caltevia.Common.Outlook.Extensions
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    public static class AddressEntryExtensions
    {
        private static readonly ILogWrapper Log = LogProvider.Current;

        /// <summary>
        /// Resolves the SMTP address for this address entry.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MailAddress GetSmtpAddress(this Outlook.AddressEntry addressEntry)
        {
            // Returns null whenever the resolver finds no usable address containing '@'.
            return AddressEntryResolver.ResolveToSmtpAddress(addressEntry);
        }

        /// <summary>
        /// Gets the 'Type' of this address entry.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static AddressEntryType GetAddressEntryType(this Outlook.AddressEntry addressEntry)
        {
            // Matching is case-insensitive through ToUpperInvariant, so "smtp" and "SMTP" both
            // give Smtp; any unlisted type ends as Other.
            switch (addressEntry.Type.ToUpperInvariant()) {
                case "EX": return AddressEntryType.Exchange;
                case "SMTP": return AddressEntryType.Smtp;
                case "X400": return AddressEntryType.X400;
                case "X500": return AddressEntryType.X500;
                default: return AddressEntryType.Other;
            }
        }

        /// <summary>
        /// Gets the object type of this address entry.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static AddressEntryObjectType GetAddressEntryObjectType(this Outlook.AddressEntry addressEntry)
        {
            using (var comHelper = new COMHelper())
            {
                try
                {
                    ulong val = 0uL;
                    var propertyAccessor = addressEntry.PropertyAccessor;
                    comHelper.Add(propertyAccessor);

                    // The extended display type holds room, equipment and security-list values and
                    // the remote type in its second byte; entries without it fall back to the plain
                    // display type. A property that cannot be read yields Unknown without logging;
                    // exceptions thrown elsewhere in the block are logged and also end as Unknown.
                    if (!propertyAccessor.TryGetProperty("http://schemas.microsoft.com/mapi/proptag/0x39050003", out val)
                        && !propertyAccessor.TryGetProperty("http://schemas.microsoft.com/mapi/proptag/0x39000003", out val))
                    {
                        return AddressEntryObjectType.Unknown;
                    }

                    // Only the two lowest bytes are checked, and each kind matches if either byte
                    // equals its value; for 0x0301 both 1 and 3 appear, so the earlier
                    // DynamicDistributionList test wins over DistributionList.
                    ulong lowByte = val & 0xFFuL;
                    ulong secondByte = (val & 0xFF00uL) >> 8;
                    if (lowByte == 3 || secondByte == 3)
                    {
                        return AddressEntryObjectType.DynamicDistributionList;
                    }

                    if (lowByte == 1 || secondByte == 1)
                    {
                        return AddressEntryObjectType.DistributionList;
                    }

                    if (lowByte == 8 || secondByte == 8)
                    {
                        return AddressEntryObjectType.Equipment;
                    }

                    if (lowByte == 7 || secondByte == 7)
                    {
                        return AddressEntryObjectType.RoomResource;
                    }

                    if (lowByte == 9 || secondByte == 9)
                    {
                        return AddressEntryObjectType.SecurityDistributionList;
                    }

                    // Checked last, so a zero byte gives Default only when no other listed value
                    // appears in either byte; 0x0600 has a low byte of 0 and gives Default, while
                    // 0x0506 matches nothing and ends as Unknown.
                    if (lowByte == 0L || secondByte == 0L)
                    {
                        return AddressEntryObjectType.Default;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not resolve Recipient KnowledgeItemType. See exception for more detail.", ex);
                }

                return AddressEntryObjectType.Unknown;
            }
        }
    }
}
