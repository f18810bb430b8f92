/*
 * Runs an action once after a delay: Start arms the delay through StartCore, Stop disarms it
 * through StopCore, and OnDelayElapsed, called by a subclass when its timer fires, stops first and
 * then runs the action, so a repeating timer still runs it only once per Start.
 */
namespace caltevia.Common.Core
{
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Base class for actions that run once after a delay.
    /// </summary>
    public abstract class DelayedOneTimeAction
    {
        private readonly TimeSpan delay;
        private readonly Action actionAfter;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected DelayedOneTimeAction(TimeSpan delay, Action actionAfter)
        {
            this.delay = delay;
            this.actionAfter = actionAfter;
        }

        /// <summary>
        /// Gets whether the delay is running and the action still to come.
        /// </summary>
        public bool IsEnabled { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            this.IsEnabled = true;
            this.StartCore(this.delay);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            this.IsEnabled = false;
            this.StopCore();
        }

        protected abstract void StartCore(TimeSpan delay);

        protected abstract void StopCore();

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnDelayElapsed()
        {
            this.Stop();
            this.actionAfter();
        }
    }
}
