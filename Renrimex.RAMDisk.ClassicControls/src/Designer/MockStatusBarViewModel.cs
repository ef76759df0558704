/*
 * Base mock for status-bar bindings, also inherited by the promotion and shell mocks. It has fixed
 * status text, a progress of 0.42 and two sample errors built once in the constructor. HasErrors
 * is constant true, and the IDataErrorInfo members are explicit and return empty strings.
 * PropertyChanged ignores subscribers, and Dispose does nothing.
 */
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Utility;
using Renrimex.RAMDisk.Interfaces.ViewModels;

namespace Renrimex.RAMDisk.ClassicControls.Designer
{
	[UsedImplicitly]
	internal class MockStatusBarViewModel : IStatusBarViewModel
	{
		/// <summary>
		/// Protected so that derived mocks return it from their own command properties; each
		/// instance gets its own command.
		/// </summary>
		protected readonly ICommand DummyCommand = MockCommandSource.DummyCommand();

		public MockStatusBarViewModel()
		{
			// The collection initializer calls the list's two-argument Add once for each key and
			// message pair.
			var errorsCollection = new ErrorInfoList
				{
					{"ErrorKey", "Error message"},
					{"ErrorKey2", "Second error message"}
				};
			// OrderBy is deferred, so the sort runs each time Errors is enumerated.
			Errors = errorsCollection.OrderBy(e => e);

			// Also deferred; enumeration yields each distinct message once, here "Error message"
			// and then "Second error message".
			DistinctErrorMessages = Errors.Select(e => e.Message).Distinct();
		}

		// IStatusBar Members
		public IEnumerable<string> DistinctErrorMessages { get; private set; }

		public bool HasErrors
		{
			get { return true; }
		}

		public IOrderedEnumerable<ErrorInfo> Errors { get; private set; }

		
		public bool StatusIsIndeterminate
		{
			get { return false; }
		}

		public double StatusProgress
		{
			get { return 0.42; }
		}

		public string StatusText
		{
			get { return "Sample status text the quick brown fox jumped over the lazy dog and the dish ran away with the spoon"; }
		}

		// IDataErrorInfo Members
		string IDataErrorInfo.this[string columnName]
		{
			// Explicit implementation, so this is reachable only through an IDataErrorInfo
			// reference.
			get { return string.Empty; }
		}

		string IDataErrorInfo.Error
		{
			get { return string.Empty; }
		}

		public event PropertyChangedEventHandler PropertyChanged
		{
			add { }
			remove { }
		}

		/// <summary>
		/// Holds no resources, so there is nothing to release.
		/// </summary>
		public void Dispose() { }
	}
}
