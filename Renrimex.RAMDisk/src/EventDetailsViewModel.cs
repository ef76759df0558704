/*
 * Lets the user page through a read-only list of event log entries, one at a time, exposing the
 * current entry's type, time, source and message. Index selects the entry, and the derived
 * properties declare their dependencies on Index, Count and CurrentEntry. Previous and Next
 * commands are enabled only inside the list's bounds. The constructor registers Close with the
 * shared Shutdown command, and OnViewClosed unregisters it, so the two must be paired. Dispose
 * detaches the platform and license listeners.
 */
using System.Diagnostics;
using System.Globalization;
using System.Windows.Input;
using Renrimex.RAMDisk.Interfaces.Models;
using Renrimex.RAMDisk.Interfaces.ViewModels;
using System;
using System.Collections.ObjectModel;
using Renrimex.ObjectModel;

namespace Renrimex.RAMDisk
{
	internal sealed class EventDetailsViewModel : ViewModelBase<EventDetailsViewModel>, IEventDetailsViewModel, IEventLogEntry
	{
		private int _index;
		private bool _disposed;
		private IPlatformDetails _platform;
		private ILicense _license;

		public EventDetailsViewModel(ReadOnlyCollection<IEventLogEntry> eventLogEntries, int eventIndex, IPlatformDetails platform, ILicense license)
		{
			EventLogEntries = eventLogEntries;
			// The starting index is stored without the range check the Index setter applies, so
			// the caller must pass a value from 0 to Count - 1.
			_index = eventIndex;
			Platform = platform;
			License = license;

			// Registration lasts until OnViewClosed runs; without that call, Shutdown keeps a
			// reference to this view model's Close command.
			HostCommands.Shutdown.RegisterCommand(Close);
		}

		[Reexported]
		private IPlatformDetails Platform
		{
			get { return _platform; }
			set
			{
				if (ReferenceEquals(value, _platform))
				{
					return;
				}

				// The listener on the old object is removed before the field changes, and one is
				// added to the new object. Setting null, as Dispose does, only removes.
				RemoveListener(_platform, () => Platform);
				_platform = value;
				AddListener(_platform, () => Platform);

				OnPropertyChanged(() => Platform);
			}
		}

		[Reexported]
		private ILicense License
		{
			get { return _license; }
			set
			{
				if (ReferenceEquals(value, _license))
				{
					return;
				}

				RemoveListener(_license, () => License);
				_license = value;
				AddListener(_license, () => License);

				OnPropertyChanged(() => License);
			}
		}

		private ICommand Close
		{
			get
			{
				return CommandFor(model => model.Close, builder =>
					builder.WithAction(OnCloseView)
					);
			}
		}

		private int Index
		{
			get { return _index; }
			set
			{
				// Out-of-range values are dropped silently, so Index stays within 0..Count-1. For
				// example, with Count 5 and Index 4, adding 1 gives 5, which is rejected.
				if (value == _index || value < 0 || value >= Count)
				{
					return;
				}

				_index = value;
				OnPropertyChanged(() => Index);
			}
		}

		private ReadOnlyCollection<IEventLogEntry> EventLogEntries { get; set; }

		[DependsOn("EventLogEntries")]
		private int Count
		{
			get { return EventLogEntries.Count; }
		}

		[DependsOn("Index", "EventLogEntries")]
		private IEventLogEntry CurrentEntry
		{
			get { return EventLogEntries[Index]; }
		}

		[DependsOn("CurrentEntry")]
		public EventLogEntryType EntryType
		{
			get { return CurrentEntry.EntryType; }
		}

		[DependsOn("CurrentEntry")]
		public DateTime TimeGenerated
		{
			get { return CurrentEntry.TimeGenerated; }
		}

		[DependsOn("CurrentEntry")]
		public string Source
		{
			get { return CurrentEntry.Source; }
		}

		[DependsOn("CurrentEntry")]
		public string Message
		{
			get { return CurrentEntry.Message; }
		}

		[DependsOn(
			"IsLicensed",
			"Platform.PlatformName",
			"Index",
			"Count")]

		public string Title
		{
			get
			{
				if (!IsLicensed)
				{
					// Unlicensed users see only the title, without the position in the list.
					return string.Format(CultureInfo.InvariantCulture, "{0} Event Details", Platform.PlatformName);
				}

				// NOTE: the displayed event number is 1-based
				return string.Format(CultureInfo.InvariantCulture, "{0} Event Details (Event {1} of {2})", Platform.PlatformName, (Index + 1), Count);
			}
		}

		public ICommand PreviousEntry
		{
			get
			{
				return CommandFor(s => s.PreviousEntry, c =>
					c.WithAction(() => Index -= 1)
					.CanExecute(() => PreviousEntryCanExecute));
			}
		}

		[DependsOn("Index")]
		private bool PreviousEntryCanExecute
		{
			get { return Index > 0; }
		}

		public ICommand NextEntry
		{
			get
			{
				return CommandFor(s => s.NextEntry, c =>
					c.WithAction(() => Index += 1)
					.CanExecute(() => NextEntryCanExecute));
			}
		}

		[DependsOn("Index", "Count")]
		private bool NextEntryCanExecute
		{
			// With Count 5 this is true only for Index 0 to 3. With an empty list, Count - 1 is
			// -1, so it is always false.
			get { return Index < (Count - 1); }
		}

		public bool IsLicensed
		{
			get { return License.IsLicensed; }
		}

		public event EventHandler CloseView;

		private void OnCloseView()
		{
			var handler = CloseView;
			// The handler is copied to a local first so that a subscriber leaving between the null
			// check and the call cannot cause a null dereference.
			if (handler != null) { handler(this, new EventArgs()); }
		}

		public void OnViewClosed()
		{
			HostCommands.Shutdown.UnregisterCommand(Close);
		}

		protected override void Dispose(bool disposing)
		{
			// The _disposed flag makes a repeated Dispose skip the listener teardown while still
			// calling the base class.
			if (disposing && !_disposed)
			{
				Platform = null;
				License = null;
				_disposed = true;
			}

			base.Dispose(disposing);
		}
	}
}
