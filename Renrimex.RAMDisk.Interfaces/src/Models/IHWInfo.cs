using System;
using System.Collections.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Interfaces.Models
{
    /// <summary>
    /// Aggregates hardware details. The collections are read-only, while the network and graphics
    /// infos expose mutable List&lt;string&gt; values for extra identifiers.
    /// </summary>
    public interface IHWInfo
    {
        ISystemInfo SystemInfo { get; }
        INetworkInterfaceInfo NetworkInterfaceInfo { get; }
        IComputerSerialNoInfo ComputerSerialNoInfo { get; }
        IGraphicsInfo GraphicsInfo { get; }
        ReadOnlyCollection<IDisplayAdapterInfo> DisplayAdapterInfo { get; }
        ReadOnlyCollection<IMemoryModuleInfo> MemoryModuleInfo { get; }
        ReadOnlyCollection<IProcessorInfo> ProcessorInfo { get; }
        bool Initialized { get; }
        Exception InitializationError { get; }

        /// <summary>
        /// Initialized and InitializationError report the outcome of this call, so check them
        /// before relying on the info properties.
        /// </summary>
        void EnsureInitialized();

        /// <summary>
        /// Generate a signature from the current system system volume id, network card MAC address, and 
        /// first bios serial number.
        /// </summary>
        /// <remarks>This is the same method used by the license manager, so if this signature does not match the license 
        /// signature then the license is invalid.</remarks>
        string GetCurrentSystemSignature();

        string GetComputerSerialNumber();

        string GetComputerGraphicsCardSerialNumber();
    }
}
