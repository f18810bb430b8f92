/*
 * Reads the address and MAPI properties of a message recipient. The address lookup delegates to
 * the recipient's address entry. The flag, type and submitted readers each fetch one property
 * through the recipient's property accessor (an integer, or for submitted a boolean taken as the
 * top bit), treat any failure as the value 0, and then test bits of that value against enum masks.
 * A COMHelper in each method holds the intermediate COM objects, so only plain values reach the
 * caller.
 */
namespace caltevia.Common.Outlook.Extensions
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Net.Mail;
    using System.Runtime.CompilerServices;
    using caltevia.Common.Core;
    using outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Provide a set of <c>static</c> (<c>Shared</c> in Visual
    /// Basic) methods for the <see cref="outlook.Recipient"/> type.
    /// </summary>
    public static class RecipientExtensions
    {
        /// <summary>
        /// Gets the SMTP address of the specified recipient.
        /// </summary>
        /// <param name="recipient">
        /// The recipient to return the SMTP address of as an instance of
        /// <see cref="MailAddress"/>. The recipient must be representing
        /// a valid SMTP address or a non Thunderbird MAPILAB address entry,
        /// otherwise the return value of the method is undefined.
        /// </param>
        /// <returns>
        /// The SMTP address as an instance of <see cref="MailAddress"/>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MailAddress GetSmtpAddress(this outlook.Recipient recipient)
        {
            using (var comHelper = new COMHelper())
            {
                var addressEntry = recipient.AddressEntry;
                // The address entry is registered so it is handled when the using block ends; only
                // the MailAddress built from it is returned.
                comHelper.Add(addressEntry);
                return addressEntry.GetSmtpAddress();
            }
        }

        /// <summary>
        /// Gets the recipient flags of the recipient as an instance
        /// of type <see cref="RecipientFlags"/>.
        /// </summary>
        /// <param name="recipient">
        /// The source instance of <see cref="outlook.Recipient"/> to
        /// read the recipient flags from.
        /// </param>
        /// <returns>
        /// The recipient flags of the recipient.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerNonUserCode]
        public static RecipientFlags GetRecipientFlags(this outlook.Recipient recipient)
        {
            using (var comHelper = new COMHelper())
            {
                // Starting at 0 means a missing property or a failed read leaves no bits set,
                // which yields RecipientFlags.None.
                long result = 0;
                try
                {
                    var propertyAccessor = recipient.PropertyAccessor;
                    comHelper.Add(propertyAccessor);

                    // http://msdn.microsoft.com/en-us/library/
                    // dd339031%28v=EXCHG.80%29.aspx
                    result = (int)propertyAccessor.GetProperty(
                        "http://schemas.microsoft.com/mapi/proptag/0x5FFD0003");
                }
                catch (Exception)
                {
                    // No-op
                }

                var recipientFlags = RecipientFlags.None;
                // Each flag is copied only if all of its mask bits are set in the raw value. Bits
                // that match none of the five flags are dropped, so the result holds at most these
                // five.
                if ((result & (long)RecipientFlags.Sendable) == (long)RecipientFlags.Sendable)
                {
                    recipientFlags |= RecipientFlags.Sendable;
                }

                if ((result & (long)RecipientFlags.Organizer) == (long)RecipientFlags.Organizer)
                {
                    recipientFlags |= RecipientFlags.Organizer;
                }

                if ((result & (long)RecipientFlags.ExceptionalResponse) == (long)RecipientFlags.ExceptionalResponse)
                {
                    recipientFlags |= RecipientFlags.ExceptionalResponse;
                }

                if ((result & (long)RecipientFlags.ExceptionalDeleted) == (long)RecipientFlags.ExceptionalDeleted)
                {
                    recipientFlags |= RecipientFlags.ExceptionalDeleted;
                }

                if ((result & (long)RecipientFlags.OriginalAttendee) == (long)RecipientFlags.OriginalAttendee)
                {
                    recipientFlags |= RecipientFlags.OriginalAttendee;
                }

                return recipientFlags;
            }
        }

        /// <summary>
        /// Gets the recipient type of the specified recipient as an
        /// instance of <see cref="RecipientType"/>.
        /// </summary>
        /// <param name="recipient">
        /// The source instance of <see cref="outlook.Recipient"/> to
        /// read the recipient flags from.
        /// </param>
        /// <returns>
        /// The recipient type of the recipient.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerNonUserCode]
        public static RecipientType GetRecipientType(this outlook.Recipient recipient)
        {
            using (var comHelper = new COMHelper())
            {
                // A failed read leaves 0, and that 0 goes through the same checks below as a real
                // value.
                long result = 0;
                try
                {
                    var propertyAccessor = recipient.PropertyAccessor;
                    comHelper.Add(propertyAccessor);

                    // http://msdn.microsoft.com/en-us/library/
                    // dd339031%28v=EXCHG.80%29.aspx
                    result = (int)propertyAccessor.GetProperty(
                        "http://schemas.microsoft.com/mapi/proptag/0x0C150003");
                }
                catch (Exception)
                {
                    // No-op
                }

                // The checks run in a fixed order and the first whose bits are all present wins. A
                // value matching several masks is therefore reported as Bcc before To, To before
                // Cc, and Cc before P1.
                if ((result & (long)RecipientType.Bcc) == (long)RecipientType.Bcc)
                {
                    return RecipientType.Bcc;
                }

                if ((result & (long)RecipientType.To) == (long)RecipientType.To)
                {
                    return RecipientType.To;
                }

                if ((result & (long)RecipientType.Cc) == (long)RecipientType.Cc)
                {
                    return RecipientType.Cc;
                }

                if ((result & (long)RecipientType.P1) == (long)RecipientType.P1)
                {
                    return RecipientType.P1;
                }
            }

            // Reached only when no mask matched, after the using block has ended.
            return RecipientType.Unknown;
        }

        /// <summary>
        /// Gets the PR_RESPONSIBILITY at this recipient, which indicates
        /// whether the recipient has already been forwarded the message,
        /// if it is subsequently forwarded to another recipient. Should
        /// be used in pair with <c>GetRecipientFlags</c> and the presence
        /// of <see cref="RecipientFlags.Sendable"/> , to determine whether
        /// the current recipient needs to be resent the message.
        /// </summary>
        /// <param name="recipient">
        /// The source instance of <see cref="outlook.Recipient"/> to
        /// read the flag value from.
        /// </param>
        /// <returns>
        /// <c>true</c> if the underlying message should not be resubmitted
        /// to the current recipient, otherwise <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [DebuggerNonUserCode]
        public static bool GetHasBeenSubmitted(this outlook.Recipient recipient)
        {
            using (var comHelper = new COMHelper())
            {
                // As in the other readers, a failed read leaves 0, which gives false below.
                long result = 0;
                try
                {
                    var propertyAccessor = recipient.PropertyAccessor;
                    comHelper.Add(propertyAccessor);

                    // http://msdn.microsoft.com/en-us/library/
                    // dd339514%28v=EXCHG.80%29.aspx
                    // The property is a boolean; true is taken as the top bit tested below.
                    result = (bool)propertyAccessor.GetProperty(
                        "http://schemas.microsoft.com/mapi/proptag/0x0E0F000B") ? Convert.ToInt32("80000000", 16) : 0;
                }
                catch (Exception)
                {
                    // No-op
                }

                // Convert.ToInt32 on the hex string "80000000" gives int.MinValue, -2147483648,
                // which widens to the long 0xFFFFFFFF80000000. The int set above for true widens
                // the same way, so the test is true exactly when the property is true.
                return ((result & (long)Convert.ToInt32("80000000", 16)) == (long)Convert.ToInt32("80000000", 16));
            }
        }
    }
}
