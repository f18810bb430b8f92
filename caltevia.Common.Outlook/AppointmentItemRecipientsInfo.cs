/*
 * Adds meeting views to the recipient list: the organizer found among the loaded recipients (or
 * added from the appointment when none was), and a flag telling whether the organizer was among
 * them.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using caltevia.Common.Core;
using caltevia.Common.Outlook.AddressEntries;
using caltevia.Common.Outlook.Extensions;
using Microsoft.Office.Interop.Outlook;

namespace caltevia.Common.Outlook
{
  public class AppointmentItemRecipientsInfo : RecipientsInfo
  {
    private readonly bool wasOrganizerAmongRecipients;

    /// <summary>
    /// Loads the appointment's recipients; when none of them is flagged as organizer, the
    /// organizer's address entry is added as one more recipient.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public AppointmentItemRecipientsInfo( _AppointmentItem appointmentItem, bool resolveSmtpAddresses = false )
    {
      using( COMHelper com = new COMHelper() )
      {
        Recipients recipients = appointmentItem.Recipients;
        com.Add( recipients );
        LoadRecipients( recipients, resolveSmtpAddresses );

        wasOrganizerAmongRecipients = Organizer != null;
        if( !wasOrganizerAmongRecipients )
        {
          AddressEntry organizer = appointmentItem.GetOrganizer();
          com.Add( organizer );
          InternalRecipients.Add( RecipientInfo.FromOutlookAddressEntry( organizer, resolveSmtpAddresses ) );
        }
      }
    }

    public bool WasOrganizerAmongRecipients
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return wasOrganizerAmongRecipients; }
    }

    /// <summary>
    /// First recipient flagged as organizer, or null when there is none.
    /// </summary>
    public RecipientInfo Organizer
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return InternalRecipients.FirstOrDefault( x => x.IsOrganizer ); }
    }
  }
}
