/*
 * Resolves the address of a folder's owning mailbox and produces new references to a folder.
 * Reloading looks the folder up again in its session by entry and store ID, while the
 * new-reference method goes through the folder's property accessor and takes its parent. In both,
 * the intermediate COM objects are registered with a COMHelper whose using block ends before the
 * caller sees the result. The returned folder is not registered, so the caller is responsible for
 * it.
 */
namespace caltevia.Common.Outlook.Extensions
{
    using System.Net.Mail;
    using System.Runtime.CompilerServices;
    using Core;
    using Helper;
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Provide a set of <c>static</c> (<c>Shared</c> in Visual
    /// Basic) methods for the <see cref="Outlook.MAPIFolder"/> type.
    /// </summary>
    public static class MAPIFolderExtensions
    {
        /// <summary>
        /// Gets the SMTP address of the mailbox owning the folder.
        /// </summary>
        /// <param name="folder">
        /// The folder to read the owning mailbox SMTP email address from.
        /// </param>
        /// <returns>
        /// The SMTP email address of the account owning the folder.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MailAddress GetOwnerSmtpAddress(this Outlook.MAPIFolder folder)
        {
            // All the work is delegated to FolderOwnerResolver; this method only exposes it as an
            // extension on the folder.
            return FolderOwnerResolver.RetrieveOwningMailboxSmtpAddress(folder);
        }

        /// <summary>
        /// Reloads the current instance of <see cref="Outlook.MAPIFolder"/>
        /// and returns a COM object reference to the freshly loaded underlying
        /// Outlook object.
        /// </summary>
        /// <param name="folder">
        /// The folder to reload from the current Outlook session.
        /// </param>
        /// <returns>
        /// A new COM reference to the underlying Outlook object.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Outlook.MAPIFolder ReloadFromSession(this Outlook.MAPIFolder folder)
        {
            using (var comHelper = new COMHelper())
            {
                var session = folder.Session;
                // Registering the session ties it to the using block; the folder returned below is
                // not registered and outlives the block.
                comHelper.Add(session);

                // The lookup needs both IDs: the entry ID names the folder and the store ID names
                // the store that holds it.
                return session.GetFolderFromID(
                    folder.EntryID,
                    folder.StoreID);
            }
        }

        /// <summary>
        /// Gets a new, separately refed COM reference for the
        /// source instance of <see cref="Outlook.MAPIFolder"/>,
        /// even if the source is itself a new assigned reference.
        /// </summary>
        /// <param name="source">
        /// The source instance of the folder to get a new COM reference for.
        /// </param>
        /// <returns>
        /// A new COM reference for the underlying Outlook object.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Outlook.MAPIFolder GetNewComReference(
            this Outlook.MAPIFolder source)
        {
            using (var comHelper = new COMHelper())
            {
                var propertyAccessor = source.PropertyAccessor;
                comHelper.Add(propertyAccessor);

                // A bit hacky, but there actually IS no other way, other than
                // trying to fumble with the hex encoded entryid, which is prove
                // 2 be error prone for non-default stores
                return (Outlook.MAPIFolder)propertyAccessor.Parent;
            }
        }
    }
}
