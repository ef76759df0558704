/*
 * Implements ICpuIdLib with P/Invoke calls into the native DLL, and GetCpuIdLibInterface returns a
 * new wrapper on each call. Numeric reads pass straight through. Every text property goes through
 * one native string call that takes the property name and an index, fills a fixed-size buffer and
 * maps a negative result to null. Initialize wraps a missing or unloadable DLL, and any error code
 * other than NoError, in InitFailedException, and records the options only after both checks pass.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Renrimex.CpuIdClrBridge
{
    /// <summary>
    /// Binds <see cref="ICpuIdLib"/> to the native CpuIdC library.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The DLL is bound when an imported function is first called, so a missing file shows up
        /// at that call rather than at class load, and Initialize's catch handles it.
        /// </summary>
        private const string LibraryName = "CpuIdC.dll";
        /// <summary>
        /// Every string read allocates a buffer of this size and passes its capacity to the native
        /// call.
        /// </summary>
        private const int StringCapacity = 256;

        /// <summary>
        /// Each call returns a new wrapper; all of them call the same loaded DLL, but each keeps
        /// its own ConfigOptions.
        /// </summary>
        internal static ICpuIdLib GetCpuIdLibInterface()
        {
            return new CpuIdLib();
        }

        /// <summary>
        /// Returns the main error code, and through the out parameter an extended code; on failure
        /// both are placed in the exception message.
        /// </summary>
        [DllImport(LibraryName)] private static extern CpuIdErrorCode CpuIdC_Initialize(CpuIdConfigOptions options, out CpuIdExtendedErrorCode extendedError);
        [DllImport(LibraryName)] private static extern void CpuIdC_Close();
        [DllImport(LibraryName)] private static extern int CpuIdC_ReadNumberOfMemoryModules();
        [DllImport(LibraryName)] private static extern ulong CpuIdC_ReadMemoryModuleSize(int moduleIndex);
        [DllImport(LibraryName)] private static extern int CpuIdC_ReadNumberOfProcessors();
        [DllImport(LibraryName)] private static extern ulong CpuIdC_ReadMemorySize();
        [DllImport(LibraryName)] private static extern uint CpuIdC_ReadProcessorFamily(int processorIndex);
        [DllImport(LibraryName)] private static extern uint CpuIdC_ReadProcessorModel(int processorIndex);
        [DllImport(LibraryName)] private static extern uint CpuIdC_ReadProcessorSteppingId(int processorIndex);
        [DllImport(LibraryName)] private static extern int CpuIdC_ReadNumberOfDisplayAdapters();
        /// <summary>
        /// Returns no status; the five PCI identifier parts come only through the out parameters.
        /// </summary>
        [DllImport(LibraryName)] private static extern void CpuIdC_ReadDisplayAdapterPciId(int adapterIndex, out uint vendorId, out uint deviceId, out uint revisionId, out uint subVendorId, out uint subModelId);

        /// <summary>
        /// Reads a string property: <paramref name="property"/> names it, <paramref name="index"/> is the item's index (-1 for the system).
        /// </summary>
        [DllImport(LibraryName, CharSet = CharSet.Ansi)] private static extern int CpuIdC_ReadString(string property, int index, StringBuilder buffer, int capacity);

        /// <summary>
        /// Example: ReadString("ProcessorName", 0) allocates a 256-character buffer; a non-negative
        /// native result returns the buffer's text, a negative one returns null, and the ICpuIdLib
        /// string reads hand that null to their caller.
        /// </summary>
        private static string ReadString(string property, int index)
        {
            var buffer = new StringBuilder(StringCapacity);
            // The builder's own capacity is passed, so the native side is told how much room the
            // marshalled buffer has.
            return CpuIdC_ReadString(property, index, buffer, buffer.Capacity) < 0 ? null : buffer.ToString();
        }

        private sealed class CpuIdLib : ICpuIdLib
        {
            /// <summary>
            /// Stays Default (0) until an Initialize succeeds.
            /// </summary>
            public CpuIdConfigOptions ConfigOptions { get; private set; }

            public void Initialize(CpuIdConfigOptions configOptions)
            {
                CpuIdErrorCode error;
                CpuIdExtendedErrorCode extendedError;
                // Only load and binding failures are caught and wrapped; any other exception from
                // the call propagates unchanged.
                try
                {
                    error = CpuIdC_Initialize(configOptions, out extendedError);
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is BadImageFormatException)
                {
                    throw new InitFailedException("The CPUID library is not available", e);
                }
                // Any code other than NoError fails the call, and neither code is kept anywhere
                // but in the exception message.
                if (error != CpuIdErrorCode.NoError)
                {
                    throw new InitFailedException(error, extendedError);
                }
                ConfigOptions = configOptions;
            }

            public void Close() { CpuIdC_Close(); }
            public int ReadNumberOfMemoryModules() { return CpuIdC_ReadNumberOfMemoryModules(); }
            public string ReadMemoryModuleManufacturer(int moduleIndex) { return ReadString("MemoryModuleManufacturer", moduleIndex); }
            public string ReadMemoryModulePartNumber(int moduleIndex) { return ReadString("MemoryModulePartNumber", moduleIndex); }
            public ulong ReadMemoryModuleSize(int moduleIndex) { return CpuIdC_ReadMemoryModuleSize(moduleIndex); }
            public int ReadNumberOfProcessors() { return CpuIdC_ReadNumberOfProcessors(); }
            public ulong ReadMemorySize() { return CpuIdC_ReadMemorySize(); }
            public uint ReadProcessorFamily(int processorIndex) { return CpuIdC_ReadProcessorFamily(processorIndex); }
            public uint ReadProcessorModel(int processorIndex) { return CpuIdC_ReadProcessorModel(processorIndex); }
            public uint ReadProcessorSteppingId(int processorIndex) { return CpuIdC_ReadProcessorSteppingId(processorIndex); }
            public string ReadProcessorManufacturer(int processorIndex) { return ReadString("ProcessorManufacturer", processorIndex); }
            public string ReadProcessorName(int processorIndex) { return ReadString("ProcessorName", processorIndex); }
            public string ReadProcessorCodename(int processorIndex) { return ReadString("ProcessorCodename", processorIndex); }
            public string ReadProcessorSpecification(int processorIndex) { return ReadString("ProcessorSpecification", processorIndex); }
            public string ReadProcessorPackage(int processorIndex) { return ReadString("ProcessorPackage", processorIndex); }
            public string ReadProcessorStepping(int processorIndex) { return ReadString("ProcessorStepping", processorIndex); }
            /// <summary>
            /// The GUID belongs to the whole system, so index -1 is passed, as ReadString's doc
            /// comment defines for the system.
            /// </summary>
            public string ReadSystemGuid() { return ReadString("SystemGuid", -1); }
            public int ReadNumberOfDisplayAdapters() { return CpuIdC_ReadNumberOfDisplayAdapters(); }

            public PciId ReadDisplayAdapterPciId(int adapterIndex)
            {
                uint vendorId, deviceId, revisionId, subVendorId, subModelId;
                // The five out values go to PciId in the order the native call returns them.
                CpuIdC_ReadDisplayAdapterPciId(adapterIndex, out vendorId, out deviceId, out revisionId, out subVendorId, out subModelId);
                return new PciId(vendorId, deviceId, revisionId, subVendorId, subModelId);
            }
        }
    }
}
