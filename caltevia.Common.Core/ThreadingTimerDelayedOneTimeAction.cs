/*
 * Runs the base class's delayed action with a one-shot System.Threading.Timer: StartCore arms it
 * for the delay with no repeat, and StopCore disarms it. The timer fires on a thread-pool thread,
 * so its callback posts to the SynchronizationContext captured at construction, and the action
 * runs only if IsEnabled is still true when the posted call arrives.
 */
using System;
using System.Threading;

namespace caltevia.Common.Core
{
  /// <summary>
  /// A more efficient version if the overridden methods are executed from the same thread.
  /// Start and Stop should be always called from the Dispatcher thread.
  /// </summary>
  public class ThreadingTimerDelayedOneTimeAction : DelayedOneTimeAction
  {
    public ThreadingTimerDelayedOneTimeAction(TimeSpan delay, Action actionAfter)
      : base(delay, actionAfter)
    {
      // Without a current context, the plain SynchronizationContext posts to the thread pool
      // instead of the creating thread.
      this.synchronizationContext = SynchronizationContext.Current ?? new SynchronizationContext();
      this.timer = new Timer(this.TimerElapsed);
    }

    protected override void StartCore(TimeSpan delay)
    {
      this.timer.Change(delay, TimeSpan.FromMilliseconds(Timeout.Infinite));
    }

    protected override void StopCore()
    {
      this.timer.Change(Timeout.Infinite, Timeout.Infinite);
    }

    private void TimerElapsed(Object obj)
    {
      this.synchronizationContext.Post(this.PostElapsed, null);
    }

    private void PostElapsed(Object obj)
    {
      // Checked on the posted thread because the timer callback does not check it, and a posted
      // call can arrive after the action was turned off.
      if (IsEnabled) {
        OnDelayElapsed();
      }
    }

    private readonly Timer timer;
    private readonly SynchronizationContext synchronizationContext;
  }
}
