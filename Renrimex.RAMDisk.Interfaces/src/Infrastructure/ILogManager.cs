/*
 * Hands out loggers by name or by type, flushes logging, and sets a LogLevel for each LogTarget.
 */
namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    using System;
    using Renrimex.RAMDisk.Interfaces.Annotations;

    [PublicAPI]
    public interface ILogManager
    {
        IFormalLogger GetLogger(string name);

        IFormalLogger GetLogger(Type type);

        void Flush();

        void SetLogLevel(LogTarget target, LogLevel level);
    }
}
