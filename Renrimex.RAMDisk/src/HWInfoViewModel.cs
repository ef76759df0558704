/*
 * Adapts the hardware information model for display, exposing one list of wrappers each for
 * display adapters, memory modules and processors, plus a system identifier. Each wrapper holds
 * one model item and reformats its fields: numeric identifiers become uppercase hexadecimal,
 * memory strings are trimmed, and the processor name gets its codename appended. The Show flags
 * tell the view which sections have any data. The class implements both the hardware and system
 * interfaces, so SystemInfo returns the same instance.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using Renrimex.RAMDisk.Interfaces.Models;
using Renrimex.RAMDisk.Interfaces.ViewModels;

namespace Renrimex.RAMDisk
{
	[Export(typeof(IHWInfoViewModel))]
	internal sealed class HWInfoViewModel : IHWInfoViewModel, ISystemInfoViewModel
	{
		[ImportingConstructor]
		public HWInfoViewModel(IHWInfo hwInfo)
		{
			HWInfo = hwInfo;
		}

		/// <summary>
		/// Set only by the constructor. Every property reads through it on each access, so values
		/// reflect the model's state at the time of reading.
		/// </summary>
		private IHWInfo HWInfo { get; set; }

		#region Implementation of IHWInfoViewModel

		public ISystemInfoViewModel SystemInfo
		{
			// The ISystemInfoViewModel implementation sits on this class, so the system section
			// shares the same HWInfo as everything else.
			get { return this; }
		}

		public IEnumerable<IDisplayAdapterInfoViewModel> DisplayAdapterInfo
		{
			// Select is deferred, so each enumeration of this property builds new wrapper objects,
			// and repeated enumeration does not give the same instances.
			get { return HWInfo.DisplayAdapterInfo.Select(displayAdapterInfo => new DisplayAdapterInfoViewModel(displayAdapterInfo)); }
		}

		public IEnumerable<IMemoryModuleInfoViewModel> MemoryModuleInfo
		{
			get { return HWInfo.MemoryModuleInfo.Select(spdInfo => new MemoryModuleInfoViewModel(spdInfo)); }
		}

		public IEnumerable<IProcessorInfoViewModel> ProcessorInfo
		{
			get { return HWInfo.ProcessorInfo.Select(processorInfo => new ProcessorInfoViewModel(processorInfo)); }
		}

		public bool ShowSystemInfo
		{
			// A null or empty Guid hides the system section. SystemId returns the same Guid
			// without this check.
			get { return !string.IsNullOrEmpty(HWInfo.SystemInfo.Guid); }
		}

		public bool ShowDisplayAdapterInfo
		{
			// These Show flags read Count on the source collection directly, so they agree with
			// the number of wrappers the matching list property yields.
			get { return HWInfo.DisplayAdapterInfo.Count > 0;  }
		}

		public bool ShowMemoryModuleInfo
		{
			get { return HWInfo.MemoryModuleInfo.Count > 0;  }
		}

		public bool ShowProcessorInfo
		{
			get { return HWInfo.ProcessorInfo.Count > 0;  }
		}

		#endregion

		#region Implementation of ISystemInfoViewModel

		public string SystemId
		{
			get { return HWInfo.SystemInfo.Guid; }
		}

		#endregion

		/// <summary>
		/// Formats one display adapter's PCI-style identifiers for display; Id passes through as a
		/// number.
		/// </summary>
		private class DisplayAdapterInfoViewModel : IDisplayAdapterInfoViewModel
		{
			private readonly IDisplayAdapterInfo _displayAdapterInfo;

			public DisplayAdapterInfoViewModel(IDisplayAdapterInfo displayAdapterInfo)
			{
				_displayAdapterInfo = displayAdapterInfo;
			}

			#region Implementation of IDisplayAdapterInfoViewModel

			public int Id
			{
				get { return _displayAdapterInfo.Id; }
			}

			public string DeviceId
			{
				// The "X" format gives uppercase hex with no prefix or padding, for example 255
				// becomes "FF". InvariantCulture keeps the output the same on every locale.
				get { return _displayAdapterInfo.DeviceId.ToString("X", CultureInfo.InvariantCulture); }
			}

			public string RevisionId
			{
				get { return _displayAdapterInfo.RevisionId.ToString("X", CultureInfo.InvariantCulture); }
			}

			public string SubModelId
			{
				get { return _displayAdapterInfo.SubModelId.ToString("X", CultureInfo.InvariantCulture); }
			}

			public string SubVendorId
			{
				get { return _displayAdapterInfo.SubVendorId.ToString("X", CultureInfo.InvariantCulture); }
			}

			public string VendorId
			{
				get { return _displayAdapterInfo.VendorId.ToString("X", CultureInfo.InvariantCulture); }
			}

			#endregion
		}

		private class MemoryModuleInfoViewModel : IMemoryModuleInfoViewModel
		{
			private readonly IMemoryModuleInfo _memoryModuleInfo;

			public MemoryModuleInfoViewModel(IMemoryModuleInfo memoryModuleInfo)
			{
				_memoryModuleInfo = memoryModuleInfo;
			}

			#region Implementation of IMemoryModuleInfoViewModel

			public int Id
			{
				get { return _memoryModuleInfo.Id; }
			}

			public string Manufacturer
			{
				// Trim removes leading and trailing whitespace padding from the model's string.
				get { return _memoryModuleInfo.Manufacturer.Trim(); }
			}

			public string PartNumber
			{
				get { return _memoryModuleInfo.PartNumber.Trim(); }
			}

			#endregion
		}

		private class ProcessorInfoViewModel : IProcessorInfoViewModel
		{
			private readonly IProcessorInfo _processorInfo;

			public ProcessorInfoViewModel(IProcessorInfo processorInfo)
			{
				_processorInfo = processorInfo;
			}

			#region Implementation of IProcessorInfoViewModel

			public int Id
			{
				get { return _processorInfo.Id; }
			}

			public string Manufacturer
			{
				get { return _processorInfo.Manufacturer; }
			}

			public string Name
			{
				// Produces text of the form "Name (Codename)". An empty codename still leaves the
				// empty parentheses.
				get { return _processorInfo.Name + " (" + _processorInfo.Codename + ")"; }
			}

			public string Package
			{
				get { return _processorInfo.Package; }
			}

			public string Specification
			{
				get { return _processorInfo.Specification; }
			}

			public string Stepping
			{
				get { return _processorInfo.Stepping; }
			}

			public string SteppingId
			{
				// SteppingId, Model and Family are shown as uppercase hex, while Stepping is
				// passed through as the model's own string.
				get { return _processorInfo.SteppingId.ToString("X", CultureInfo.InvariantCulture); }
			}

			public string Model
			{
				get { return _processorInfo.Model.ToString("X", CultureInfo.InvariantCulture); }
			}

			public string Family
			{
				get { return _processorInfo.Family.ToString("X", CultureInfo.InvariantCulture); }
			}

			#endregion
		}
	}
}
