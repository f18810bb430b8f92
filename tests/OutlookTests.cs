/*
 * Exercises the Outlook helper layer against an in-memory session: SMTP resolution for address
 * entries, senders and folder owners, recipient flags and meeting recipient summaries, item
 * proxies, and property access wrappers, plus shutdown, ribbon and toggle-state handling. Mailbox
 * builds the shared fixture, a session with one folder and one Exchange user entry whose SMTP
 * property is set. Each test class holds its own Mailbox field, so every test starts fresh. Tests
 * seed raw MAPI properties by schema name through PropertyAccessor.SetProperty and then call the
 * extension methods that read those properties back. Several calls are expected to do their work
 * and then throw, so those tests assert the side effect after the exception.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using AddinExpress.MSO;
using caltevia.Common.ADX;
using caltevia.Common.Core;
using caltevia.Common.Core.EventArgs;
using caltevia.Common.MAPI;
using caltevia.Common.MAPI.NamespaceProvider;
using caltevia.Common.Outlook;
using caltevia.Common.Outlook.Extensions;
using caltevia.Common.Outlook.Helper;
using caltevia.Common.Outlook.MAPI;
using caltevia.Common.Outlook.UI;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Tests
{
    /// <summary>
    /// An in-memory mailbox in the Outlook stand-in: one folder and an Exchange user.
    /// </summary>
    public class Mailbox
    {
        /// <summary>
        /// Schema-name prefix shared by every seeded property; the hex tag is appended to it.
        /// </summary>
        public const string Proptag = "http://schemas.microsoft.com/mapi/proptag/";
        /// <summary>
        /// Property the resolver reads for an Exchange entry's SMTP address; an Exchange entry
        /// without it resolves to null.
        /// </summary>
        public const string SmtpProperty = Proptag + "0x39FE001E";
        public readonly NameSpace Session = new NameSpace();
        public readonly MAPIFolder Inbox;
        public readonly AddressEntry Alice;

        public Mailbox()
        {
            // The same folder and store id pair later identifies this folder through FolderProxy
            // and MailItemProxy.
            Inbox = Session.AddFolder("F00D", "5704E");
            // This entry's id, written as hex text, is what other entries and items carry in byte
            // properties to point at this user.
            Alice = Session.AddAddressEntry("A11CE0", "Alice", "/o=Org/cn=Recipients/cn=alice", "EX", OlAddressEntryUserType.olExchangeUserAddressEntry);
            Alice.PropertyAccessor.SetProperty(SmtpProperty, "alice@example.com");
        }

        /// <summary>
        /// Parses two hex digits per byte, so "0A1B" gives {0x0A, 0x1B}; an odd trailing digit is
        /// dropped because the length is halved with integer division.
        /// </summary>
        public static byte[] Hex(string hex) => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
    }

    public class SmtpResolutionTests
    {
        private readonly Mailbox box = new Mailbox();

        /// <summary>
        /// An Exchange entry resolves through its SMTP property. A contact entry whose 0x300B0102
        /// holds the user's entry id resolves through that user, even with its type written as
        /// lowercase "ex".
        /// </summary>
        [Fact]
        public void ExchangeEntriesResolveThroughTheSmtpProperty()
        {
            Assert.Equal("alice@example.com", box.Alice.GetSmtpAddress().Address);
            var contact = box.Session.AddAddressEntry("C0", "Alice (contact)", "/o=Org/cn=alice", "ex", OlAddressEntryUserType.olOutlookContactAddressEntry);
            contact.PropertyAccessor.SetProperty(Mailbox.Proptag + "0x300B0102", Mailbox.Hex("A11CE0"));
            Assert.Equal("alice@example.com", contact.GetSmtpAddress().Address);

            // A failed lookup returns null rather than throwing, whether the cause is an Exchange
            // entry lacking the SMTP property, an unresolved recipient or a null entry.
            var broken = box.Session.AddAddressEntry("B0", "Bob", "/o=Org/cn=bob", "EX", OlAddressEntryUserType.olExchangeUserAddressEntry);
            Assert.Null(broken.GetSmtpAddress());
            // SMTP entries are classified as Smtp and resolve to their own address text.
            var smtp = box.Session.AddAddressEntry("C1", "Carol", "carol@example.com", "SMTP", OlAddressEntryUserType.olSmtpAddressEntry);
            Assert.Equal(AddressEntryType.Smtp, smtp.GetAddressEntryType());
            Assert.Equal("carol@example.com", AddressEntryResolver.ResolveToSmtpAddress(smtp).Address);
            Assert.Null(box.Session.CreateRecipient("nobody").GetSmtpAddress());
            Assert.Null(AddressEntryResolver.ResolveToSmtpAddress(null));
        }

        [Fact]
        public void SenderFromEmailPropertyOrSenderEntryId()
        {
            var mail = box.Session.AddMailItem(box.Inbox, "M1");
            // When 0x0C1F001E already holds an SMTP address, the sender resolves to it directly.
            mail.PropertyAccessor.SetProperty(Mailbox.Proptag + "0x0C1F001E", "dave@example.com");
            Assert.Equal("dave@example.com", AddressEntryResolver.ResolveSenderToSmtpAddress(mail).Address);

            // When that property holds a non-SMTP address and no sender entry id is set, the
            // resolver throws COMException instead of returning null. Once 0x0C190102 holds the
            // user's entry id, the sender resolves through that entry.
            mail.PropertyAccessor.SetProperty(Mailbox.Proptag + "0x0C1F001E", "/o=Org/cn=alice");
            Assert.Throws<COMException>(() => AddressEntryResolver.ResolveSenderToSmtpAddress(mail));
            mail.PropertyAccessor.SetProperty(Mailbox.Proptag + "0x0C190102", Mailbox.Hex("A11CE0"));
            Assert.Equal("alice@example.com", AddressEntryResolver.ResolveSenderToSmtpAddress(mail).Address);
            Assert.Null(AddressEntryResolver.ResolveSenderToSmtpAddress(null));
        }

        [Fact]
        public void FolderOwnerOfMailboxAndPublicFolders()
        {
            var accessor = box.Inbox.PropertyAccessor;
            // A folder without the seeded properties has no owner, and a null folder also gives
            // null.
            Assert.Null(box.Inbox.GetOwnerSmtpAddress());
            Assert.Null(FolderOwnerResolver.RetrieveOwningMailboxSmtpAddress(null));

            // With this entry id in 0x0FFF0102, the owner is taken from the session's current
            // user, so CurrentUser must be set before the lookup.
            accessor.SetProperty(Mailbox.Proptag + "0x0FFF0102", Mailbox.Hex("C2C1D30866ECCC4286930718F74746B100000000"));
            box.Session.CurrentUser = box.Session.GetRecipientFromID("A11CE0");
            Assert.Equal("alice@example.com", box.Inbox.GetOwnerSmtpAddress().Address);

            // With this other entry id, the owner comes from the folder's own 0x300B0102 bytes
            // instead, where the address is the NUL-terminated text at their end.
            accessor.SetProperty(Mailbox.Proptag + "0x0FFF0102", Mailbox.Hex("C0B6991DA3415C48AFBFC1FDB4968AD300000000"));
            var id = new byte[63].Concat(Encoding.ASCII.GetBytes("x\0owner@example.com\0")).ToArray();
            accessor.SetProperty(Mailbox.Proptag + "0x300B0102", id);
            Assert.Equal("owner@example.com", box.Inbox.GetOwnerSmtpAddress().Address);
            // Without the closing NUL the owner is null, so the terminator is required.
            accessor.SetProperty(Mailbox.Proptag + "0x300B0102", new byte[63].Concat(Encoding.ASCII.GetBytes("x\0owner")).ToArray());
            Assert.Null(box.Inbox.GetOwnerSmtpAddress());
        }

        [Fact]
        public void ObjectTypesFromTheDisplayType()
        {
            // With no display type set, the object type is Unknown.
            Assert.Equal(AddressEntryObjectType.Unknown, box.Alice.GetAddressEntryObjectType());
            // Each value written to 0x39000003 maps as follows: 0x0301 to DynamicDistributionList,
            // 0x0600 to Default, 0x0506 to Unknown, 0x0008 to Equipment, 0x0700 to RoomResource
            // and 0x0009 to SecurityDistributionList.
            var types = new[] { 0x0301, 0x0600, 0x0506, 0x0008, 0x0700, 0x0009 }.Select(v =>
            {
                box.Alice.PropertyAccessor.SetProperty(Mailbox.Proptag + "0x39000003", v);
                return box.Alice.GetAddressEntryObjectType();
            }).ToArray();
            Assert.Equal(new[] { AddressEntryObjectType.DynamicDistributionList, AddressEntryObjectType.Default, AddressEntryObjectType.Unknown, AddressEntryObjectType.Equipment, AddressEntryObjectType.RoomResource, AddressEntryObjectType.SecurityDistributionList }, types);
            // With display type 0, the extended display type in 0x39050003 decides, and 0x40000007
            // gives RoomResource.
            box.Alice.PropertyAccessor.SetProperty(Mailbox.Proptag + "0x39000003", 0);
            box.Alice.PropertyAccessor.SetProperty(Mailbox.Proptag + "0x39050003", 0x40000007);
            Assert.Equal(AddressEntryObjectType.RoomResource, box.Alice.GetAddressEntryObjectType());
            // Address type matching ignores case, so "x500" is X500, and an unrecognized type such
            // as FAX falls into Other.
            Assert.Equal(AddressEntryType.X500, box.Session.AddAddressEntry("X5", "x", "c=de", "x500", 0).GetAddressEntryType());
            Assert.Equal(AddressEntryType.Other, box.Session.AddAddressEntry("FX", "f", "123", "FAX", 0).GetAddressEntryType());
        }
    }

    public class RecipientTests
    {
        private readonly Mailbox box = new Mailbox();

        /// <summary>
        /// Seeds the recipient flags (0x5FFD0003) and recipient type (0x0C150003), then returns the
        /// same recipient so calls can be chained.
        /// </summary>
        private static Recipient With(Recipient recipient, int flags, int type)
        {
            recipient.PropertyAccessor.SetProperty(Mailbox.Proptag + "0x5FFD0003", flags);
            recipient.PropertyAccessor.SetProperty(Mailbox.Proptag + "0x0C150003", type);
            return recipient;
        }

        [Fact]
        public void FlagsTypeAndSubmitted()
        {
            var recipient = With(box.Session.CreateRecipient("Alice"), 0x123, 3);
            // 0x123 sets four bits, and each of them becomes one of the four expected flags.
            Assert.Equal(RecipientFlags.Sendable | RecipientFlags.Organizer | RecipientFlags.ExceptionalDeleted | RecipientFlags.OriginalAttendee, recipient.GetRecipientFlags());
            // Type 3 reads as Bcc, 2 as Cc and 0x10000000 as P1.
            Assert.Equal(RecipientType.Bcc, recipient.GetRecipientType());
            Assert.Equal(RecipientType.Cc, With(recipient, 0, 2).GetRecipientType());
            Assert.Equal(RecipientType.P1, With(recipient, 0, 0x10000000).GetRecipientType());
            // Submitted state comes from 0x0E0F000B and is false while that property is unset.
            Assert.False(recipient.GetHasBeenSubmitted());
            recipient.PropertyAccessor.SetProperty(Mailbox.Proptag + "0x0E0F000B", true);
            Assert.True(recipient.GetHasBeenSubmitted());
            // A recipient lacking both properties reports None and Unknown instead of throwing.
            var bare = box.Session.CreateRecipient("eve@example.com");
            Assert.Equal(RecipientFlags.None, bare.GetRecipientFlags());
            Assert.Equal(RecipientType.Unknown, bare.GetRecipientType());
            // The display name resolves to the Exchange user entry, which supplies its SMTP
            // address.
            Assert.Equal("alice@example.com", recipient.GetSmtpAddress().Address);
        }

        [Fact]
        public void RecipientsInfoLeavesOutOrganizerAndDeleted()
        {
            var meeting = box.Session.AddAppointmentItem(box.Inbox, "APPT");
            // Flags 0x21 keep this recipient in the list but out of ActualRemoteRecipients.
            With(meeting.Recipients.Add("bob@example.com"), 0x21, 1);
            // Flags 0x3 mark this recipient as organizer; it resolves by display name to the
            // Exchange entry, hence the Exchange address type.
            With(meeting.Recipients.Add("Alice"), 0x3, 1);
            With(meeting.Recipients.Add("carol@example.com"), 0x1, 2);
            // Of the three recipients, the organizer and the 0x21 one are left out, so only the Cc
            // recipient counts as remote.
            var info = (AppointmentItemRecipientsInfo)meeting.GetRecipientsInfo(true);
            Assert.Equal(3, info.Recipients.Count);
            Assert.True(info.WasOrganizerAmongRecipients);
            Assert.Equal("alice@example.com", info.Organizer.SmtpAddress.Address);
            Assert.Equal(AddressEntryType.Exchange, info.Organizer.OriginalAddressEntryType);
            var remote = Assert.Single(info.ActualRemoteRecipients);
            Assert.Equal("carol@example.com", remote.Name);
            Assert.Equal(RecipientType.Cc, remote.RecipientType);
            Assert.True(remote.IsSendable);
            // Built straight from the recipients collection, the first recipient, which no address
            // entry backs, carries a null SMTP address.
            Assert.Null(new RecipientsInfo(meeting.Recipients).Recipients[0].SmtpAddress);
        }

        [Fact]
        public void OrganizerAddedFromTheAppointmentWhenMissing()
        {
            var meeting = box.Session.AddAppointmentItem(box.Inbox, "APPT");
            With(meeting.Recipients.Add("carol@example.com"), 0x1, 1);
            // With no organizer among the recipients, GetOrganizer looks up the sent-representing
            // entry id and returns the session's entry object itself.
            meeting.PropertyAccessor.SetProperty(AppointmentItemExtensions.PR_SENT_REPRESENTING_ENTRYID, Mailbox.Hex("A11CE0"));
            Assert.Same(box.Alice, meeting.GetOrganizer());
            // The summary then adds that organizer, giving two recipients with
            // WasOrganizerAmongRecipients false. The single remote recipient keeps the address it
            // was added with.
            var info = new AppointmentItemRecipientsInfo(meeting, true);
            Assert.False(info.WasOrganizerAmongRecipients);
            Assert.Equal(2, info.Recipients.Count);
            Assert.Equal("alice@example.com", info.Organizer.SmtpAddress.Address);
            Assert.Equal("carol@example.com", Assert.Single(info.ActualRemoteRecipients).OriginalAddress);
            Assert.Throws<ArgumentNullException>(() => AppointmentItemExtensions.GetOrganizer(null));
        }
    }

    public class ProxyAndReferenceTests
    {
        private readonly Mailbox box = new Mailbox();

        [Fact]
        public void MailProxyFoundAgainAndEqualByIds()
        {
            var mail = box.Session.AddMailItem(box.Inbox, "M1");
            // Create records the mail's entry id and store id, and GetItem looks them up in the
            // session it is given.
            var proxy = MailItemProxy.Create(mail);
            Assert.Same(mail, proxy.GetItem(box.Session));
            // Equality and hash code use both ids, so a different store id is unequal. A
            // FolderProxy with the same ids is unequal too, so the proxy type also counts.
            Assert.Equal(proxy, new MailItemProxy("M1", "5704E"));
            Assert.Equal(proxy.GetHashCode(), new MailItemProxy("M1", "5704E").GetHashCode());
            Assert.NotEqual(proxy, new MailItemProxy("M1", "other"));
            Assert.NotEqual<EntryIDItemProxyBase>(new FolderProxy("M1", "5704E"), proxy);

            box.Session.AddAppointmentItem(box.Inbox, "A1");
            // An id that names a non-mail item gives null from a mail proxy, while an unknown id
            // lets the session's COMException through.
            Assert.Null(new MailItemProxy("A1", "5704E").GetItem(box.Session));
            Assert.Throws<COMException>(() => new MailItemProxy("gone", "5704E").GetItem(box.Session));
        }

        [Fact]
        public void FolderProxyAndNewReferences()
        {
            var proxy = FolderProxy.Create(box.Inbox);
            Assert.Equal(new FolderProxy("F00D", "5704E"), proxy);
            Assert.Same(box.Inbox, proxy.GetItem(box.Session));
            // This session returns the object it holds for an id, so reloading and taking a new
            // reference yield the same instance, and Assert.Same confirms the lookup used the
            // right ids.
            Assert.Same(box.Inbox, box.Inbox.ReloadFromSession());
            Assert.Same(box.Inbox, box.Inbox.GetNewComReference());
            var meeting = box.Session.AddAppointmentItem(box.Inbox, "A1");
            Assert.Same(meeting, meeting.GetNewComReference());
        }
    }

    public class PropertyAccessTests
    {
        private readonly Mailbox box = new Mailbox();
        /// <summary>
        /// A name-based property under an empty property set; its Namespace is the schema name used
        /// with the raw PropertyAccessor to check what the wrapper wrote.
        /// </summary>
        private static readonly PropertyDescription.String Subject = new PropertyDescription.String(new StringNamespaceProvider(Guid.Empty, "Subject"));

        [Fact]
        public void AccessorReadsWritesAndDeletes()
        {
            var mail = box.Session.AddMailItem(box.Inbox, "M1");
            using (var accessor = new OutlookMAPIPropertyAccessor(mail.PropertyAccessor, false))
            {
                // A missing property makes TryGetValue return false.
                Assert.False(Subject.TryGetValue(accessor, out _));
                Subject.SetValue(accessor, "hello");
                Assert.Equal("hello", mail.PropertyAccessor.GetProperty(Subject.Namespace));
                Assert.Equal("hello", Subject.GetValue(accessor));
                Assert.True(Subject.TryDelete(accessor));
                // A second delete finds nothing and returns false.
                Assert.False(Subject.TryDelete(accessor));
                // After the delete, GetValue passes the Outlook accessor's COMException through,
                // unlike the dictionary accessor's KeyNotFoundException.
                Assert.Throws<COMException>(() => Subject.GetValue(accessor));
            }
        }

        [Fact]
        public void ItemExtensionsDoTheirWorkBeforeMonoRefusesTheRelease()
        {
            // Each extension releases the stand-in accessor on dispose, which Mono refuses.
            var mail = box.Session.AddMailItem(box.Inbox, "M1");
            var meeting = box.Session.AddAppointmentItem(box.Inbox, "A1");
            var contact = box.Session.AddContactItem(box.Inbox, "C1");
            // Each call is expected to throw ArgumentException after its work, so the reads of the
            // raw accessor below show that the value was written.
            Assert.Throws<ArgumentException>(() => mail.SetValue(Subject, "mail"));
            Assert.Throws<ArgumentException>(() => meeting.SetValue(Subject, "meeting"));
            Assert.Throws<ArgumentException>(() => contact.SetValue(Subject, "contact"));
            Assert.Equal("mail", mail.PropertyAccessor.GetProperty(Subject.Namespace));
            Assert.Equal("meeting", meeting.PropertyAccessor.GetProperty(Subject.Namespace));
            Assert.Equal("contact", contact.PropertyAccessor.GetProperty(Subject.Namespace));
            // TryDeleteValue likewise removes the property before throwing, as the failing read
            // afterwards shows.
            Assert.Throws<ArgumentException>(() => contact.TryDeleteValue(Subject));
            Assert.Throws<COMException>(() => contact.PropertyAccessor.GetProperty(Subject.Namespace));
        }

        [Fact]
        public void TryGetAndTryDeleteBySchemaName()
        {
            var accessor = box.Alice.PropertyAccessor;
            accessor.SetProperty("urn:number", 5);
            accessor.SetProperty("urn:text", "12");
            // TryGetProperty converts what it reads: int 5 comes back as long 5, and the text "12"
            // is parsed as int 12.
            Assert.Equal(5L, accessor.TryGetProperty<long>("urn:number"));
            Assert.True(accessor.TryGetProperty("urn:text", out int twelve));
            Assert.Equal(12, twelve);
            // Text that cannot convert gives null from the generic form, while a missing name
            // gives false with 0.
            Assert.Null(accessor.TryGetProperty<int>(Mailbox.SmtpProperty));
            Assert.False(accessor.TryGetProperty("urn:missing", out int none));
            Assert.Equal(0, none);
            Assert.True(accessor.TryDeleteProperty("urn:number"));
            Assert.False(accessor.TryDeleteProperty("urn:number"));
        }

        [Fact]
        public void ApplicationVersionAndCulture()
        {
            var app = new Application("16.0.17928.20114");
            app.LanguageSettings.LanguageID[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI] = 1031;
            // Major version 16 maps to Office2016, and the UI language id 1031 becomes a culture
            // through its LCID.
            Assert.Equal(OfficeVersion.Office2016, app.GetOfficeVersion());
            Assert.Equal("de-DE", app.GetCulture().Name);
        }
    }

    public class ShutdownAndRibbonTests
    {
        /// <summary>
        /// Fast shutdown is reported for Fast on host version 16; Normal, or Fast on version 12,
        /// reports false.
        /// </summary>
        [Theory]
        [InlineData(OutlookShutdownBehavior.Fast, 16, true)]
        [InlineData(OutlookShutdownBehavior.Normal, 16, false)]
        [InlineData(OutlookShutdownBehavior.Fast, 12, false)]
        public void ShutdownRaisedOnceInEachMode(OutlookShutdownBehavior behavior, int version, bool fast)
        {
            var module = new ADXAddinModule { OutlookShutdownBehavior = behavior, HostMajorVersion = version };
            var events = new ADXOutlookAppEvents();
            var wrapper = new OutlookShutdownWrapper(module, events);
            var seen = new System.Collections.Generic.List<bool>();
            wrapper.Shutdown += (s, e) => seen.Add(e.NewFastShutdownBehavior);
            // Quit and begin-shutdown are each raised twice, but only one entry may appear, so the
            // wrapper reports shutdown once, after the first of these events.
            events.RaiseQuit();
            module.RaiseAddinBeginShutdown();
            events.RaiseQuit();
            module.RaiseAddinBeginShutdown();
            Assert.Equal(new[] { fast }, seen);
        }

        [Fact]
        public void ShutdownHandlerErrorsGoToTheErrorEvent()
        {
            var module = new ADXAddinModule();
            var wrapper = new OutlookShutdownWrapper(module, new ADXOutlookAppEvents());
            var failure = new InvalidOperationException();
            Exception reported = null;
            // An exception thrown by a Shutdown handler is caught and handed to Error as the same
            // object, so RaiseAddinBeginShutdown does not throw.
            wrapper.Shutdown += (s, e) => throw failure;
            wrapper.Error += (s, e) => reported = e.Exception;
            module.RaiseAddinBeginShutdown();
            Assert.Same(failure, reported);
        }

        [Fact]
        public void ApplyFixRemovesGetEnabledFromNamedRibbonsOnly()
        {
            const string xml = "<button id=\"b\" getEnabled=\"getEnabled_ADXCallback\"/>";
            var module = new ADXAddinModule();
            module.ApplyFix(new[] { "Microsoft.Outlook.Mail.Read" });
            // Only the first ApplyFix list takes effect, so the Compose ribbon named in the second
            // call keeps its getEnabled.
            module.ApplyFix(new[] { "Microsoft.Outlook.Mail.Compose" });
            // Ribbon ids match regardless of case, and removing the attribute leaves a space
            // before "/>".
            Assert.Equal("<button id=\"b\" />", module.RaiseRibbonBeforeLoad("microsoft.outlook.mail.read", xml));
            Assert.Equal(xml, module.RaiseRibbonBeforeLoad("Microsoft.Outlook.Mail.Compose", xml));
            // After finalize the fix no longer alters the ribbon XML.
            module.RaiseAddinFinalize();
            Assert.Equal(xml, module.RaiseRibbonBeforeLoad("Microsoft.Outlook.Mail.Read", xml));
        }
    }

    public class ToggleStateTests
    {
        private readonly Mailbox box = new Mailbox();

        [Fact]
        public void UserPropertyStrategyWritesYesAndNo()
        {
            var mail = box.Session.AddMailItem(box.Inbox, "M1");
            var strategy = new UserPropertyToggleStatePersistanceStrategy("Encrypt");
            // With no user property present, the default passed in (true) comes back.
            Assert.True(strategy.GetPersistedToggleState(mail, true));
            strategy.PersistToggleState(mail, true);
            // True and false are stored as the text "Yes" and "No".
            Assert.Equal("Yes", mail.UserProperties.Find("Encrypt").Value);
            strategy.PersistToggleState(mail, false);
            Assert.Equal("No", mail.UserProperties.Find("Encrypt").Value);
            Assert.False(strategy.GetPersistedToggleState(mail, true));
            strategy.RemoveToggleState(mail);
            Assert.Null(mail.UserProperties.Find("Encrypt"));
            // Persisting to an object that is not an Outlook item throws, while removing from one
            // is silently ignored.
            Assert.Throws<ArgumentException>(() => strategy.PersistToggleState(new object(), true));
            strategy.RemoveToggleState(new object());
        }

        [Fact]
        public void MapiPropertyStrategyWritesBeforeMonoRefusesTheRelease()
        {
            var mail = box.Session.AddMailItem(box.Inbox, "M1");
            var flag = new PropertyDescription.Bool(new StringNamespaceProvider(Guid.Empty, "Sign"));
            var strategy = new MAPIPropertyToggleStatePersistanceStrategy(flag);
            // The value is written before the ArgumentException, as the read afterwards shows, and
            // removal likewise deletes before throwing.
            Assert.Throws<ArgumentException>(() => strategy.PersistToggleState(mail, true));
            Assert.Equal(true, mail.PropertyAccessor.GetProperty(flag.Namespace));
            Assert.Throws<ArgumentException>(() => strategy.RemoveToggleState(mail));
            Assert.Throws<COMException>(() => mail.PropertyAccessor.GetProperty(flag.Namespace));
        }

        [Fact]
        public void ButtonStateFromItemsThroughItsStrategy()
        {
            var mail = box.Session.AddMailItem(box.Inbox, "M1");
            var events = new ADXOutlookAppEvents();
            var withStrategy = new AdxToggleButtonState(new ADXRibbonButton(), events, false, new UserPropertyToggleStatePersistanceStrategy("Encrypt"));
            // Reading goes through the strategy, and with nothing persisted the button's initial
            // state (false here) is used.
            Assert.False(withStrategy.GetStateFromItem(mail));
            new UserPropertyToggleStatePersistanceStrategy("Encrypt").PersistToggleState(mail, true);
            Assert.True(withStrategy.GetStateFromItem(mail));
            withStrategy.RemoveStateFromItem(mail);
            // After removal, the changed InitialState is what comes back, and reading does not
            // write the property back.
            withStrategy.InitialState = true;
            Assert.True(withStrategy.GetStateFromItem(mail));
            Assert.Null(mail.UserProperties.Find("Encrypt"));

            var without = new AdxToggleButtonState(new ADXRibbonButton(), events, false, null);
            // With a null strategy, both item calls throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => without.GetStateFromItem(mail));
            Assert.Throws<InvalidOperationException>(() => without.RemoveStateFromItem(mail));
        }

        [Fact]
        public void ButtonAskedAgainWhenAnInspectorIsActivated()
        {
            var button = new ADXRibbonButton();
            var events = new ADXOutlookAppEvents();
            new AdxToggleButtonState(button, events, false, null);
            var asked = 0;
            button.OnGetPressed += (s, e) => asked++;
            // Constructing the state subscribes to inspector activation, so one activation makes
            // the button's pressed state be requested once.
            events.RaiseInspectorActivate(new object());
            Assert.Equal(1, asked);
        }
    }
}
