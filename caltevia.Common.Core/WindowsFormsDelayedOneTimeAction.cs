/*
 * Implements the start and stop hooks of DelayedOneTimeAction with a Windows Forms timer, so the
 * delayed action is raised as a Tick on the thread that runs the message loop. StartCore arms the
 * timer with the requested interval and StopCore halts it. Every tick is forwarded to the base
 * class through OnDelayElapsed.
 */
namespace caltevia.Common.Core
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    /// <summary>
    /// Uses a <see cref="Timer"/> to create a <see cref="DelayedOneTimeAction"/>.
    /// </summary>
    public class WindowsFormsDelayedOneTimeAction : DelayedOneTimeAction
    {
        /// <summary>
        /// The timer.
        /// </summary>
        private readonly Timer timer;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsFormsDelayedOneTimeAction"/> class.
        /// </summary>
        /// <param name="delay">
        /// The delay.
        /// </param>
        /// <param name="actionAfter">
        /// The action after the specified delay.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WindowsFormsDelayedOneTimeAction(TimeSpan delay, Action actionAfter)
            : base(delay, actionAfter)
        {
            this.timer = new Timer();
            this.timer.Tick += this.HandleTimerElapsed;
            // The timer stays idle after construction until StartCore sets an interval and starts
            // it.
            this.timer.Enabled = false;
        }

        /// <summary>
        /// Starts the specified delay.
        /// </summary>
        /// <param name="delay">The delay.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void StartCore(TimeSpan delay)
        {
            // The cast drops fractional milliseconds, so 1500.7 ms becomes 1500. The Windows Forms
            // timer rejects an interval below 1, so a delay of less than one millisecond throws
            // here.
            this.timer.Interval = (int)delay.TotalMilliseconds;
            this.timer.Start();
        }

        /// <summary>
        /// Stops all activities deferring the actions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void StopCore()
        {
            this.timer.Stop();
        }

        /// <summary>
        /// Handles the <see cref="Timer"/> elapsed event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.EventArgs"/> instance containing the event data.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleTimerElapsed(object sender, System.EventArgs e)
        {
            // Forwards each tick to the base class; the timer keeps running at its interval until
            // StopCore stops it.
            this.OnDelayElapsed();
        }
    }
}
