namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    /// <summary>
    ///     Log levels, in the order of NLog's ordinals.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// These values must keep NLog's ordinals so that levels convert by number.
        /// </summary>
        Trace = 0,
        Debug = 1,
        Info = 2,
        Warn = 3,
        Error = 4,
        Fatal = 5
    }
}
