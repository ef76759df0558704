using System;
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Infrastructure;

namespace Renrimex.Utilities
{
    /// <summary> Static class for obtaining loggers outside of IoC containers </summary>
    public static class DefaultLogManager
    {
        /// <summary> Get a log for a class </summary>
        /// <param name="name"> Log identity </param>
        public static IFormalLogger LoggerFor(string name)
        {
            // This class keeps no state, so loggers come from the same static provider as
            // elsewhere.
            return NLogManagerProvider.LoggerFor(name);
        }

        /// <summary> Get a log for a class </summary>
        /// <param name="type"> Full CLR type name for which log will be created </param>
        public static IFormalLogger LoggerFor(Type type)
        {
            return NLogManagerProvider.LoggerFor(type);
        }

        /// <summary> Flush NLog to disk </summary>
        [PublicAPI]
        public static void FlushLog()
        {
            NLogManagerProvider.FlushLog();
        }

        /// <summary>
        ///     Sets file logging level used.
        ///     This should be called only from main (entry) application.
        ///     It is not advised to call this in library.
        /// </summary>
        [PublicAPI]
        public static void SetFileLogLevel(LogLevel level)
        {
            // Nothing is stored here; every setter hands the level straight to the static
            // NLogManagerProvider, so a call from any library changes the level for every caller
            // of this class.
            NLogManagerProvider.SetFileLogLevel(level);
        }

        /// <summary>
        ///     Sets synchronous console logging level used.
        ///     This should be called only from main (entry) application.
        ///     It is not advised to call this in library.
        /// </summary>
        [PublicAPI]
        public static void SetSyncConsoleLogLevel(LogLevel level)
        {
            NLogManagerProvider.SetSyncConsoleLogLevel(level);
        }

        /// <summary>
        ///     Sets asynchronous console logging level used.
        ///     This should be called only from main (entry) application.
        ///     It is not advised to call this in library.
        /// </summary>
        [PublicAPI]
        public static void SetConsoleLogLevel(LogLevel level)
        {
            // Despite the plain name, this sets the asynchronous console level; the synchronous
            // one goes through SetSyncConsoleLogLevel.
            NLogManagerProvider.SetConsoleLogLevel(level);
        }
    }
}
