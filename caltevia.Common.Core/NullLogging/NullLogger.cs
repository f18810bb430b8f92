/*
 * Provides a logger that accepts every call and does nothing; LogProvider uses it as both its
 * initial wrapper and the replacement when null is set. It implements ILogWrapper for handing out
 * loggers and ILogger for writing, so one type fills both roles. Every level check reports false,
 * every overload from Trace through Fatal has an empty body, and the two factory methods return
 * further NullLogger instances. It keeps no state, so instances are interchangeable and calls from
 * any thread have no effect.
 */
namespace NullLogging
{
    using System;
    using System.Runtime.CompilerServices;

    using caltevia.Common.Core.Logging;

    /// <summary>
    /// The null logger.
    /// 
    /// NOTE: It just does nothing. This class exists so that
    /// LogProvider.Current never returns null and thus
    /// the check logger != null is not required.
    /// </summary>
    internal class NullLogger : ILogWrapper, ILogger
    {
        /// <summary>
        /// Gets a value indicating whether is trace enabled.
        /// </summary>
        public bool IsTraceEnabled
        {
            // Always false, so code that checks IsTraceEnabled before building an expensive
            // message skips that work while this logger is current.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether is debug enabled.
        /// </summary>
        public bool IsDebugEnabled
        {
            // No setting can switch debug output on; to see output, another ILogWrapper must be
            // passed to LogProvider.SetCurrentLogWrapper.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether is info enabled.
        /// </summary>
        public bool IsInfoEnabled
        {
            // Returning false keeps the level check consistent with the Info overloads, which also
            // drop their message and format arguments unread.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether is warn enabled.
        /// </summary>
        public bool IsWarnEnabled
        {
            // Warn calls are discarded as well, so their arguments are never formatted and a bad
            // format string in the message cannot cause an error.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether is error enabled.
        /// </summary>
        public bool IsErrorEnabled
        {
            // Even the error level reports disabled, and an exception passed to Error is ignored,
            // never inspected or rethrown.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether is fatal enabled.
        /// </summary>
        public bool IsFatalEnabled
        {
            // Fatal is treated like every other level: disabled, with the message, exception and
            // arguments all dropped.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return false; }
        }

        /// <summary>
        /// The debug.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Debug(string message, params object[] arguments)
        {
        }

        /// <summary>
        /// The debug.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Debug(Exception exception, string message = "", params object[] arguments)
        {
        }

        /// <summary>
        /// The error.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Error(string message, params object[] arguments)
        {
        }

        /// <summary>
        /// The error.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Error(Exception exception, string message = "", params object[] arguments)
        {
        }

        /// <summary>
        /// The fatal.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Fatal(string message, params object[] arguments)
        {
        }

        /// <summary>
        /// The fatal.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Fatal(Exception exception, string message = "", params object[] arguments)
        {
        }

        /// <summary>
        /// The info.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Info(string message, params object[] arguments)
        {
        }

        /// <summary>
        /// The info.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Info(Exception exception, string message = "", params object[] arguments)
        {
        }

        /// <summary>
        /// The trace.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Trace(string message, params object[] arguments)
        {
        }

        /// <summary>
        /// The trace.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Trace(Exception exception, string message = "", params object[] arguments)
        {
        }

        /// <summary>
        /// The warn.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Warn(string message, params object[] arguments)
        {
        }

        /// <summary>
        /// The warn.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Warn(Exception exception, string message = "", params object[] arguments)
        {
        }

        /// <summary>
        /// The get class logger.
        /// </summary>
        /// <returns>
        /// The <see cref="ILogger"/>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ILogger GetClassLogger()
        {
            // Returns a new silent logger on each call rather than this instance, and records
            // nothing about the calling class. A logger obtained here stays silent even after
            // LogProvider is given a real wrapper, so callers that cache it must fetch a new one
            // after the swap.
            return new NullLogger();
        }

        /// <summary>
        /// The get logger.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns>
        /// The <see cref="ILogger"/>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ILogger GetCustomLogger(string name)
        {
            // The name is ignored, so every custom name gives an equivalent silent logger. As with
            // GetClassLogger, each call creates a new instance that holds no state.
            return new NullLogger();
        }
    }
}
