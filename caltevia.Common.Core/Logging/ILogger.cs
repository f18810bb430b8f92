/*
 * Offers the same level checks and logging overloads as ILogWrapper, but no factories, so code
 * given an ILogger can log but cannot create further loggers. Each level takes either a message
 * with arguments or an exception first.
 */
using System;

namespace caltevia.Common.Core.Logging
{
	/// <summary>
	/// Encapsulate the actual logger which is not needed in the code.
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Test before logging when arguments are costly, since each params call allocates an
		/// array.
		/// </summary>
		bool IsTraceEnabled { get; }

		bool IsDebugEnabled { get; }

		bool IsInfoEnabled { get; }

		bool IsWarnEnabled { get; }

		bool IsErrorEnabled { get; }

		bool IsFatalEnabled { get; }

		void Debug(string message, params object[] arguments);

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
	}
}
