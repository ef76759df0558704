/*
 * Scans an event log from its newest entry backwards, on a background operation. Matching entries
 * are copied into snapshots. When the scan succeeds, the snapshots replace EventLogEntries on
 * completion and PropertyChanged is raised. A cancelled or failed scan leaves the previous entries
 * in place and only reports a status. Scan returns the operation's IProgress, so the view can
 * follow or cancel the scan.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk
{
    /// <summary>
    /// Finds the newest entries of an event log whose source matches a pattern
    /// </summary>
    public sealed class EventLogScanner : DataModelBase<EventLogScanner>, IEventLogScanner
    {
        /// <summary>
        /// Starts empty rather than null, so bindings can enumerate it before any scan.
        /// </summary>
        private ReadOnlyCollection<IEventLogEntry> _eventLogEntries = new ReadOnlyCollection<IEventLogEntry>(new IEventLogEntry[0]);

        public EventLogScanner(ILogManager logManager)
        {
            Logger = logManager.GetLogger(GetType());
        }

        /// <summary>
        /// Gets the entries found by the last scan, newest first
        /// </summary>
        public ReadOnlyCollection<IEventLogEntry> EventLogEntries
        {
            get { return _eventLogEntries; }
            private set
            {
                _eventLogEntries = value;
                // The whole collection is replaced, so one notification for this property covers
                // every change.
                OnPropertyChanged(() => EventLogEntries);
            }
        }

        /// <summary>
        /// Scans the log in the background for at most <paramref name="maxEventLogEntries"/> entries whose source matches <paramref name="pattern"/>;
        /// a log that does not exist has no entries
        /// </summary>
        public IProgress Scan(string log, string pattern, int maxEventLogEntries)
        {
            // The pattern is compiled before the operation starts, so an invalid pattern throws
            // from Scan itself. Matching ignores case.
            var source = new Regex(pattern, RegexOptions.IgnoreCase);
            // Read does the scan and ScanCompletion handles the finished task. Scan returns
            // BackgroundOperation.Start's result as the IProgress.
            return BackgroundOperation.Start<List<IEventLogEntry>>((progress, logger) => Read(progress, log, source, maxEventLogEntries), ScanCompletion, Logger);
        }

        private static List<IEventLogEntry> Read(IReportProgress progress, string log, Regex source, int maxEventLogEntries)
        {
            var found = new List<IEventLogEntry>();
            progress.ReportProgress(0.0, "Scanning the " + log + " event log...");
            // A missing log returns an empty list rather than failing, so a successful completion
            // still replaces the entries with an empty collection.
            if (!EventLog.Exists(log))
            {
                return found;
            }

            using (var eventLog = new EventLog(log))
            {
                var entries = eventLog.Entries;
                var count = entries.Count;
                // Goes from the last index down to 0 and stops once enough matches are found. With
                // 1000 entries and a maximum of 5, the scan may end after the first 5 it examines.
                // A maximum of 0 or less examines nothing.
                for (var i = count - 1; i >= 0 && found.Count < maxEventLogEntries; i--)
                {
                    // Cancellation is checked once for every entry examined.
                    progress.CancellationToken.ThrowIfCancellationRequested();
                    var entry = entries[i];
                    if (source.IsMatch(entry.Source))
                    {
                        found.Add(new Entry(entry));
                    }
                    // ReportDue limits how often progress is reported during a long scan.
                    if (progress.ReportDue)
                    {
                        // Progress counts the entries examined, not the matches. With 1000
                        // entries, index 999 reports 0.001 and index 0 reports 1.0.
                        progress.ReportProgress((count - i) / (double)count);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Only a task that finished without cancellation or fault updates EventLogEntries; in the
        /// other two cases the earlier results stay.
        /// </summary>
        private void ScanCompletion(IReportProgress progress, Task<List<IEventLogEntry>> task)
        {
            if (task.IsCanceled)
            {
                progress.ReportProgress(0.0, "Event log scan cancelled", true);
                return;
            }
            if (task.IsFaulted)
            {
                Logger.ErrorException("Unable to scan the event log", task.Exception);
                progress.ReportProgress(0.0, "Unable to scan the event log", true);
                return;
            }

            // Result is read only here, after the cancelled and faulted cases have returned, so
            // reading it does not throw.
            EventLogEntries = task.Result.AsReadOnly();
            progress.ReportProgress(1.0, "Event log scan complete", true);
        }

        /// <summary>
        /// An entry of the event log, copied so that it outlives the log
        /// </summary>
        private sealed class Entry : IEventLogEntry
        {
            public Entry(EventLogEntry entry)
            {
                EntryType = entry.EntryType;
                TimeGenerated = entry.TimeGenerated;
                Source = entry.Source;
                Message = entry.Message;
            }

            public EventLogEntryType EntryType { get; private set; }

            public DateTime TimeGenerated { get; private set; }

            public string Source { get; private set; }

            public string Message { get; private set; }
        }
    }
}
