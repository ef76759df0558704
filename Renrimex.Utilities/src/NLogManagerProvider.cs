/*
 * Builds one NLog configuration and hands out loggers that implement IFormalLogger. The static
 * constructor creates a rolling file target, a colored console target and an asynchronous wrapper
 * around that console, and adds one rule per target. The rules are kept in static fields so that
 * SetLogLevel can later change each target's threshold. LoggerFor asks NLog for NLogProvider
 * instances, which add invariant-culture formatting, lazily built messages and timed Performance
 * blocks. NullLogger and NullLogManager offer a no-op implementation of the same interfaces.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;
using LogLevel = Renrimex.RAMDisk.Interfaces.Infrastructure.LogLevel;

namespace Renrimex.Utilities
{
    /// <summary>
    /// Exported through MEF as ILogManager. Its instance methods only forward to the static
    /// members, so every instance shares the same rules and NLog configuration.
    /// </summary>
    [Export(typeof(ILogManager))]
    internal class NLogManagerProvider : ILogManager
    {
        /// <summary>
        /// Fields are separated by pipes: date, thread id, uppercase level, logger name and
        /// message. When an exception is attached, its type, message and stack trace are appended,
        /// followed by up to 5 inner exceptions with their type, message and method.
        /// </summary>
        private const string DefaultLogLayout =
            "${longdate}|${threadid}|${level:uppercase=true}|${logger}|${message}" +
            "${onexception:|${exception:format=type,message,stacktrace:innerFormat=type,message,method:"
            + "maxInnerExceptionLevel=5}}";

        private const string DefaultExceptionLayout =  // Invent our own default exception layout, it's better than NLog's one
            "${exception:format=type,message,stacktrace:" +
            "innerFormat=type,message,method:maxInnerExceptionLevel=5}";

        // We need to keep track of rules because users can change log levels on per-target basis later on
        private static readonly LoggingRule FileRule;
        /// <summary>
        /// Points straight at the colored console target, while AsyncConsoleRule points at its
        /// asynchronous wrapper, so both rules end up on the same console.
        /// </summary>
        private static readonly LoggingRule SyncConsoleRule;
        private static readonly LoggingRule AsyncConsoleRule;

        /// <summary>
        /// Keys are held weakly, so an entry goes away once its logger is collected.
        /// GetOrCreateValue builds a LoggerIdentity the first time a logger is seen.
        /// </summary>
        private static readonly ConditionalWeakTable<IFormalLogger, LoggerIdentity> LoggerIdentities =
            new ConditionalWeakTable<IFormalLogger, LoggerIdentity>();

        /// <summary>
        /// Read through AppSettings.GetAppSetting with an expression naming this property. When it
        /// is true, the static constructor does not install its own configuration.
        /// </summary>
        private static bool UseNLogConfig
        {
            get
            {
                return AppSettings.GetAppSetting(() => UseNLogConfig);
            }
        }

        /// <summary>
        /// Chooses the file rule's threshold in the static constructor: Info when true and Error
        /// when false, since dbg is always false.
        /// </summary>
        private static bool VerboseLogging
        {
            get
            {
                return AppSettings.GetAppSetting(() => VerboseLogging);
            }
        }

        /// <summary>
        /// Runs once, before the first use of the class. Because dbg is a local fixed at false, the
        /// results are: the console writes to the error stream, the file rule starts at Info or
        /// Error, the async console rule is Off, and the sync console rule passes Fatal only.
        /// </summary>
        static NLogManagerProvider()
        {
            #region Analysis disable ConvertToConstant.Local

            // ReSharper disable ConvertToConstant.Local
            var dbg = false;
            // ReSharper restore ConvertToConstant.Local
            #endregion

            var config = new LoggingConfiguration();
            // Writes to logs/current.log under the base directory. Past 5,000,000 bytes the file
            // is archived as log.N.txt with rolling numbering, and at most 5 archives are kept.
            var file = new FileTarget
            {
                Name = "file",
                FileName = "${basedir}/logs/current.log",
                ArchiveFileName = "${basedir}/logs/log.{#}.txt",
                ArchiveAboveSize = 5*1000*1000,
                ArchiveNumbering = ArchiveNumberingMode.Rolling,
                MaxArchiveFiles = 5,
                ConcurrentWrites = true,
                FileAttributes = Win32FileAttributes.NotContentIndexed,
                Layout = DefaultLogLayout
            };
            config.AddTarget("file", file);

            var cc = new ColoredConsoleTarget
            {
                Name = "cc",
                ErrorStream = !dbg,
                Layout = DefaultLogLayout
            };
            config.AddTarget("cc", cc);

            // Queues events and passes them to the console target on a background thread.
            // Flushing, through FlushLog, pushes out whatever is still queued.
            var acc = new AsyncTargetWrapper(cc)
            {
                Name = "acc"
            };
            config.AddTarget("acc", acc);

            // Each rule is stored in its static field inside the same expression that adds it. A
            // rule with a minimum level enables that level and every level above it.
            config.LoggingRules.Add(
                FileRule = new LoggingRule("*", VerboseLogging ? (dbg ? NLog.LogLevel.Trace : NLog.LogLevel.Info) : NLog.LogLevel.Error, file));
            config.LoggingRules.Add(
                AsyncConsoleRule = new LoggingRule("*", dbg ? NLog.LogLevel.Debug : NLog.LogLevel.Off, acc));
            config.LoggingRules.Add(
                SyncConsoleRule = new LoggingRule("*", dbg ? NLog.LogLevel.Off : NLog.LogLevel.Fatal, cc));

            // When UseNLogConfig is true, the configuration built above is left unused and NLog
            // keeps whatever configuration it loads itself.
            if (!UseNLogConfig)
            {
                LogManager.Configuration = config;
            }
        }


        /// <summary>
        /// Walks every level from Trace to Fatal, disabling those below the requested level and
        /// enabling the rest. For example, Warn disables Trace, Debug and Info and enables Warn,
        /// Error and Fatal. This relies on the integer value of each LogLevel matching NLog's
        /// ordinal for that level.
        /// </summary>
        private static void SetLogLevel([NotNull] LoggingRule rule, LogLevel level)
        {
            if (rule == null) throw new ArgumentNullException("rule");

            for (var i = LogLevel.Trace; i <= LogLevel.Fatal; i = i + 1)
            {
                var logLevel = NLog.LogLevel.FromOrdinal((int) i);
                if (i < level)
                {
                    rule.DisableLoggingForLevel(logLevel);
                }
                else
                {
                    rule.EnableLoggingForLevel(logLevel);
                }
            }
            // Loggers that already exist keep their resolved targets until NLog is told to
            // reconfigure them. Without this call, the change would reach only loggers created
            // later.
            LogManager.ReconfigExistingLoggers();
        }

        public static void SetFileLogLevel(LogLevel level)
        {
            SetLogLevel(FileRule, level);
        }

        public static void SetSyncConsoleLogLevel(LogLevel level)
        {
            SetLogLevel(SyncConsoleRule, level);
        }

        public static void SetConsoleLogLevel(LogLevel level)
        {
            SetLogLevel(AsyncConsoleRule, level);
        }


        /// <summary>
        /// Passing typeof(NLogProvider) makes NLog create instances of that class, which is why the
        /// cast to IFormalLogger succeeds. NLog caches loggers by name, so asking for the same name
        /// again returns the same instance and the same identity. Reading Referenced increments it,
        /// so the trace line shows how many times that logger has been requested.
        /// </summary>
        internal static IFormalLogger LoggerFor(string name)
        {
            var logger = (IFormalLogger) LogManager.GetLogger(name, typeof(NLogProvider));
            var identity = LoggerIdentities.GetOrCreateValue(logger);
            logger.Trace("New {0} logger ID {1} created, {2} references",
                         name, identity.Id, identity.Referenced);
            return logger;
        }

        internal static IFormalLogger LoggerFor(Type type)
        {
            // Uses only Namespace and the type's own Name. A nested type therefore drops its
            // enclosing type, and a type with no namespace yields a name such as ".Foo", because a
            // null namespace concatenates as empty.
            return LoggerFor(type.Namespace + "." + type.Name);
        }

        internal static void FlushLog()
        {
            LogManager.Flush();
        }


        public IFormalLogger GetLogger(string name)
        {
            return LoggerFor(name);
        }

        public IFormalLogger GetLogger(Type type)
        {
            return LoggerFor(type);
        }

        public void Flush()
        {
            FlushLog();
        }

        /// <summary>
        /// LogTarget.Console maps to the asynchronous console rule and SyncConsole to the direct
        /// one. Any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetLogLevel(LogTarget target, LogLevel level)
        {
            switch (target)
            {
                case LogTarget.File:
                    SetFileLogLevel(level);
                    break;

                case LogTarget.Console:
                    SetConsoleLogLevel(level);
                    break;

                case LogTarget.SyncConsole:
                    SetSyncConsoleLogLevel(level);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("target");
            }
        }

        /// <summary>
        /// Id comes from a static counter shared by all identities and incremented atomically, so
        /// loggers are numbered 1, 2, 3 and so on in order of first lookup. Referenced counts up on
        /// every read, so the first LoggerFor call for a name reports 1.
        /// </summary>
        [UsedImplicitly]
        private class LoggerIdentity
        {
            private static long _id;
            private long _references;

            public long Id
            {
                get; private set;
            }

            public long Referenced
            {
                get
                {
                    return Interlocked.Increment(ref _references);
                }
            }

            public LoggerIdentity()
            {
                _references = 0;
                Id = Interlocked.Increment(ref _id);
            }
        }
    }

    // Formal log provider implementation
    internal class NLogProvider : Logger, IFormalLogger
    {
        // IFormalLogger

        #region Formal interfaces

        // ReSharper disable once RedundantNameQualifier
        void IFormalLogger.TraceException(string message, Exception exception)
        {
            // Like every explicit IFormalLogger member in this region, this forwards to the
            // inherited NLog Logger member of the same name.
            base.TraceException(message, exception);
        }

        // ReSharper disable once RedundantNameQualifier
        void IFormalLogger.DebugException(string message, Exception exception)
        {
            base.DebugException(message, exception);
        }

        // ReSharper disable once RedundantNameQualifier
        void IFormalLogger.InfoException(string message, Exception exception)
        {
            base.InfoException(message, exception);
        }

        // ReSharper disable once RedundantNameQualifier
        void IFormalLogger.WarnException(string message, Exception exception)
        {
            base.WarnException(message, exception);
        }

        // ReSharper disable once RedundantNameQualifier
        void IFormalLogger.ErrorException(string message, Exception exception)
        {
            base.ErrorException(message, exception);
        }

        // ReSharper disable once RedundantNameQualifier
        void IFormalLogger.FatalException(string message, Exception exception)
        {
            base.FatalException(message, exception);
        }

        bool IFormalLogger.IsTraceEnabled { get { return base.IsTraceEnabled; } }
        bool IFormalLogger.IsDebugEnabled { get { return base.IsDebugEnabled; } }
        bool IFormalLogger.IsInfoEnabled { get { return base.IsInfoEnabled; } }
        bool IFormalLogger.IsWarnEnabled { get { return base.IsWarnEnabled; } }
        bool IFormalLogger.IsErrorEnabled { get { return base.IsErrorEnabled; } }
        bool IFormalLogger.IsFatalEnabled { get { return base.IsFatalEnabled; } }
        string IFormalLogger.Name { get { return base.Name; } }

        #endregion

        /// <summary> Little helper class for measuring performance/timings </summary>
        private sealed class PerformanceBlock : IDisposable
        {
            private readonly IFormalLogger _owner;
            private readonly string _message;
            private readonly Stopwatch _stopwatch;
            private bool _disposed;


            /// <summary>
            /// Starts already disposed and allocates no stopwatch, so Dispose does nothing.
            /// Performance returns this form when Trace is disabled.
            /// </summary>
            public PerformanceBlock()
            {
                _disposed = true;
            }

            public PerformanceBlock([NotNull] IFormalLogger owner, string message)
            {
                _owner = owner;
                _message = message;
                _stopwatch = Stopwatch.StartNew();
                _disposed = false;
            }

            /// <summary>
            /// Only the first Dispose logs, at Trace level through the owner, in the form "message
            /// [elapsed TimeSpan, milliseconds ms]". Later calls return at once.
            /// </summary>
            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;

                _stopwatch.Stop();
                _owner.Trace("{0} [{1}, {2} ms]", _message,
                                                  _stopwatch.Elapsed, _stopwatch.ElapsedMilliseconds
                            );
            }
        }

#region Inherited methods

        /// <summary>
        /// messageFunc is invoked only when the level is enabled, so the cost of building the
        /// string is skipped when Trace is off. The same pattern holds for every Func overload
        /// below.
        /// </summary>
        public void Trace(Func<string> messageFunc)
        {
            if (IsTraceEnabled)
            {
                Trace(CultureInfo.InvariantCulture, messageFunc(), new object[] {});
            }
        }

        /// <summary>
        /// Formats with the invariant culture, so numbers and dates in args render the same
        /// whatever the thread's culture. Each string overload below does the same.
        /// </summary>
        public void Trace(string message, params object[] args)
        {
            Trace(CultureInfo.InvariantCulture, message, args);
        }

        public void Debug(Func<string> messageFunc)
        {
            if (IsDebugEnabled)
            {
                Debug(CultureInfo.InvariantCulture, messageFunc(), new object[] {});
            }
        }

        public void Debug(string message, params object[] args)
        {
            Debug(CultureInfo.InvariantCulture, message, args);
        }

        public void Info(Func<string> messageFunc)
        {
            if (IsInfoEnabled)
            {
                Info(CultureInfo.InvariantCulture, messageFunc(), new object[] {});
            }
        }

        public void Info(string message, params object[] args)
        {
            Info(CultureInfo.InvariantCulture, message, args);
        }

        public void Warn(Func<string> messageFunc)
        {
            if (IsWarnEnabled)
            {
                Warn(CultureInfo.InvariantCulture, messageFunc(), new object[] {});
            }
        }

        public void Warn(string message, params object[] args)
        {
            Warn(CultureInfo.InvariantCulture, message, args);
        }

        public void Error(Func<string> messageFunc)
        {
            if (IsErrorEnabled)
            {
                Error(CultureInfo.InvariantCulture, messageFunc(), new object[] {});
            }
        }

        public void Error(string message, params object[] args)
        {
            Error(CultureInfo.InvariantCulture, message, args);
        }

        public void Fatal(Func<string> messageFunc)
        {
            if (IsFatalEnabled)
            {
                Fatal(CultureInfo.InvariantCulture, messageFunc(), new object[] {});
            }
        }

        public void Fatal(string message, params object[] args)
        {
            Fatal(CultureInfo.InvariantCulture, message, args);
        }

        /// <summary>
        /// Meant for a using block: timing starts here and is logged when the block is disposed.
        /// When args are present, the message is formatted once up front. When Trace is disabled,
        /// the returned block is inert and no stopwatch runs.
        /// </summary>
        public IDisposable Performance(string message, params object[] args)
        {
            message.AssertNotNull("message");
            args.AssertNotNull("args");

            if (IsTraceEnabled)
            {
                return args.Length <= 0
                           ? new PerformanceBlock(this, message)
                           : new PerformanceBlock(this, string.Format(CultureInfo.InvariantCulture, message, args));
            }
            return new PerformanceBlock();
        }
#endregion
    }

    // Fallback Null logger
    internal class NullLogger : IFormalLogger
    {
        #region Fallback logger

        /// <summary> Little helper class for measuring performance/timings </summary>
        private sealed class NullPerfTracker : IDisposable
        {
            public void Dispose()
            {
                // Intentionally left empty, no-op
            }
        }

        /// <summary>
        /// Every Is*Enabled returns false, so callers that check first skip building messages, and
        /// Name is empty.
        /// </summary>
        public bool IsTraceEnabled { get { return false; } }
        public bool IsDebugEnabled { get { return false; } }
        public bool IsInfoEnabled { get { return false; } }
        public bool IsWarnEnabled { get { return false; } }
        public bool IsErrorEnabled { get { return false; } }
        public bool IsFatalEnabled { get { return false; } }
        public string Name { get { return ""; } }

        public void Trace(Func<string> messageFunc)
        {
            // Intentionally left empty, no-op
        }

        public void TraceException(string message, Exception exception)
        {
            // Intentionally left empty, no-op
        }

        public void Trace(string message, params object[] args)
        {
            // Intentionally left empty, no-op
        }

        public void Debug(Func<string> messageFunc)
        {
            // Intentionally left empty, no-op
        }

        public void DebugException(string message, Exception exception)
        {
            // Intentionally left empty, no-op
        }

        public void Debug(string message, params object[] args)
        {
            // Intentionally left empty, no-op
        }

        public void Info(Func<string> messageFunc)
        {
            // Intentionally left empty, no-op
        }

        public void InfoException(string message, Exception exception)
        {
            // Intentionally left empty, no-op
        }

        public void Info(string message, params object[] args)
        {
            // Intentionally left empty, no-op
        }

        public void Warn(Func<string> messageFunc)
        {
            // Intentionally left empty, no-op
        }

        public void WarnException(string message, Exception exception)
        {
            // Intentionally left empty, no-op
        }

        public void Warn(string message, params object[] args)
        {
            // Intentionally left empty, no-op
        }

        public void Error(Func<string> messageFunc)
        {
            // Intentionally left empty, no-op
        }

        public void ErrorException(string message, Exception exception)
        {
            // Intentionally left empty, no-op
        }

        public void Error(string message, params object[] args)
        {
            // Intentionally left empty, no-op
        }

        public void Fatal(Func<string> messageFunc)
        {
            // Intentionally left empty, no-op
        }

        public void FatalException(string message, Exception exception)
        {
            // Intentionally left empty, no-op
        }

        public void Fatal(string message, params object[] args)
        {
            // Intentionally left empty, no-op
        }

        /// <summary>
        /// Returns a new no-op disposable on each call, so a using block over it costs nothing
        /// beyond the allocation.
        /// </summary>
        public IDisposable Performance(string message, params object[] args)
        {
            return new NullPerfTracker();
        }

        #endregion
    }

    /// <summary>
    /// Hands out a fresh NullLogger on each call, with no caching. Flush and SetLogLevel do
    /// nothing, which makes this a drop-in ILogManager that silences all logging.
    /// </summary>
    public class NullLogManager : ILogManager
    {
        #region Null Log Manager

        public IFormalLogger GetLogger(string name)
        {
            return new NullLogger();
        }

        public IFormalLogger GetLogger(Type type)
        {
            return new NullLogger();
        }

        public void Flush()
        {
        }

        public void SetLogLevel(LogTarget target, LogLevel level)
        {
        }

        #endregion
    }
}
