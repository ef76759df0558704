namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using Renrimex.RAMDisk.Interfaces.Infrastructure;

    /// <summary>
    ///     Represents a model that can scan the event log.
    /// </summary>
    public interface IEventLogScanner : INotifyPropertyChanged
    {
        ReadOnlyCollection<IEventLogEntry> EventLogEntries { get; }

        /// <summary>
        /// Returns an IProgress rather than the entries; matches are read from EventLogEntries.
        /// </summary>
        IProgress Scan(string log, string pattern, int maxEventLogEntries);
    }
}
