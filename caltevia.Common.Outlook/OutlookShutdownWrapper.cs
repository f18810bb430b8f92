/*
 * Raises a single Shutdown event when the host closes, choosing the host signal that fits its
 * shutdown mode: with fast shutdown on host major version 14 or later it reacts to the
 * application's Quit event, otherwise to the add-in module's begin-shutdown event. Exceptions from
 * either path, including ones thrown by Shutdown subscribers, are caught and reported through the
 * Error event instead of reaching the host.
 */
using System;
using System.Runtime.CompilerServices;
using AddinExpress.MSO;
using caltevia.Common.Core.EventArgs;

namespace caltevia.Common.Outlook
{
  public class OutlookShutdownWrapper
  {
    private ADXAddinModule addinModule;
    private ADXOutlookAppEvents outlookAppEvents;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public OutlookShutdownWrapper( ADXAddinModule addinModule, ADXOutlookAppEvents outlookAppEvents )
    {
      this.addinModule = addinModule;
      this.outlookAppEvents = outlookAppEvents;

      this.addinModule.AddinBeginShutdown += AddinBeginShutdownHandler;
      this.outlookAppEvents.Quit += QuitHandler;
    }

    public class ShutdownEventArgs : EventArgs
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public ShutdownEventArgs( bool newFastShutdownBehavior )
      {
        NewFastShutdownBehavior = newFastShutdownBehavior;
      }

      public bool NewFastShutdownBehavior
      {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get;
        [MethodImpl(MethodImplOptions.NoInlining)]
        private set;
      }
    }

    public event EventHandler<ExceptionEventArgs> Error;
    public event EventHandler<ShutdownEventArgs> Shutdown;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void RaiseError( ExceptionEventArgs e )
    {
      // With no subscriber the caught exception is dropped silently.
      if( Error != null )
        Error( this, e );
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void RaiseShutdown( ShutdownEventArgs e )
    {
      if( Shutdown != null )
        Shutdown( this, e );
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsFastShutdownBehaviorAllowed()
    {
      return addinModule.HostMajorVersion >= 14 && addinModule.OutlookShutdownBehavior == OutlookShutdownBehavior.Fast;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AddinBeginShutdownHandler( object sender, EventArgs e )
    {
      try
      {
        // Each handler acts only in its own mode, so for a fixed mode only one of the two paths
        // raises Shutdown.
        if( !IsFastShutdownBehaviorAllowed() )
          OnShutdown();
      }
      catch( Exception x )
      {
        RaiseError( new ExceptionEventArgs( x ) );
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void QuitHandler( object sender, EventArgs e )
    {
      try
      {
        if( IsFastShutdownBehaviorAllowed() )
          OnShutdown();
      }
      catch( Exception x )
      {
        RaiseError( new ExceptionEventArgs( x ) );
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnShutdown()
    {
      // Read before the fields are cleared, because the check dereferences addinModule.
      bool fastShutdown = IsFastShutdownBehaviorAllowed();

      // Detaching both handlers makes this run at most once, even if the other host event fires
      // later.
      addinModule.AddinBeginShutdown -= AddinBeginShutdownHandler;
      outlookAppEvents.Quit -= QuitHandler;

      addinModule = null;
      outlookAppEvents = null;

      RaiseShutdown( new ShutdownEventArgs( fastShutdown ) );
    }
  }
}
