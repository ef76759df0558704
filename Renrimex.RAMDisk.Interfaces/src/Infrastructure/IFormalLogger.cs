/*
 * Declares a logger with six levels, Trace through Fatal. Each level takes a message as a
 * delegate, as a composite format string with arguments, or with an exception, and a flag tells
 * whether the level is enabled. Performance also takes a format string and hands back an
 * IDisposable.
 */
namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    using System;
    using Renrimex.RAMDisk.Interfaces.Annotations;

    /// <summary>
    ///     Represents a logger with formatted messages.
    /// </summary>
    [PublicAPI]
    public interface IFormalLogger
    {
        /// <summary>
        /// Callers can test these flags before building a costly message.
        /// </summary>
        bool IsTraceEnabled { get; }

        bool IsDebugEnabled { get; }

        bool IsInfoEnabled { get; }

        bool IsWarnEnabled { get; }

        bool IsErrorEnabled { get; }

        bool IsFatalEnabled { get; }

        string Name { get; }

        /// <summary>
        /// The message comes from a delegate, so the caller does not build the string itself.
        /// </summary>
        void Trace(Func<string> messageFunc);

        /// <summary>
        /// StringFormatMethod lets analysis tools check that message and args match, as with
        /// string.Format.
        /// </summary>
        [StringFormatMethod("message")]
        void Trace(string message, params object[] args);

        void TraceException(string message, Exception exception);

        void Debug(Func<string> messageFunc);

        [StringFormatMethod("message")]
        void Debug(string message, params object[] args);

        void DebugException(string message, Exception exception);

        void Info(Func<string> messageFunc);

        [StringFormatMethod("message")]
        void Info(string message, params object[] args);

        void InfoException(string message, Exception exception);

        void Warn(Func<string> messageFunc);

        [StringFormatMethod("message")]
        void Warn(string message, params object[] args);

        void WarnException(string message, Exception exception);

        void Error(Func<string> messageFunc);

        [StringFormatMethod("message")]
        void Error(string message, params object[] args);

        void ErrorException(string message, Exception exception);

        void Fatal(Func<string> messageFunc);

        [StringFormatMethod("message")]
        void Fatal(string message, params object[] args);

        void FatalException(string message, Exception exception);

        /// <summary>
        /// Returns an IDisposable, so a caller can wrap the timed work in a using block.
        /// </summary>
        [StringFormatMethod("message")]
        IDisposable Performance(string message, params object[] args);
    }
}
