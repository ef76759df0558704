using System.Collections.Generic;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    /// <summary>
    /// Represents a ViewModel for hardware summary information.
    /// </summary>
    [PublicAPI]
    public interface IHWInfoViewModel
    {
        ISystemInfoViewModel SystemInfo { get; }

        /// <summary>
        /// Typed as plain IEnumerable, so these may be lazy; enumerate once if the source is
        /// expensive.
        /// </summary>
        IEnumerable<IDisplayAdapterInfoViewModel> DisplayAdapterInfo { get; }

        IEnumerable<IMemoryModuleInfoViewModel> MemoryModuleInfo { get; }

        IEnumerable<IProcessorInfoViewModel> ProcessorInfo { get; }

        /// <summary>
        /// Show or hide the the system Id box.
        /// </summary>
        bool ShowSystemInfo { get; }

        /// <summary>
        /// Show or hide the list of Devices.
        /// </summary>
        bool ShowDisplayAdapterInfo { get; }

        /// <summary>
        /// Like the flags above, these control whether the memory and processor sections are shown.
        /// </summary>
        bool ShowMemoryModuleInfo { get; }

        bool ShowProcessorInfo { get; }
    }
}
