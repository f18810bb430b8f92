/*
 * Carries an exception as event data; it is set once at construction and read-only afterwards.
 */
namespace caltevia.Common.Core.EventArgs
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The exception event args.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "Because the class name is correct with Exception in it.")]
    public class ExceptionEventArgs : System.EventArgs
    {
        /// <summary>
        /// The exception.
        /// </summary>
        private Exception exception;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionEventArgs"/> class.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExceptionEventArgs(Exception exception)
        {
            // Stored without a null check, so handlers may receive a null Exception if the code
            // raising the event passed one.
            this.Exception = exception;
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        public Exception Exception
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.exception; }
            // The setter is private and only the constructor calls it, so the exception cannot be
            // replaced once the event args exist.
            [MethodImpl(MethodImplOptions.NoInlining)] private set { this.exception = value; }
        }
    }
}
