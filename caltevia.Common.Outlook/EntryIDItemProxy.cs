/*
 * Keeps references to mail items and folders as an entry ID and store ID pair, so the live COM
 * object can be fetched again later from a NameSpace session. The non-generic base owns the two
 * IDs and one shared comparer that defines equality and hashing for every proxy, so proxies work
 * as dictionary keys or set members. The generic layer gets the object through a subclass's
 * GetItemInternal and checks its type, releasing any COM object it does not return. MailItemProxy
 * and FolderProxy supply the Outlook lookup for each kind of object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using caltevia.Common.Core;
using caltevia.Common.Outlook;

namespace caltevia.Common.Outlook
{
  public abstract class EntryIDItemProxyBase : IEquatable<EntryIDItemProxyBase>
  {
    /// <summary>
    /// Single comparer shared by Equals, GetHashCode and the public EntryIDItemProxyComparer
    /// property, so all three always agree.
    /// </summary>
    private static readonly IEqualityComparer<EntryIDItemProxyBase> entryIDItemProxyComparer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static EntryIDItemProxyBase()
    {
      entryIDItemProxyComparer = new EntryIDItemProxyCompare();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected EntryIDItemProxyBase( string entryID, string storeID )
    {
      EntryID = entryID;
      StoreID = storeID;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Equals( EntryIDItemProxyBase other )
    {
      return entryIDItemProxyComparer.Equals( this, other );
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool Equals( object obj )
    {
      // Any object that is not an EntryIDItemProxyBase, null included, compares unequal.
      return obj is EntryIDItemProxyBase && Equals( obj as EntryIDItemProxyBase );
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override int GetHashCode()
    {
      return entryIDItemProxyComparer.GetHashCode( this );
    }

    private sealed class EntryIDItemProxyCompare : EqualityComparer<EntryIDItemProxyBase>
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public override bool Equals( EntryIDItemProxyBase e, EntryIDItemProxyBase o )
      {
        if( ReferenceEquals( e, o ) )
          return true;
        if ( e == null )
          return false;
        if ( o == null )
          return false;
        // Proxies of different runtime types never match, so a MailItemProxy and a FolderProxy
        // carrying the same two IDs are unequal.
        if( e.GetType() != o.GetType() )
          return false;

        // Both IDs are compared ordinally and case-sensitively, and two null IDs count as equal.
        return string.Equals( e.EntryID, o.EntryID ) && string.Equals( e.StoreID, o.StoreID );
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override int GetHashCode( EntryIDItemProxyBase e )
      {
        // A null ID contributes 0, so a proxy with both IDs null hashes to 0; multiplying the
        // entry hash by 397 before the XOR keeps swapped entry and store values from usually
        // colliding.
        return ( ( e.EntryID != null ? e.EntryID.GetHashCode() : 0 ) * 397 ) ^ ( e.StoreID != null ? e.StoreID.GetHashCode() : 0 );
      }
    }

    public string EntryID
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }

    public static IEqualityComparer<EntryIDItemProxyBase> EntryIDItemProxyComparer
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return entryIDItemProxyComparer; }
    }

    public string StoreID
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }
  }

  public abstract class EntryIDItemProxyBase<TItem, TSession> : EntryIDItemProxyBase
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected EntryIDItemProxyBase( string entryID, string storeID )
      : base( entryID, storeID )
    {}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public TItem GetItem( TSession session )
    {
      // The subclass does the lookup; the result is returned only when it is a TItem, otherwise it
      // is released here and default is returned, so the caller owns any COM object it receives.
      object item = GetItemInternal( session );

      try
      {
        if ( item is TItem )
          return (TItem)item;
      }
      catch
      {
        // If the type check throws, the fetched object is released before the exception
        // propagates, so no COM reference is left behind.
        if ( item != null && Marshal.IsComObject( item ) )
          Marshal.ReleaseComObject( item );

        throw;
      }

      if ( item != null && Marshal.IsComObject( item ) )
        Marshal.ReleaseComObject( item );

      return default( TItem );
    }

    protected abstract object GetItemInternal( TSession session );
  }

  public abstract class OLEntryIDItemProxyBase<TItem> : EntryIDItemProxyBase<TItem, NameSpace>
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected OLEntryIDItemProxyBase( string entryID, string storeID )
      : base( entryID, storeID )
    {}
  }

  public class MailItemProxy : OLEntryIDItemProxyBase<MailItem>
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public MailItemProxy( string entryID, string storeID )
      : base( entryID, storeID )
    {}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static MailItemProxy Create( MailItem item )
    {
      object parentOfItem = null;

      try
      {
        // The parent is read only to get the store ID; the finally block releases it whether or
        // not a proxy is built.
        parentOfItem = item.Parent;

        MAPIFolder folder = parentOfItem as MAPIFolder;

        // Returns null when the item's parent is not a folder, since no store ID is available
        // then.
        return ( folder == null ) ? null : new MailItemProxy( item.EntryID, folder.StoreID );
      }
      finally
      {
        if( parentOfItem != null && Marshal.IsComObject( parentOfItem ) )
          Marshal.ReleaseComObject( parentOfItem );
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override object GetItemInternal( NameSpace session )
    {
      return session.GetItemFromID( EntryID, StoreID );
    }
  }

  public partial class FolderProxy : OLEntryIDItemProxyBase<MAPIFolder>
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public FolderProxy( string entryID, string storeID )
      : base( entryID, storeID )
    {}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public FolderProxy( MAPIFolder folder )
      : this( folder.EntryID, folder.StoreID )
    {}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static FolderProxy Create( MAPIFolder folder )
    {
      return new FolderProxy( folder );
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override object GetItemInternal( NameSpace session )
    {
      return session.GetFolderFromID( EntryID, StoreID );
    }
  }
}
