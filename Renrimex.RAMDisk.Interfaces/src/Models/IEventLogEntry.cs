namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System;
    using System.Diagnostics;

    /// <summary>
    ///     Describes a single entry in the event log
    /// </summary>
    public interface IEventLogEntry
    {
        /// <summary>
        /// Uses the System.Diagnostics entry type, so values follow Windows event log levels.
        /// </summary>
        EventLogEntryType EntryType { get; }

        DateTime TimeGenerated { get; }

        string Source { get; }

        string Message { get; }
    }
}
