/*
 * Holds the process-wide ILogWrapper behind a ReaderWriterLockSlim, so many threads can read
 * Current at once while SetCurrentLogWrapper takes the exclusive lock to swap it. The static
 * constructor installs a NullLogger, and a null argument to the setter installs a new one.
 */
namespace caltevia.Common.Core.Logging
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Threading;

    using NullLogging;

    /// <summary>
    /// The log provider.
    /// </summary>
    [SuppressMessage("ReSharper", "MethodOverloadWithOptionalParameter", Justification = "Is intended. (TR)")]
    [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Logging", Justification = "Technical term. (TR)")]
    public static class LogProvider
    {
        /// <summary>
        /// The current log wrapper lock.
        /// </summary>
        private static readonly ReaderWriterLockSlim CurrentLogWrapperLock;

        /// <summary>
        /// The current log wrapper.
        /// </summary>
        private static ILogWrapper currentLogWrapper;

        /// <summary>
        /// Initializes static members of the <see cref="LogProvider"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static LogProvider()
        {
            LogProvider.CurrentLogWrapperLock = new ReaderWriterLockSlim();
            // This is set before any caller can read Current, because the static constructor runs
            // before the class is first used.
            LogProvider.currentLogWrapper = new NullLogger();
        }

        /// <summary>
        /// Gets Current.
        /// </summary>
        public static ILogWrapper Current
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    LogProvider.CurrentLogWrapperLock.EnterReadLock();
                    // Only the reference is read under the lock. A caller keeps whatever wrapper
                    // it received, even if another thread swaps it afterwards.
                    return LogProvider.currentLogWrapper;
                }
                finally
                {
                    LogProvider.CurrentLogWrapperLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Sets the current log wrapper.
        /// </summary>
        /// <param name="logger">
        /// The log wrapper.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCurrentLogWrapper(ILogWrapper logger)
        {
            try
            {
                LogProvider.CurrentLogWrapperLock.EnterWriteLock();
                // Passing null installs a silent logger rather than storing null, so
                // SetCurrentLogWrapper(null) effectively turns logging off.
                if (logger != null)
                {
                    LogProvider.currentLogWrapper = logger;
                }
                else
                {
                    LogProvider.currentLogWrapper = new NullLogger();
                }
            }
            finally
            {
                LogProvider.CurrentLogWrapperLock.ExitWriteLock();
            }
        }
    }
}
