/*
 * Adds meeting views to the recipient list: the organizer found among the loaded recipients, and a
 * flag telling whether the organizer was among them.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using caltevia.Common.Outlook.AddressEntries;

namespace caltevia.Common.Outlook
{
  public class AppointmentItemRecipientsInfo : RecipientsInfo
  {
    private readonly bool wasOrganizerAmongRecipients;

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
