/*
 * Gathers hardware facts about the machine and serves them as one cached, process-wide HWInfoImpl
 * instance, with HWInfo as the public, exported front that forwards every call to it. The first
 * access goes through LazyInitializer: it checks for administrator rights, initializes the CpuId
 * library, and then builds nested info objects. Some of these read from CpuId, such as the system
 * GUID, display adapters, processors and memory modules. Others query WMI or the system volume,
 * such as the MAC address, BIOS serial number and graphics serial. If CpuId initialization fails,
 * the CpuId-backed parts are left empty but the WMI parts are still queried. If any other
 * exception escapes, an instance is built that runs no queries and only records the error.
 */
namespace Renrimex.HardwareInfo
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Linq;
    using System.Management;
    using System.Security;
    using System.Threading;

    using Renrimex.CpuIdClrBridge;
    using Renrimex.RAMDisk.Interfaces.Models;
    using Renrimex.Utilities;

    /// <summary>
    /// Do not use directly; use HWInfo.
    /// </summary>
    internal sealed class HWInfoImpl
    {
        #region Class Constants
        /// <summary>
        /// Limit handed to StringUtilities.Truncate for the BIOS serial number that
        /// ComputerSerialNoInfoImpl reads from Win32_BIOS.
        /// </summary>
        private const int COMPUTERSERIALNUMBER_MAXLENGTH = 220;
        /// <summary>
        /// Limit handed to StringUtilities.Truncate for each graphics serial that GraphicsInfoImpl
        /// parses out of a PNPDeviceID.
        /// </summary>
        private const int GRAPHICSSERIALNUMBER_MAXLENGTH = 32;
        #endregion

        #region Static interface and construction
        /// <summary>
        /// Initialize HWInfoImpl.  This must be done to initialize CpuId library.
        /// </summary>
        public static void EnsureInitialized()
        {
            // Runs Create at most once under _instanceLock, with _instanceInitialized as the flag.
            // Create catches every exception from the main constructor, so a failed setup is
            // cached like a success. Later calls return the same error-carrying instance instead
            // of retrying.
            LazyInitializer.EnsureInitialized(
                ref _instance,
                ref _instanceInitialized,
                ref _instanceLock,
                Create);
        }

        /// <summary>
        /// Retrieve HWInfoImpl singleton.  EnsureInitialized() should be called
        /// first, if access to Initialized or InitializationError from HWInfo is not desired.
        /// </summary>
        public static HWInfoImpl Instance
        {
            get
            {
                // Same lazy call as EnsureInitialized, so reading Instance alone is enough to
                // trigger the whole hardware query. Instance never returns null, because Create
                // always yields an object.
                return LazyInitializer.EnsureInitialized(
                    ref _instance,
                    ref _instanceInitialized,
                    ref _instanceLock,
                    Create);
            }
        }

        /// <summary>
        /// Main constructor. It runs the admin check, then CpuId setup, then the queries, in that
        /// order. CpuId must be initialized before any CpuId.Read call in the nested constructors.
        /// </summary>
        private HWInfoImpl()
        {
            // A non-administrator gets a SecurityException here. Create catches it and builds the
            // no-query instance, so callers see Initialized false with this exception in
            // InitializationError.
            if (!SecurityUtilities.IsAdministrator())
            {
                throw new SecurityException("Adminstrator rights required");
            }

            // Only InitFailedException is handled locally. Any other exception from
            // InitializeLibrary leaves this constructor and is caught by Create instead.
            try
            {
                CpuId.InitializeLibrary();
            }
            catch (InitFailedException e)
            {
                // Recording the error makes Initialized return false. The fields below are still
                // filled, so no accessor returns null.
                _initError = e;

                // Passing false skips the CpuId GUID read, leaving Guid empty, but the system
                // volume is still queried. Likewise, the network, BIOS and graphics objects below
                // still run their WMI queries. A caller can therefore see Initialized false
                // together with a real MAC address or serial number.
                _systemInfo = new SystemInfoImpl(false);
                _displayAdapterInfo = new List<IDisplayAdapterInfo>().AsReadOnly();
                _processorInfo = new List<IProcessorInfo>().AsReadOnly();
                _memoryModuleInfo = new List<IMemoryModuleInfo>().AsReadOnly();
                _networkInterfaceInfo = new NetworkInterfaceInfoImpl();
                _computerInfo = new ComputerSerialNoInfoImpl();
                _graphicsCardInfo = new GraphicsInfoImpl();

                // Returns early so that none of the CpuId count reads below run against a library
                // that failed to start.
                return;
            }

            // CpuId is ready here, so the GUID is read. The volume and WMI queries run exactly as
            // in the failure branch.
            _systemInfo = new SystemInfoImpl(true);
            _networkInterfaceInfo = new NetworkInterfaceInfoImpl();
            _computerInfo = new ComputerSerialNoInfoImpl();
            _graphicsCardInfo = new GraphicsInfoImpl();

            // One wrapper is built per index from 0 to count−1. For example, a count of 2 yields
            // adapters 0 and 1, and a count of 0 yields an empty collection. ToList builds every
            // element now, so all per-device CpuId reads happen during construction. A negative
            // count makes Enumerable.Range throw, and Create turns that into the error instance.
            _displayAdapterInfo = (from x in Enumerable.Range(0, CpuId.ReadNumberOfDisplayAdapters())
                                            select (IDisplayAdapterInfo)new DisplayAdapterInfoImpl(x)).ToList().AsReadOnly();
            // Same pattern as the display adapters: each ProcessorInfoImpl reads all of its CpuId
            // fields in its own constructor.
            _processorInfo = (from x in Enumerable.Range(0, CpuId.ReadNumberOfProcessors())
                                            select (IProcessorInfo)new ProcessorInfoImpl(x)).ToList().AsReadOnly();
            // Same pattern for memory modules. AsReadOnly keeps callers from adding or removing
            // entries in the cached list.
            _memoryModuleInfo = (from x in Enumerable.Range(0, CpuId.ReadNumberOfMemoryModules())
                                            select (IMemoryModuleInfo)new MemoryModuleInfoImpl(x)).ToList().AsReadOnly();
        }

        /// <summary>
        /// Build the singleton; an initialization that fails leaves an instance that keeps the error and has no hardware facts.
        /// </summary>
        private static HWInfoImpl Create()
        {
            // This is the only catch-all around construction, which is why Instance always has a
            // value to return.
            try
            {
                return new HWInfoImpl();
            }
            catch (Exception e)
            {
                // The exception that stopped the main constructor, such as the SecurityException
                // from the admin check, is kept here. If a WMI call throws inside the
                // InitFailedException branch, this is where that WMI exception ends up.
                return new HWInfoImpl(e);
            }
        }

        /// <summary>
        /// Fallback constructor. It is reached only from Create after the main constructor threw,
        /// and it is meant to build placeholder objects without querying hardware.
        /// </summary>
        private HWInfoImpl(Exception initError)
        {
            _initError = initError;

            // With both flags false, SystemInfoImpl neither calls CpuId nor reads the volume,
            // giving an empty Guid, a volume ID of 0 and an empty ID string.
            _systemInfo = new SystemInfoImpl(false, false);
            _displayAdapterInfo = new List<IDisplayAdapterInfo>().AsReadOnly();
            _processorInfo = new List<IProcessorInfo>().AsReadOnly();
            _memoryModuleInfo = new List<IMemoryModuleInfo>().AsReadOnly();
            // Passing false makes each constructor skip searcher.Get. The searchers are still
            // created but are never executed.
            _networkInterfaceInfo = new NetworkInterfaceInfoImpl(false);
            _computerInfo = new ComputerSerialNoInfoImpl(false);
            _graphicsCardInfo = new GraphicsInfoImpl(false);
        }
        /// <summary>
        /// Shared singleton state used only by LazyInitializer in EnsureInitialized and Instance.
        /// _instanceInitialized, not a null check, marks the instance as built.
        /// </summary>
        private static HWInfoImpl _instance;
        private static bool _instanceInitialized;
        private static object _instanceLock = new object();
        #endregion

        #region Members available to Impl
        /// <summary>
        /// Accessor for the SystemInfo member
        /// </summary>
        public ISystemInfo SystemInfo
        {
            get { return _systemInfo; }
        }

        /// <summary>
        /// Accessor for the NetworkInterfaceInfo member
        /// </summary>
        public INetworkInterfaceInfo NetworkInterfaceInfo
        {
            get { return _networkInterfaceInfo; }
        }

        /// <summary>
        /// Accessor for the ComputerInfo member
        /// </summary>
        public IComputerSerialNoInfo ComputerSerialNoInfo
        {
            get { return _computerInfo; }
        }

        /// <summary>
        /// Accessor for the GraphicsCardInfo member
        /// </summary>
        public IGraphicsInfo GraphicsInfo
        {
            get { return _graphicsCardInfo; }
        }

        /// <summary>
        /// Accessor to the DisplayAdapterInfo member
        /// </summary>
        public ReadOnlyCollection<IDisplayAdapterInfo> DisplayAdapterInfo
        {
            get { return _displayAdapterInfo; }
        }

        /// <summary>
        /// Accessor to the ProcessorInfo member
        /// </summary>
        public ReadOnlyCollection<IProcessorInfo> ProcessorInfo
        {
            get { return _processorInfo; }
        }

        /// <summary>
        /// Accessor to the MemoryModuleInfo member.
        /// </summary>
        public ReadOnlyCollection<IMemoryModuleInfo> MemoryModuleInfo
        {
            get { return _memoryModuleInfo; }
        }

        /// <summary>
        /// Accessor to the Initialized member.
        /// </summary>
        public bool Initialized
        {
            get
            {
                // _initError is set only in the InitFailedException branch and in the fallback
                // constructor, so null means CpuId started and every query ran.
                return _initError == null;
            }
        }

        /// <summary>
        /// Accesor to the InitializationError member.
        /// </summary>
        public Exception InitializationError
        {
            get
            {
                return _initError;
            }
        }
        #endregion

        #region Private members
        /// <summary>
        /// All of these fields are assigned once in one of the two constructors and never change
        /// afterwards, so callers receive the same objects on every access.
        /// </summary>
        private readonly Exception _initError;
        private readonly SystemInfoImpl _systemInfo;
        private readonly NetworkInterfaceInfoImpl _networkInterfaceInfo;
        private readonly ComputerSerialNoInfoImpl _computerInfo;
        private readonly GraphicsInfoImpl _graphicsCardInfo;
        private readonly ReadOnlyCollection<IDisplayAdapterInfo> _displayAdapterInfo;
        private readonly ReadOnlyCollection<IProcessorInfo> _processorInfo;
        private readonly ReadOnlyCollection<IMemoryModuleInfo> _memoryModuleInfo;
        #endregion

        /// <summary>
        /// The signature is just the primary MAC address chosen by NetworkInterfaceInfoImpl. It is
        /// an empty string when no adapter reported one or when the fallback instance skipped the
        /// query.
        /// </summary>
        public string GetCurrentSystemSignature()
        {
            return NetworkInterfaceInfo.MACAddress;
        }
        /// <summary>
        /// System identity: the CpuId system GUID plus the serial number of the system volume, all
        /// fixed at construction.
        /// </summary>
        private sealed class SystemInfoImpl : ISystemInfo
        {
        #region ISystemInfo Members
            public string Guid { get; private set; }
            public uint SystemVolumeId { get; private set; }
            public string SystemVolumeIdString { get; private set; }
        #endregion

        #region Construction
            /// <summary>
            /// useCpuId controls only the GUID read, while query controls only the volume read. The
            /// main and failure paths pass query as true, and the fallback path passes both flags
            /// as false.
            /// </summary>
            public SystemInfoImpl(bool useCpuId, bool query = true)
            {
                var guid = useCpuId ? CpuId.ReadSystemGuid() : null;
                // Both a null and an empty GUID become "", so Guid is never null.
                this.Guid = string.IsNullOrEmpty(guid) ? "" : guid;
                // VolumeInfo.SystemVolumeInfo() is called separately for the numeric ID and for
                // its string form, so the volume is looked up twice.
                this.SystemVolumeId = query ? VolumeInfo.SystemVolumeInfo().SerialNumber : 0;
                this.SystemVolumeIdString = query ? VolumeInfo.SystemVolumeInfo().SerialNumberString : "";
            }
        #endregion

        #region Debugging Utilities
            public override string ToString()
            {
                return ToString(CultureInfo.InvariantCulture);
            }

            private string ToString(CultureInfo provider)
            {
                // The volume ID string is upper-cased using the same culture that formats the rest
                // of the text. With ToString() that culture is the invariant culture.
                return string.Format(provider, "<System {0} {1}>",
                        this.Guid,
                        this.SystemVolumeIdString.ToUpper(provider));
            }
        #endregion
        }

        /// <summary>
        /// Picks a primary MAC address from WMI network adapters and collects any further ones in
        /// adapter order.
        /// </summary>
        private sealed class NetworkInterfaceInfoImpl : INetworkInterfaceInfo
        {
        #region INetworkInterfaceInfo Members
            /// <summary>
            /// Empty string, never null, when no qualifying adapter exposes a MAC address.
            /// </summary>
            public string MACAddress { get; private set; }
            /// <summary>
            /// Stays null until a second MAC address is found, so callers must handle null rather
            /// than an empty list.
            /// </summary>
            public List<string> otherMacAddresses { get; private set; }
        #endregion

        #region Construction
            public NetworkInterfaceInfoImpl(bool query = true)
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM   Win32_NetworkAdapter WHERE  Manufacturer != 'Microsoft' AND NOT PNPDeviceID LIKE 'ROOT\\\\%'");
                this.MACAddress = "";
                this.otherMacAddresses = null;

                // searcher.Get runs only when query is true. With query false, MACAddress stays ""
                // and otherMacAddresses stays null.
                if (query && searcher != null)
                {
                    using ManagementObjectCollection found = searcher.Get();
                    // Sorting by the adapter's Index property makes the choice of primary MAC
                    // address repeatable. Convert.ToUInt32 turns a null Index into 0, which places
                    // that adapter first.
                    IList<ManagementObject> mgmtObjs = (from p in found.Cast<ManagementObject>() orderby Convert.ToUInt32(p.Properties["Index"].Value) select p).ToList();

                    if (mgmtObjs != null)
                    {
                        foreach (ManagementObject mgmtObj in mgmtObjs)
                        {
                            using ManagementObject adapter = mgmtObj;
                            foreach (PropertyData pd in mgmtObj.Properties)
                            {
                                // Only the MACAddress property matters. Adapters whose value is
                                // null, often ones without a physical address, are passed over
                                // without being recorded.
                                if (pd.Name.Equals("MACAddress", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (pd.Value != null)
                                    {
                                        // The first non-null MAC address in Index order becomes
                                        // the primary one, and every later one is appended to
                                        // otherMacAddresses. For example, adapters with indexes 1
                                        // (no MAC), 3 (MAC A) and 7 (MAC B) give MACAddress = A
                                        // and otherMacAddresses = [B].
                                        if (this.MACAddress.Equals(""))
                                        {
                                            this.MACAddress = pd.Value.ToString();
                                            // Stops scanning this adapter's properties once its
                                            // MAC address has been taken, then moves on to the
                                            // next adapter.
                                            break;
                                        }
                                        else
                                        {
                                            if (otherMacAddresses == null)
                                            {
                                                this.otherMacAddresses = new List<string>();
                                            }
                                            this.otherMacAddresses.Add(pd.Value.ToString());
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        #endregion

        #region Debugging Utilities
            public override string ToString()
            {
                return ToString(CultureInfo.InvariantCulture);
            }

            private string ToString(IFormatProvider provider)
            {
                return string.Format(provider, "{0}",
                        this.MACAddress);
            }
        #endregion
        }

        #region GraphicsInfoImpl class
        /// <summary>
        /// Derives a serial string for each video controller from the third backslash-separated
        /// part of its PNPDeviceID.
        /// </summary>
        private sealed class GraphicsInfoImpl : IGraphicsInfo
        {
            /// <summary>
            /// The separators passed to SplitLines are treated as character sets, because each
            /// string is turned into a char array before splitting.
            /// </summary>
            readonly string SplitOnBackSlash = "\\";
            readonly string SplitOnAmp = "&";
        #region IGraphicsInfoMembers
            public string graphicsCardSerialNumber { get; private set; }
            /// <summary>
            /// Stays null until a second controller yields a serial, just like otherMacAddresses.
            /// </summary>
            public List<string> otherGraphicsCardSerialNumbers { get; private set; }
        #endregion

            /// <summary>
            /// Splits on any character in SplitOn and drops one trailing empty piece if there is
            /// more than one piece. For example, "a\b\" gives ["a","b",""], which becomes
            /// ["a","b"]. An empty input gives [""] and is returned unchanged.
            /// </summary>
            private string[] SplitLines(string toSplit, string SplitOn)
            {
                ObjectUtilities.AssertNotNull(toSplit, "toSplit");

                var textLines = toSplit.Split(SplitOn.ToCharArray(), StringSplitOptions.None);

                // Empty pieces in the middle are kept, so positions stay aligned with the
                // separators in the input.
                if ((textLines.Length > 1) && (textLines[textLines.Length - 1].Length == 0))
                {
                    return textLines.Take(textLines.Length - 1).ToArray();
                }
                return textLines;
            }

        #region Construction
            /// <summary>
            /// With query true, it runs Win32_VideoController and fills the serials in the order
            /// WMI returns the controllers, which is not sorted here.
            /// </summary>
            public GraphicsInfoImpl(bool query = true)
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Videocontroller");
                    this.graphicsCardSerialNumber = "";

                    if (query && searcher != null)
                    {
                        using ManagementObjectCollection found = searcher.Get();
                        IList<ManagementObject> mgmtObjs = found.Cast<ManagementObject>().ToList();

                        // An exception while walking the results is caught and dropped, so the
                        // fields keep whatever was already assigned before it was thrown.
                        try{
                        if (mgmtObjs != null)
                        {
                            foreach (ManagementObject mgmtObj in mgmtObjs)
                            {
                                foreach (PropertyData pd in mgmtObj.Properties)
                                {
                                    if (pd.Name.Equals("PNPDeviceID", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (pd.Value != null)
                                        {
                                            string mStr = pd.Value.ToString();
                                            if ((mStr != null) && (mStr.Length > 0))
                                            {
                                                // The ID must have at least three backslash parts
                                                // and the third part at least two ampersand parts.
                                                // For example, "X\Y\A&B&C" gives lines[2] = "A&B&C"
                                                // and lines2[1] = "B". An ID that has fewer parts
                                                // adds nothing.
                                                string[] lines = SplitLines(mStr, SplitOnBackSlash);
                                                if ((lines != null) && (lines.Length > 2))
                                                {
                                                    string[] lines2 = SplitLines(lines[2], SplitOnAmp);
                                                    if ((lines2 != null) && (lines2.Length > 1))
                                                    {
                                                        // The first controller that parses becomes
                                                        // graphicsCardSerialNumber. Later ones are appended
                                                        // to otherGraphicsCardSerialNumbers after the same
                                                        // trimming and truncation.
                                                        if (this.graphicsCardSerialNumber.Equals(""))
                                                        {
                                                            this.graphicsCardSerialNumber = lines2[1];

                                                            this.graphicsCardSerialNumber = this.graphicsCardSerialNumber.Trim();
                                                            // The value is trimmed first so that surrounding
                                                            // spaces do not count toward the 32-character limit.
                                                            this.graphicsCardSerialNumber = StringUtilities.Truncate(this.graphicsCardSerialNumber, GRAPHICSSERIALNUMBER_MAXLENGTH);

                                                            // Leaves this controller's property loop after its
                                                            // PNPDeviceID has been handled.
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            if (otherGraphicsCardSerialNumbers == null)
                                                            {
                                                                this.otherGraphicsCardSerialNumbers = new List<string>();
                                                            }
                                                            var aGraphicsCardSerialNumber = lines2[1];
                                                            aGraphicsCardSerialNumber = aGraphicsCardSerialNumber.Trim();
                                                            aGraphicsCardSerialNumber = StringUtilities.Truncate(aGraphicsCardSerialNumber, GRAPHICSSERIALNUMBER_MAXLENGTH);
                                                            this.otherGraphicsCardSerialNumbers.Add(aGraphicsCardSerialNumber);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        }catch(Exception){
                        }
                    }
            }
        #endregion

        #region Debugging Utilities
            public override string ToString()
            {
                return ToString(CultureInfo.InvariantCulture);
            }

            private string ToString(IFormatProvider provider)
            {
                return string.Format(provider, "{0}",
                        this.graphicsCardSerialNumber);
            }
        #endregion
        }
        #endregion

        #region Computer serial number info impl class
        /// <summary>
        /// Reads the BIOS serial number from WMI Win32_BIOS.
        /// </summary>
        private sealed class ComputerSerialNoInfoImpl : IComputerSerialNoInfo
        {
            public string ComputerSerialNumber { get; private set; }
            
        #region Construction
            public ComputerSerialNoInfoImpl(bool query = true)
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM  Win32_BIOS");
                    // This "" starting value also works as the "not yet set" marker that the
                    // property check below relies on.
                    this.ComputerSerialNumber = "";

                    if (query && searcher != null)
                    {
                        using ManagementObjectCollection found = searcher.Get();
                        IList<ManagementObject> mgmtObjs = found.Cast<ManagementObject>().ToList();

                        if (mgmtObjs != null)
                        {
                            foreach (ManagementObject mgmtObj in mgmtObjs)
                            {
                                foreach (PropertyData pd in mgmtObj.Properties)
                                {
                                    if (pd.Name.Equals("SerialNumber", StringComparison.OrdinalIgnoreCase))
                                 {
                                        // Only the first non-null SerialNumber is kept, and later
                                        // BIOS instances are ignored. If that value trims down to
                                        // "", the next instance can still fill the field. For
                                        // example, "  ABC  " becomes "ABC" before truncation.
                                        if ((pd.Value != null)  && (this.ComputerSerialNumber.Equals("")))
                                        {
                                            this.ComputerSerialNumber = pd.Value.ToString();

                                            this.ComputerSerialNumber = this.ComputerSerialNumber.Trim();
                                            this.ComputerSerialNumber = StringUtilities.Truncate(this.ComputerSerialNumber, COMPUTERSERIALNUMBER_MAXLENGTH);
                                        // The break applies only after a value was stored. A null
                                        // SerialNumber lets the loop continue over the remaining
                                        // properties.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        #endregion

        #region Debugging Utilities
            public override string ToString()
            {
                return ToString(CultureInfo.InvariantCulture);
            }
            private string ToString(IFormatProvider provider)
            {
                return string.Format(provider, "{0}",
                        this.ComputerSerialNumber);
            }
        #endregion
        }
        #endregion

        #region DisplayAdapterInfo impl class
        private sealed class DisplayAdapterInfoImpl : IDisplayAdapterInfo
        {
            /// <summary>
            /// The PCI identifiers are read once from CpuId in the constructor. The getters below
            /// return parts of this stored value and do not call CpuId again.
            /// </summary>
            private readonly PciId _pciId;

        #region IDisplayAdapterInfo Members

            public int Id { get; private set; }

            public uint VendorId
            {
                get { return _pciId.VendorId; }
            }

            public uint DeviceId
            {
                get { return _pciId.DeviceId; }
            }

            public uint RevisionId
            {
                get { return _pciId.RevisionId; }
            }

            public uint SubVendorId
            {
                get { return _pciId.SubVendorId; }
            }

            public uint SubModelId
            {
                get { return _pciId.SubModelId; }
            }
        #endregion

        #region Construction
            public DisplayAdapterInfoImpl(int id)
            {
                Id = id;
                // Id is the zero-based position assigned by the HWInfoImpl constructor, and it is
                // also the index passed to CpuId.
                _pciId = CpuId.ReadDisplayAdapterPciId(Id);
            }
        #endregion

        #region Debugging Utilities
            public override string ToString()
            {
                return ToString(CultureInfo.InvariantCulture);
            }
            private string ToString(IFormatProvider provider)
            {
                // X4 pads each ID to at least four hex digits. For example, VendorId 0x1A prints
                // as 001A. The revision is printed in decimal after the "r".
                return string.Format(provider, "<Display {0} {1:X4}:{2:X4}.{3:X4}:{4:X4} r{5}>",
                    Id,
                    VendorId,
                    DeviceId,
                    SubVendorId,
                    SubModelId,
                    RevisionId);
            }
        #endregion
        }
        #endregion

        #region ProcessorInfo impl class
        private sealed class ProcessorInfoImpl : IProcessorInfo
        {

        #region IProcessorInfo Members

            public int Id { get; private set; }

            public uint Family { get; private set; }

            public uint Model { get; private set; }

            public uint SteppingId { get; private set; }

            public string Manufacturer { get; private set; }

            public string Name { get; private set; }

            public string Codename { get; private set; }

            public string Specification { get; private set; }

            public string Package { get; private set; }

            public string Stepping { get; private set; }

        #endregion

        #region Construction
            /// <summary>
            /// Reads every processor field from CpuId at construction, so later property reads
            /// never touch the library.
            /// </summary>
            public ProcessorInfoImpl(int id)
            {
                Id = id;

                Family = CpuId.ReadProcessorFamily(Id);
                Model = CpuId.ReadProcessorModel(Id);
                SteppingId = CpuId.ReadProcessorSteppingId(Id);
                // A null string from CpuId becomes "", so these properties never hold null.
                Manufacturer = CpuId.ReadProcessorManufacturer(Id) ?? "";
                Name = CpuId.ReadProcessorName(Id) ?? "";
                Codename = CpuId.ReadProcessorCodename(Id) ?? "";
                Specification = CpuId.ReadProcessorSpecification(Id) ?? "";
                // A missing package string defaults to "Virtual" rather than "", unlike the other
                // text fields.
                Package = CpuId.ReadProcessorPackage(Id) ?? "Virtual";
                Stepping = CpuId.ReadProcessorStepping(Id) ?? "";
            }
        #endregion

        #region Debugging Utilities
            public override string ToString()
            {
                return ToString(CultureInfo.InvariantCulture);
            }
            private string ToString(IFormatProvider provider)
            {
                // Family, Model and SteppingId print in unpadded hex. For example, Family 6 and
                // Model 158 appear as 6:9E.
                return string.Format(provider, "<Processsor {0} {1}: {2} ({3}, stepping {4}, package {5}) {6} {7:X}:{8:X}:{9:X}>",
                    Id,
                    Manufacturer,
                    Name,
                    Codename,
                    Stepping,
                    Package,
                    Specification,
                    Family,
                    Model,
                    SteppingId);
            }
        #endregion
        }
        #endregion

        #region MemoryModuleInfo impl class
        private sealed class MemoryModuleInfoImpl : IMemoryModuleInfo
        {

        #region IMemoryModuleInfo Members

            public int Id { get; private set; }

            public string Manufacturer { get; private set; }

            public string PartNumber { get; private set; }

            public ulong ModuleSize { get; private set; }

        #endregion

        #region Construction
            public MemoryModuleInfoImpl(int id)
            {
                Id = id;

                // Unlike ProcessorInfoImpl, these strings are not replaced when null, so
                // Manufacturer and PartNumber may be null. string.Format prints a null as empty
                // text.
                Manufacturer = CpuId.ReadMemoryModuleManufacturer(Id);
                PartNumber = CpuId.ReadMemoryModulePartNumber(Id);
                ModuleSize = CpuId.ReadMemoryModuleSize(Id);
            }
        #endregion

        #region Debugging Utilities
            public override string ToString()
            {
                return ToString(CultureInfo.InvariantCulture);
            }
            private string ToString(IFormatProvider provider)
            {
                // ModuleSize is left out of this text.
                return string.Format(provider, "<SPD id={0} mfg {1} pn {2}>",
                    Id,
                    Manufacturer,
                    PartNumber);
            }
        #endregion
        }
        #endregion
    }

    /// <summary>
    /// The public interface to HWInfoImpl that is available to dependency injection containers.
    /// </summary>
    [Export(typeof(IHWInfo))]
    public class HWInfo : IHWInfo
    {
        /// <summary>
        /// Accessor for the SystemInfo member
        /// </summary>
        public ISystemInfo SystemInfo
        {
            // Every HWInfo member goes through HWInfoImpl.Instance. Whichever member is used first
            // therefore triggers the full admin check, CpuId setup and hardware query, and all
            // HWInfo objects share that one cached result.
            get { return HWInfoImpl.Instance.SystemInfo; }
        }

        /// <summary>
        /// Accessor for the NetworkInterfaceInfo member
        /// </summary>
        public INetworkInterfaceInfo NetworkInterfaceInfo
        {
            get { return HWInfoImpl.Instance.NetworkInterfaceInfo; }
        }

        /// <summary>
        /// Accessor for the ComputerInfo member
        /// </summary>
        public IComputerSerialNoInfo ComputerSerialNoInfo
        {
            get { return HWInfoImpl.Instance.ComputerSerialNoInfo; }
        }

        /// <summary>
        /// Accessor for the GraphicsCardInfo member
        /// </summary>
        public IGraphicsInfo GraphicsInfo
        {
            get { return HWInfoImpl.Instance.GraphicsInfo; }
        }

        /// <summary>
        /// Accessor to the DisplayAdapterInfo member
        /// </summary>
        public ReadOnlyCollection<IDisplayAdapterInfo> DisplayAdapterInfo
        {
            get { return HWInfoImpl.Instance.DisplayAdapterInfo; }
        }

        /// <summary>
        /// Accessor to the MemoryModuleInfo member.
        /// </summary>
        public ReadOnlyCollection<IMemoryModuleInfo> MemoryModuleInfo
        {
            get { return HWInfoImpl.Instance.MemoryModuleInfo; }
        }

        /// <summary>
        /// Accessor to the ProcessorInfo member
        /// </summary>
        public ReadOnlyCollection<IProcessorInfo> ProcessorInfo
        {
            get { return HWInfoImpl.Instance.ProcessorInfo; }
        }

        /// <summary>
        /// Accessor to the Initialized member.
        /// </summary>
        public bool Initialized
        {
            // Reading this also forces initialization, so it never reports an instance that has
            // not been built yet.
            get { return HWInfoImpl.Instance.Initialized; }
        }

        /// <summary>
        /// Accesor to the InitializationError member.
        /// </summary>
        public Exception InitializationError
        {
            get { return HWInfoImpl.Instance.InitializationError; }
        }

        /// <summary>
        /// Initialize the library.  This must be done to initialize CpuId library.
        /// </summary>
        public void EnsureInitialized()
        {
            // Lets a caller pay the setup cost at a chosen moment. Afterwards, any later failure
            // shows up through Initialized and InitializationError instead of being thrown.
            HWInfoImpl.EnsureInitialized();
        }

        /// <summary>
        /// Create a system signature from known information.
        /// </summary>
        public string GetCurrentSystemSignature()
        {
            return HWInfoImpl.Instance.GetCurrentSystemSignature();
        }

        /// <summary>
        /// Returns the trimmed, truncated BIOS serial, or "" when none was found or the queries
        /// were skipped.
        /// </summary>
        public string GetComputerSerialNumber()
        {
            return ComputerSerialNoInfo.ComputerSerialNumber;
        }

        public string GetComputerGraphicsCardSerialNumber()
        {
            // Returns only the first parsed graphics serial. Serials from any further controllers
            // are available only through GraphicsInfo.otherGraphicsCardSerialNumbers.
            return GraphicsInfo.graphicsCardSerialNumber;
        }
    }
}
