/*
 * The kinds of address entries and recipients that the extensions read off Outlook objects: the
 * entry's address type, its MAPI display type (PR_DISPLAY_TYPE numbers), and a recipient's MAPI
 * recipient type (PR_RECIPIENT_TYPE) and flags (PR_RECIPIENT_FLAGS).
 */
namespace caltevia.Common.Outlook
{
    using System;

    public enum AddressEntryType
    {
        Other,
        Exchange,
        Smtp,
        X400,
        X500
    }

    public enum AddressEntryObjectType
    {
        Unknown = -1,
        Default = 0,
        DistributionList = 1,
        DynamicDistributionList = 3,
        RoomResource = 7,
        Equipment = 8,
        SecurityDistributionList = 9
    }

    public enum RecipientType
    {
        Unknown = 0,
        To = 1,
        Cc = 2,
        Bcc = 3,
        P1 = 0x10000000
    }

    [Flags]
    public enum RecipientFlags
    {
        None = 0,
        Sendable = 0x1,
        Organizer = 0x2,
        ExceptionalResponse = 0x10,
        ExceptionalDeleted = 0x20,
        OriginalAttendee = 0x100
    }
}
