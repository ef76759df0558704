using System;
using System.Linq;

namespace Renrimex.CpuIdClrBridge
{
    /// <summary>
    /// Defines a simplified static interface to the CpuIdC library.
    /// </summary>
    public static class CpuId
    {
        /// <summary>
        /// Created once, on first use of any CpuId member, and shared by every call below. If
        /// creating it throws, the type initializer fails and every later use of CpuId throws
        /// TypeInitializationException.
        /// </summary>
        private static readonly ICpuIdLib Lib = NativeMethods.GetCpuIdLibInterface();

        /// <summary>
        /// Initializes the CPUID library.
        /// </summary>
        /// <param name="configOptions"></param>
        private static void InitializeLibrary(CpuIdConfigOptions configOptions)
        {
            // Private, so callers outside this class can only start the library through the
            // parameterless overload.
            Lib.Initialize(configOptions);
        }

        /// <summary>
        /// Initializes the CPUID library with the default config options.
        /// </summary>
        public static void InitializeLibrary()
        {
            // Callers cannot pick options here; CpuIdConfigOptions.Default is always used.
            InitializeLibrary(CpuIdConfigOptions.Default);
        }

        //
        // Properties ---------------------
        //

        /// <summary>
        /// Returns the internal configuration options (specified at startup).
        /// </summary>
        public static CpuIdConfigOptions ConfigOptions
        {
            // Returns whatever the shared instance holds. This class keeps no record of whether
            // InitializeLibrary has run.
            get { return Lib.ConfigOptions; }
        }  

        /// <summary>
        /// Shuts down the internal CPUID library.
        /// </summary>
        /// 
        /// <remarks>
        /// This must be executed <emph>once</emph> per application to prevent resources from leaking.
        /// </remarks>
        public static void FinalizeLibrary()
        {
            // Closes the one shared instance. This class holds no state other than Lib, so nothing
            // here stops reads or a second Close after this call.
            Lib.Close();
        }

        /// <summary>
        /// Returns the number of memory modules connected to the
        /// given system.
        /// </summary>
        /// <returns></returns>
        public static int ReadNumberOfMemoryModules()
        {
            // Module indices passed to the reads below go to the library unchanged; this class
            // does no range checking against this count.
            return Lib.ReadNumberOfMemoryModules();
        }

        /// <summary>
        /// Returns the manufacturer of the given memory module.
        /// </summary>
        /// <param name="moduleIndex"></param>
        /// <returns></returns>
        public static String ReadMemoryModuleManufacturer(int moduleIndex)
        {
            return Lib.ReadMemoryModuleManufacturer(moduleIndex);
        }

        /// <summary>
        /// Returns the part number of the given memory module.
        /// </summary>
        /// <param name="moduleIndex"></param>
        /// <returns></returns>
        public static String ReadMemoryModulePartNumber(int moduleIndex)
        {
            return Lib.ReadMemoryModulePartNumber(moduleIndex);
        }

        /// <summary>
        /// Returns the size (in bytes) of the given memory module.
        /// </summary>
        /// <param name="moduleIndex"></param>
        /// <returns></returns>
        public static ulong ReadMemoryModuleSize(int moduleIndex)
        {
            // Bytes, as ulong, the same unit and type as the total from ReadMemorySize.
            return Lib.ReadMemoryModuleSize(moduleIndex);
        }

        /// <summary>
        /// Returns the number of processors available on the given
        /// system.
        /// </summary>
        /// <returns></returns>
        public static int ReadNumberOfProcessors()
        {
            // Processor indices passed to the reads below go to the library unchanged, with no
            // range check against this count.
            return Lib.ReadNumberOfProcessors();
        }

        /// <summary>
        /// Returns the total size of all of the memory modules
        /// available on the system.
        /// </summary>
        /// <returns></returns>
        public static ulong ReadMemorySize()
        {
            return Lib.ReadMemorySize();
        }

        /// <summary>
        /// Returns the family of the given processor.
        /// </summary>
        /// <param name="processorIndex"></param>
        /// <returns></returns>
        public static UInt32 ReadProcessorFamily(int processorIndex)
        {
            // Family, model and stepping id come back as raw numbers; the string reads below give
            // the text forms.
            return Lib.ReadProcessorFamily(processorIndex);
        }

        /// <summary>
        /// Returns the model of the given processor.
        /// </summary>
        /// <param name="processorIndex"></param>
        /// <returns></returns>
        public static UInt32 ReadProcessorModel(int processorIndex)
        {
            return Lib.ReadProcessorModel(processorIndex);
        }

        /// <summary>
        /// Returns the stepping id of the given processor.
        /// </summary>
        /// <param name="processorIndex"></param>
        /// <returns></returns>
        public static UInt32 ReadProcessorSteppingId(int processorIndex)
        {
            return Lib.ReadProcessorSteppingId(processorIndex);
        }

        /// <summary>
        /// Returns the manufacturer of the given processor.
        /// </summary>
        /// <param name="processorIndex"></param>
        /// <returns></returns>
        public static String ReadProcessorManufacturer(int processorIndex)
        {
            return Lib.ReadProcessorManufacturer(processorIndex);
        }

        /// <summary>
        /// Returns the name of the given processor.
        /// </summary>
        /// <param name="processorIndex"></param>
        /// <returns></returns>
        public static String ReadProcessorName(int processorIndex)
        {
            return Lib.ReadProcessorName(processorIndex);
        }

        /// <summary>
        /// Returns the codename of the given processor.
        /// </summary>
        /// <param name="processorIndex"></param>
        /// <returns></returns>
        public static String ReadProcessorCodename(int processorIndex)
        {
            return Lib.ReadProcessorCodename(processorIndex);
        }

        /// <summary>
        /// Returns the specification string of the given processor.
        /// </summary>
        /// <param name="processorIndex"></param>
        /// <returns></returns>
        public static String ReadProcessorSpecification(int processorIndex)
        {
            return Lib.ReadProcessorSpecification(processorIndex);
        }

        /// <summary>
        /// Returns the package string of the given processor.
        /// </summary>
        /// <param name="processorIndex"></param>
        /// <returns></returns>
        public static String ReadProcessorPackage(int processorIndex)
        {
            return Lib.ReadProcessorPackage(processorIndex);
        }

        /// <summary>
        /// Returns the stepping description of the given processor.
        /// </summary>
        /// <param name="processorIndex"></param>
        /// <returns></returns>
        public static String ReadProcessorStepping(int processorIndex)
        {
            return Lib.ReadProcessorStepping(processorIndex);
        }

        /// <summary>
        /// Returns the GUID for the given system
        /// </summary>
        /// <returns></returns>
        public static String ReadSystemGuid()
        {
            // Returned as a string, not System.Guid, so callers have to parse it if they need a
            // Guid value.
            return Lib.ReadSystemGuid();
        }

        /// <summary>
        /// Returns the number of API-visible display adapters available on
        /// the machine.
        /// </summary>
        /// <returns></returns>
        public static int ReadNumberOfDisplayAdapters()
        {
            return Lib.ReadNumberOfDisplayAdapters();
        }

        /// <summary>
        /// Returns the device id, vendor id, subvendor id, etc. of the adapter.
        /// </summary>
        /// <param name="adapterIndex"></param>
        /// <returns></returns>
        public static PciId ReadDisplayAdapterPciId(int adapterIndex)
        {
            // Adapter indices are forwarded unchecked. The PciId comes from the library because
            // its constructor is internal.
            return Lib.ReadDisplayAdapterPciId(adapterIndex);
        }
    }
}
