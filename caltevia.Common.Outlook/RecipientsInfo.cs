/*
 * Copies an Outlook Recipients collection into a list of RecipientInfo objects and exposes it
 * read-only, either whole or filtered down to remote recipients.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Office.Interop.Outlook;
using caltevia.Common.Core;
using caltevia.Common.Outlook.AddressEntries;

namespace caltevia.Common.Outlook
{
  public class RecipientsInfo
  {
    private readonly List<RecipientInfo> internalRecipients;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected RecipientsInfo()
    {
      internalRecipients = new List<RecipientInfo>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RecipientsInfo( Recipients recipients, bool resolveSmtpAddresses = false )
      : this()
    {
      LoadRecipients( recipients, resolveSmtpAddresses );
    }

    /// <summary>
    /// Returns a read-only wrapper over the live list, so it reflects a later reload.
    /// </summary>
    public ReadOnlyCollection<RecipientInfo> Recipients
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return InternalRecipients.AsReadOnly(); }
    }

    /// <summary>
    /// Builds a new snapshot on each read, leaving out the organizer and recipients deleted on the
    /// current exception.
    /// </summary>
    public ReadOnlyCollection<RecipientInfo> ActualRemoteRecipients
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return InternalRecipients.Where( x => !x.IsOrganizer && !x.IsDeletedOnCurrentException ).ToList().AsReadOnly(); }
    }

    protected List<RecipientInfo> InternalRecipients
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return internalRecipients; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void LoadRecipients( Recipients recipients, bool resolveSmtpAddresses )
    {
      // Cleared first so a reload replaces entries instead of appending; an empty collection
      // leaves the list empty.
      InternalRecipients.Clear();

      // The COM collection is indexed from 1, so the loop runs from 1 through Count inclusive.
      for( int i = 1; i <= recipients.Count; ++i )
      {
        // Each recipient is registered with a helper that is disposed at the end of the iteration,
        // after its RecipientInfo has been built.
        using( COMHelper com = new COMHelper() )
        {
          Recipient recipient = recipients[i];
          com.Add( recipient );

          this.InternalRecipients.Add( new RecipientInfo( recipient, resolveSmtpAddresses ) );
        }
      }
    }
  }
}
