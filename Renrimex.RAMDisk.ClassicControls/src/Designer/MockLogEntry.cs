/*
 * Provides one fixed information-level event-log entry; the constructor sets all values, but they
 * stay writable.
 */
using System;
using System.Diagnostics;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk.ClassicControls.Designer
{
	// ReSharper disable once InconsistentNaming
	internal class MockLogEntry : IEventLogEntry
	{
		public MockLogEntry()
		{
			EntryType = EventLogEntryType.Information;
			// Local time at the moment the entry is constructed.
			TimeGenerated = DateTime.Now;
			Source = "Mock Entry";
			Message = "This is a test mock log entry";
		}

		public EventLogEntryType EntryType { get; set; }

		public DateTime TimeGenerated { get; set; }

		public string Source { get; set; }

		public string Message { get; set; }
	}
}
