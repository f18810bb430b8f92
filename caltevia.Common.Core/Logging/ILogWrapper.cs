/*
 * Logging facade contract offering six level checks, two overloads per level and two factories for
 * further loggers. The Is...Enabled flags let callers skip building costly arguments when a level
 * is off. Each level takes either a message with arguments, or an exception first. GetClassLogger
 * and GetCustomLogger hand out ILogger instances with the same level methods.
 */
using System;

namespace caltevia.Common.Core.Logging
{
	/// <summary>
	/// Defines the interface of the Logging wrapper
	/// </summary>
	public interface ILogWrapper
	{
		bool IsTraceEnabled { get; }

		bool IsDebugEnabled { get; }

		bool IsInfoEnabled { get; }

		bool IsWarnEnabled { get; }

		bool IsErrorEnabled { get; }

		bool IsFatalEnabled { get; }

		void Debug(string message, params object[] arguments);

		/// <summary>
		/// The message defaults to empty, so an exception can be logged alone.
		/// </summary>
		void Debug(Exception exception, string message = "", params object[] arguments);

		void Error(string message, params object[] arguments);

		void Error(Exception exception, string message = "", params object[] arguments);

		void Fatal(string message, params object[] arguments);

		void Fatal(Exception exception, string message = "", params object[] arguments);

		void Info(string message, params object[] arguments);

		void Info(Exception exception, string message = "", params object[] arguments);

		void Trace(string message, params object[] arguments);

		void Trace(Exception exception, string message = "", params object[] arguments);

		void Warn(string message, params object[] arguments);

		void Warn(Exception exception, string message = "", params object[] arguments);

		ILogger GetClassLogger();

		ILogger GetCustomLogger(string name);
	}
}
