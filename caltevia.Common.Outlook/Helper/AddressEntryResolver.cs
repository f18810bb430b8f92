/*
 * Turns Outlook address entries, mail senders and folders into SMTP MailAddress values.
 * Exchange-type entries are resolved through an SMTP property on their PropertyAccessor, with an
 * extra hop through a recipient for contact-based entries, while other types use Address directly.
 * Senders are tried first through the sender email property and, when that has no '@', through the
 * sender entry id turned into a resolved recipient. Folders are matched by the hex form of an
 * entry id against two constant strings, leading either to the current user's address or to an
 * address cut out of a binary entry id.
 */
using System;
using System.Net.Mail;
using caltevia.Common.Core;
using caltevia.Common.Core.Logging;
using caltevia.Common.Outlook.Extensions;

namespace caltevia.Common.Outlook.Helper
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Every path ends with the same acceptance rule: a non-blank string containing '@' becomes a
    /// MailAddress, anything else yields null.
    /// </summary>
    public static class AddressEntryResolver
    {
        private static readonly ILogWrapper Log = LogProvider.Current;

        /// <summary>
        /// Resolves the given <paramref name="addressEntry"/> to a <see cref="MailAddress"/> of the type 'SMTP'.
        /// </summary>
        /// <param name="addressEntry">the AddressEntry to resolve; may be null.</param>
        /// <returns>The SMTP <see cref="MailAddress"/> for the given <paramref name="addressEntry"/> or
        /// null if the <paramref name="addressEntry"/> is null or cannot be resolved as an SMTP address.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MailAddress ResolveToSmtpAddress(Outlook.AddressEntry addressEntry)
        {
            string address;
            if (addressEntry == null)
            {
                return null;
            }

            // Exchange entries go through ResolveExchangeUser; every other type, including X400,
            // X500 and Other, is taken at face value from Address.
            if (addressEntry.GetAddressEntryType() == AddressEntryType.Exchange)
            {
                // exchange address
                address = ResolveExchangeUser(addressEntry);
            }
            else
            {
                // any other address type; must be an SMTP.
                address = addressEntry.Address;
            }

            // The '@' test is the only check before construction: a string without '@' gives null,
            // while a string with '@' that MailAddress cannot parse makes the constructor throw
            // FormatException out of this method.
            if (string.IsNullOrWhiteSpace(address) || !address.Contains("@"))
            {
                return null;
            }
            return new MailAddress(address);
        }

        /// <summary>
        /// Resolves the sender of the given <paramref name="mailItem"/> to a <see cref="MailAddress"/> of the type 'SMTP'.
        /// </summary>
        /// <param name="mailItem">the MailItem the sender is to be resolved from; may be null.</param>
        /// <returns>The SMTP <see cref="MailAddress"/> for the given <paramref name="mailItem"/> or
        /// null if the <paramref name="mailItem"/> is null or cannot be resolved as an SMTP address.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MailAddress ResolveSenderToSmtpAddress(Outlook.MailItem mailItem)
        {
            if (mailItem == null)
            {
                return null;
            }

            // heuristic: try SenderEmailAddress first; no call to Resolve() required.
            string address = GetOriginalSenderSenderEmailAddressFromMailItem(mailItem);
            // Fast path: when the sender email property already contains '@', no session,
            // recipient or Resolve call is needed; a failed read was logged and turned into null,
            // which falls through to the slow path.
            if (!string.IsNullOrWhiteSpace(address) && address.Contains("@"))
            {
                return new MailAddress(address);
            }

            // address is no valid SMTP address; proceed with resolving sender by using the
            // more 'official' approach, that is resolve the address entry of the sender.
            using (var comHelper = new COMHelper())
            {
                // The session and every COM object fetched below are added to comHelper right
                // after they are obtained, so they share the lifetime of this using block.
                var mapiSession = mailItem.Session;
                comHelper.Add(mapiSession);

                // MailItem.SenderEntryID does not work for non-default stores.
                // Therefore, use PR_SENDER_ENTRYID MAPI property; that will return
                // the entry id even in shared (non-default) stores.
                string mapiAddress = GetOriginalSenderEntryIdFromMailItem(mailItem);
                // The entry id is the hex string from BinaryToString;
                // GetOriginalSenderEntryIdFromMailItem catches nothing, so a missing property or a
                // failing GetRecipientFromID throws out of this method.
                var senderRecipient = mapiSession.GetRecipientFromID(mapiAddress);
                comHelper.Add(senderRecipient);

                // Resolve must succeed before AddressEntry is read; an unresolved recipient ends
                // the lookup with null after an info log.
                bool resolved = senderRecipient.Resolve();
                if (!resolved)
                {
                    Log.Info("Sender could not be resolved from PR_SENDER_ENTRYID");
                    return null;
                }

                var entry = senderRecipient.AddressEntry;
                comHelper.Add(entry);
                // Same branching as ResolveToSmtpAddress, except Exchange entries go straight to
                // the SMTP property without the contact-entry step of ResolveExchangeUser.
                if (entry.GetAddressEntryType() == AddressEntryType.Exchange)
                {
                    // exchange address
                    address = RetrieveSmtpAddressForExchangeUser(entry);
                }
                else
                {
                    // any other address type; must be an SMTP?
                    address = entry.Address;
                }

                if (!string.IsNullOrWhiteSpace(address) && address.Contains("@"))
                {
                    return new MailAddress(address);
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves the SMTP address for the given Exchange <paramref name="addressEntry"/>.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ResolveExchangeUser(Outlook.AddressEntry addressEntry) {
            // Entries of type olOutlookContactAddressEntry are first mapped to the entry whose id
            // is stored in their own property; all other Exchange entries read the SMTP property
            // directly.
            if (addressEntry.AddressEntryUserType == Outlook.OlAddressEntryUserType.olOutlookContactAddressEntry) {
                using (var managed = new COMHelper())
                {
                    var olNameSpace = addressEntry.Session;
                    managed.Add(olNameSpace);
                    string userEntryId = GetExchangeUserEntryIdFromOutlookPropertyAccessor(addressEntry);  //user EntryId 
                    var recipient = olNameSpace.GetRecipientFromID(userEntryId);  //get Recipient
                    managed.Add(recipient);
                    // An unresolvable recipient returns null, which ResolveToSmtpAddress then
                    // turns into a null MailAddress.
                    if (!recipient.Resolve()) {
                        Log.Info("Exchange distribution list could not be resolved from PR_USERENTRYID");
                        return null;
                    }
                    var userEntry = recipient.AddressEntry;  //get AddressEntry object
                    managed.Add(userEntry);
                    // The referenced entry may itself be of a non-Exchange type, in which case its
                    // Address is returned as is and judged later by the '@' check.
                    if (userEntry.GetAddressEntryType() == AddressEntryType.Exchange) {
                        return RetrieveSmtpAddressForExchangeUser(userEntry);  //get SMTP address
                    } else {
                        return userEntry.Address;
                    }
                }
            } else {
                //regular Exchange user
                return RetrieveSmtpAddressForExchangeUser(addressEntry);
            }
        }

        /// <summary>
        /// Retrieves the SMTP address for the given Exchange AddressEntry.
        /// </summary>
        /// <param name="addressEntry">the exchange AddressEntry to resolve an SMTP address for</param>
        /// <returns>the resolved SMTP address or null</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string RetrieveSmtpAddressForExchangeUser(Outlook.AddressEntry addressEntry) {
            // Any failure, including a missing property, is logged as a warning and reported as
            // null, so callers receive a string or null.
            try {
                using (var managed = new COMHelper())
                {
                    //Exchange Only: resolve SMTP address of Exchange user
                    var propertyAccessor = addressEntry.PropertyAccessor;
                    managed.Add(propertyAccessor);
                    // A value that is not a string makes the cast throw InvalidCastException,
                    // which the catch below handles like any other failure.
                    return (string) propertyAccessor.GetProperty(Constants.ForSMTPAddressMAPIPropertyAddress);
                }
            } catch (Exception ex) {
                Log.Warn("Failed to retrive SMTP address for Exchange user [using PR_SMTP_ADDRESS MAPI property]", ex);
                return null;
            }
        }

        /// <summary>
        /// Retrieves the MAPI sender address from the given Outlook.MailItem object.
        /// </summary>
        /// <param name="mailItem">the item object to access the PR_SENDER_EMAIL_ADDRESS property of</param>
        /// <returns>the address from the PR_SENDER_EMAIL_ADDRESS property or null</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetOriginalSenderSenderEmailAddressFromMailItem(Outlook.MailItem mailItem) {
            // Unlike the entry-id readers, this one swallows every exception, so the fast path in
            // ResolveSenderToSmtpAddress returns null instead of failing.
            try {
                using (var managed = new COMHelper())
                {
                    var mailPropertyAccessor = mailItem.PropertyAccessor;
                    managed.Add(mailPropertyAccessor);
                    return (string) mailPropertyAccessor.GetProperty(Constants.SenderEmailAddressMAPIProperty);
                }
            } catch (Exception ex) {
                Log.Warn("Could not retrieve PR_SENDER_EMAIL_ADDRESS from MailItem", ex);
                return null;
            }
        }

        /// <summary>
        /// Retrieves the Exchange user EntryId from the PropertyAccessor of the given Outlook AddressEntry <paramref name="addressEntry"/>.
        /// </summary>
        /// <param name="addressEntry">the AddressEntry to read the PR_ADDRESS_ENTRYID property from</param>
        /// <returns>the userEntryId value of the PR_ADDRESS_ENTRY property</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetExchangeUserEntryIdFromOutlookPropertyAccessor(Outlook.AddressEntry addressEntry) {
            // No exception handling here: a missing property or a value that is not byte[] throws
            // through ResolveExchangeUser to its caller.
            using (var managed = new COMHelper())
            {
                var propertyAccessor = addressEntry.PropertyAccessor;
                managed.Add(propertyAccessor);
                byte[] userEntryId = (byte[]) propertyAccessor.GetProperty(Constants.AdressEntryIdProperty);
                // BinaryToString turns the byte array into the hex string form that
                // NameSpace.GetRecipientFromID takes.
                return propertyAccessor.BinaryToString(userEntryId);
            }
        }

        /// <summary>
        /// Returns the PR_SENDER_ENTRYID MAPI property for the given <paramref name="mailItem"/>.
        /// </summary>
        /// <param name="mailItem">the MailItem to use</param>
        /// <returns>PR_SENDER_ENTRYID MAPI property value</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetOriginalSenderEntryIdFromMailItem(Outlook.MailItem mailItem) {
            using (var managed = new COMHelper())
            {
                var mailPropertyAccessor = mailItem.PropertyAccessor;
                managed.Add(mailPropertyAccessor);
                byte[] userEntryId = (byte[]) mailPropertyAccessor.GetProperty(Constants.SenderEntryIdMAPIProperty); //PR_SENDER_ENTRYID
                return mailPropertyAccessor.BinaryToString(userEntryId);
            }
        }
    }

  /// <summary>
  /// Provides methods to resolve the owning mailbox of a certain folder.
  /// </summary>
  public static class FolderOwnerResolver
  {
    private static readonly ILogWrapper Log = LogProvider.Current;

    /// <summary>
    /// Resolves the owner of a certain folder.
    /// </summary>
    /// <param name="folder">the Outlook folder to resolve the owner of; may be null.</param>
    /// <returns></returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static System.Net.Mail.MailAddress RetrieveOwningMailboxSmtpAddress(Microsoft.Office.Interop.Outlook.MAPIFolder folder)
    {
      // A null folder is the only case handled before any COM call; everything after it is wrapped
      // so that any exception yields null.
      if (folder == null)
      {
        return null;
      }

      using (var comHelper = new COMHelper())
      {
        try
        {
          var session = folder.Session;
          comHelper.Add(session);
          var propertyAccessor = folder.PropertyAccessor;
          comHelper.Add(propertyAccessor);

          // The property bytes are turned into hex with BinaryToString and compared with ==, an
          // exact, case-sensitive match, against the two constants; any other value falls through
          // to null.
          string entryId = propertyAccessor.BinaryToString(propertyAccessor.GetProperty(Constants.EntryIdProperty));
          if (entryId == Constants.IPMMessageStoreEntryType)
          {
            //// Folder is not owned by a user.
            //// Therefore, return the SMTP address of the current user.
            try
            {
              // Both CurrentUser and its AddressEntry are registered with comHelper; any failure
              // in this lookup returns null without logging.
              var recipient = session.CurrentUser;
              comHelper.Add(recipient);
              var addressEntry = recipient.AddressEntry;
              comHelper.Add(addressEntry);
              return Extensions.AddressEntryExtensions.GetSmtpAddress(addressEntry);
            }
            catch (System.Exception)
            {
              return null;
            }
          }

          if (entryId == Constants.PublicMessageStoreEntryType)
          {
            // The binary id is scanned from a fixed offset of 63: the first run of non-zero bytes
            // is skipped, the zero after it is stepped over, and the next run up to a zero byte is
            // read as an ASCII email address.
            byte[] addressEntryId = (byte[])propertyAccessor.GetProperty(Constants.AdressEntryIdProperty);

            int startAt = 63;
            while (addressEntryId[startAt] != 0 && startAt < addressEntryId.Length)
            {
              startAt++;
            }

            startAt++;

            // Reaching exactly the array end after the skip means no second run exists, so there
            // is no address to read.
            if (startAt == addressEntryId.Length)
            {
              return null;
            }

            // Only the first emailAddressStart bytes are decoded below, so the extra byte never
            // reaches the string.
            byte[] emailAddress = new byte[addressEntryId.Length - startAt + 1]; // '+1' just to be safe?!
            int emailAddressStart = 0;
            // Example: if the bytes from offset 63 are 'x', 0, 'a', '@', 'b', 0, the first loop
            // stops at 64, startAt becomes 65, and this loop copies "a@b" with emailAddressStart
            // ending at 3.
            while (addressEntryId[startAt] != 0 && startAt < addressEntryId.Length)
            {
              emailAddress[emailAddressStart] = addressEntryId[startAt];
              startAt++;
              emailAddressStart++;
            }

            // The extracted text becomes a recipient so that the SMTP address comes from its
            // address entry rather than from the raw string.
            return ResolveFromEmailAddress(System.Text.Encoding.ASCII.GetString(emailAddress, 0, emailAddressStart), session);
          }

          return null;
        }
        catch (System.Exception)
        {
          return null;
        }
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static System.Net.Mail.MailAddress ResolveFromEmailAddress(string emailAddress, Microsoft.Office.Interop.Outlook.NameSpace session)
    {
      using (var comHelper = new COMHelper())
      {
        try
        {
          // No Resolve call is made before AddressEntry is read; any exception along the way is
          // logged as an error and yields null.
          var recipient = session.CreateRecipient(emailAddress);
          comHelper.Add(recipient);
          var addressEntry = recipient.AddressEntry;
          comHelper.Add(addressEntry);
          return Extensions.AddressEntryExtensions.GetSmtpAddress(addressEntry);
        }
        catch (System.Exception ex)
        {
          Log.Error("Could not retrieve Recipient and AddressEntry from given email address, although it was expected to be PR_ADRESS_ENTRYID for a public folder... Error [see exception]", ex);
        }
      }

      return null;
    }
  }

  /// <summary>
  /// Some constant strings for MAPI property URIs, entry ids, store ids, etc.
  /// </summary>
  internal static class Constants
  {
    public const string MailItemMessageClassProperty = "http://schemas.microsoft.com/mapi/proptag/0x001A";

    public const string EntryIdProperty = "http://schemas.microsoft.com/mapi/proptag/0x0FFF0102";

    public const string AdressEntryIdProperty = "http://schemas.microsoft.com/mapi/proptag/0x300B0102";

    public const string StoreIdProperty = "http://schemas.microsoft.com/mapi/proptag/0x0FF90102";
    
    public const string SenderEmailAddressMAPIProperty = "http://schemas.microsoft.com/mapi/proptag/0x0C1F001E";

    public const string SentRepresentingEntryIdMAPIProperty = "http://schemas.microsoft.com/mapi/proptag/0x00410102";

    public const string SentRepresentingEntryMAPIProperty = "http://schemas.microsoft.com/mapi/proptag/0x0041000D";

    public const string SenderEntryIdMAPIProperty = "http://schemas.microsoft.com/mapi/proptag/0x0C190102";

    /// <summary>
    /// Both store strings are compared to BinaryToString output with an exact string match, so
    /// their letter case must match that output.
    /// </summary>
    public const string IPMMessageStoreEntryType = "C2C1D30866ECCC4286930718F74746B100000000";

    public const string PublicMessageStoreEntryType = "C0B6991DA3415C48AFBFC1FDB4968AD300000000";

    public const string ForSMTPAddressMAPIPropertyAddress = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
  }
}
