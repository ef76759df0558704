/*
 * Declares every native call the bridge makes: initialization with options and a close, then reads
 * of memory modules, processors, total memory, the system GUID and display adapters. Per-item
 * reads take an index, and the matching ReadNumberOf call gives the count.
 */
using System;

namespace Renrimex.CpuIdClrBridge
{
    /// <summary>
    /// The operations of the CpuIdC library, as <see cref="CpuId"/> calls them.
    /// </summary>
    internal interface ICpuIdLib
    {
        void Initialize(CpuIdConfigOptions configOptions);
        /// <summary>
        /// In the shown implementation this is set only after an Initialize that reports no error,
        /// so a failed Initialize leaves the earlier value.
        /// </summary>
        CpuIdConfigOptions ConfigOptions { get; }
        void Close();
        int ReadNumberOfMemoryModules();
        String ReadMemoryModuleManufacturer(int moduleIndex);
        String ReadMemoryModulePartNumber(int moduleIndex);
        ulong ReadMemoryModuleSize(int moduleIndex);
        int ReadNumberOfProcessors();
        ulong ReadMemorySize();
        UInt32 ReadProcessorFamily(int processorIndex);
        UInt32 ReadProcessorModel(int processorIndex);
        UInt32 ReadProcessorSteppingId(int processorIndex);
        String ReadProcessorManufacturer(int processorIndex);
        String ReadProcessorName(int processorIndex);
        String ReadProcessorCodename(int processorIndex);
        String ReadProcessorSpecification(int processorIndex);
        String ReadProcessorPackage(int processorIndex);
        String ReadProcessorStepping(int processorIndex);
        String ReadSystemGuid();
        int ReadNumberOfDisplayAdapters();
        PciId ReadDisplayAdapterPciId(int adapterIndex);
    }
}
