/*
 * Helpers on Outlook appointments: one finds the organizer's address entry from the entry id
 * stored in the sent-representing property, one builds an AppointmentItemRecipientsInfo, and one
 * obtains a second reference to the same appointment through its PropertyAccessor's Parent.
 */
using System;
using caltevia.Common.Core;

namespace caltevia.Common.Outlook.Extensions
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    public static class AppointmentItemExtensions
    {
        public const string PR_SENT_REPRESENTING_ENTRYID = @"http://schemas.microsoft.com/mapi/proptag/0x00410102";
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Outlook.AddressEntry GetOrganizer(this Outlook._AppointmentItem appointmentItem)
        {
            using (var comHelper = new COMHelper())
            {
                // The check sits inside the using block, so the empty COMHelper is disposed as the
                // exception leaves.
                if (appointmentItem == null)
                {
                    throw new ArgumentNullException("appointmentItem");
                }

                var session = appointmentItem.Session;
                comHelper.Add(session);
                var propertyAccessor = appointmentItem.PropertyAccessor;
                comHelper.Add(propertyAccessor);
                string organizerEntryId = propertyAccessor.BinaryToString(propertyAccessor.GetProperty(PR_SENT_REPRESENTING_ENTRYID));
                // The returned AddressEntry is not added to comHelper, so the caller owns it and
                // must release it.
                return session.GetAddressEntryFromID(organizerEntryId);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static RecipientsInfo GetRecipientsInfo(this Outlook._AppointmentItem appointmentItem, bool resolveSmtpAddresses = false) {
            return new AppointmentItemRecipientsInfo(appointmentItem, resolveSmtpAddresses);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Microsoft.Office.Interop.Outlook._AppointmentItem GetNewComReference(this Outlook._AppointmentItem source) {
            using (var comHelper = new COMHelper())
            {
                var propertyAccessor = source.PropertyAccessor;
                comHelper.Add(propertyAccessor);
                // Only the accessor is registered with comHelper; the Parent, cast to
                // _AppointmentItem, is returned unregistered for the caller to manage.
                return (Outlook._AppointmentItem)propertyAccessor.Parent;
            }
        }
    }
}
