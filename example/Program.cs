// The library example: loads a small mailbox into the Outlook stand-in and calls each of the four
// libraries on it, printing what comes back.
using System;
using System.Linq;
using AddinExpress.MSO;
using caltevia.Common.ADX;
using caltevia.Common.Core.Helper;
using caltevia.Common.MAPI;
using caltevia.Common.MAPI.NamespaceProvider;
using caltevia.Common.Outlook;
using caltevia.Common.Outlook.Extensions;
using caltevia.Common.Outlook.Helper;
using caltevia.Common.Outlook.MAPI;
using Microsoft.Office.Interop.Outlook;

internal static class Program
{
    /// <summary>
    /// Outlook's schema-name prefix for property tags; each SetProperty below appends a tag written
    /// as "0x" and eight hex digits.
    /// </summary>
    private const string Proptag = "http://schemas.microsoft.com/mapi/proptag/";

    private static void Main()
    {
        // The mailbox: address book, folders and a meeting.
        var session = new NameSpace();
        // Alice is an Exchange entry whose Address is not an e-mail address, so her SMTP address
        // is stored apart. Bob's Address already is one, so his Smtp is null and nothing extra is
        // set for him.
        var people = new[]
        {
            new { Id = "0A", Name = "Alice", Address = "/o=Org/cn=alice", Type = "EX", Smtp = "alice@example.com" },
            new { Id = "0B", Name = "Bob", Address = "bob@example.com", Type = "SMTP", Smtp = (string)null },
        };
        foreach (var p in people)
        {
            // Each entry is stored under its Id ("0A", "0B"). A type of "EX" picks the Exchange
            // user type and any other type picks SMTP.
            var entry = session.AddAddressEntry(p.Id, p.Name, p.Address, p.Type, p.Type == "EX" ? OlAddressEntryUserType.olExchangeUserAddressEntry : OlAddressEntryUserType.olSmtpAddressEntry);
            if (p.Smtp != null)
            {
                entry.PropertyAccessor.SetProperty(Proptag + "0x39FE001E", p.Smtp);
            }
        }

        // The names are out of order on purpose: ordinal order puts "Folder 10" before "Folder 9".
        // The folders get the ids F0, F1 and F2, all in store "STORE".
        var folders = new[] { "Folder 10", "Folder 9", "folder 1" }.Select((name, i) => new { Name = name, Folder = session.AddFolder("F" + i, "STORE") }).ToList();
        var mail = session.AddMailItem(folders[0].Folder, "M1");
        mail.PropertyAccessor.SetProperty(Proptag + "0x0C1F001E", "/o=Org/cn=alice");
        // The single byte 0x0A, written as upper-case hex by the stub's BinaryToString, is "0A",
        // the id Alice's entry was stored under.
        mail.PropertyAccessor.SetProperty(Proptag + "0x0C190102", new byte[] { 0x0A });
        var meeting = session.AddAppointmentItem(folders[1].Folder, "A1");
        // "Bob" matches no id, so the recipient resolves by name to Bob's stored entry; he is the
        // meeting's only recipient.
        meeting.Recipients.Add("Bob").PropertyAccessor.SetProperty(Proptag + "0x0C150003", 1);
        // The meeting points at Alice by the same one-byte id as the mail does, while Alice is not
        // among its recipients.
        meeting.PropertyAccessor.SetProperty(AppointmentItemExtensions.PR_SENT_REPRESENTING_ENTRYID, new byte[] { 0x0A });

        // Core: folder names in natural order.
        Console.WriteLine("Core, natural order: " + string.Join(", ", folders.Select(f => f.Name).OrderBy(n => n, new NaturalStringComparer())));

        // MAPI: a typed, named property; Outlook: written and read through the item's accessor.
        var priority = new PropertyDescription.Int(new StringNamespaceProvider(new Guid("00020329-0000-0000-C000-000000000046"), "Priority"));
        Console.WriteLine("MAPI, address: " + priority.Namespace);
        // The using block disposes the wrapper right after the value is read back; mail's own
        // PropertyAccessor stays in use later.
        using (var accessor = new OutlookMAPIPropertyAccessor(mail.PropertyAccessor, false))
        {
            priority.SetValue(accessor, 2);
            Console.WriteLine("Outlook, priority read back: " + priority.GetValue(accessor));
        }

        Console.WriteLine("Outlook, sender: " + AddressEntryResolver.ResolveSenderToSmtpAddress(mail));
        var info = (AppointmentItemRecipientsInfo)meeting.GetRecipientsInfo(true);
        Console.WriteLine("Outlook, organizer: {0} (among recipients: {1}); remote: {2}", info.Organizer.SmtpAddress, info.WasOrganizerAmongRecipients,
            string.Join(", ", info.ActualRemoteRecipients.Select(r => r.SmtpAddress + " " + r.RecipientType)));
        // == compares references. The stub's GetItemFromID returns the very object AddMailItem
        // stored, so true means the proxy led back to the same item.
        Console.WriteLine("Outlook, mail proxy finds the mail again: " + (MailItemProxy.Create(mail).GetItem(session) == mail));

        // ADX: the ribbon fix on the host's ribbon XML.
        var module = new ADXAddinModule();
        module.ApplyFix(new[] { "Microsoft.Outlook.Mail.Read" });
        Console.WriteLine("ADX, ribbon XML: " + module.RaiseRibbonBeforeLoad("Microsoft.Outlook.Mail.Read", "<button id=\"encrypt\" getEnabled=\"getEnabled_ADXCallback\"/>"));
    }
}
