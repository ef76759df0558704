/*
 * Collects facts about the running machine once, in the constructor, and exposes them read-only to
 * the rest of the application through IPlatformDetails. The constructor first sets the unlicensed
 * size cap from the branding vendor and the installed memory modules. It then picks the
 * boot-sector and file-system lists, with ReFS only when License.V44FeaturesVisible is set. Next
 * it rejects operating systems it cannot serve and derives the platform id, driver device name and
 * physical memory size. Apart from UnlicensedDiskMaxMegabytes, no value changes after
 * construction, while the two private properties query memory modules and WMI again on every read
 * instead of caching.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Management;
using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.VisualBasic.Devices;

namespace Renrimex.RAMDisk
{
    [Export(typeof (IPlatformDetails))]
    internal class PlatformDetails : NotificationObject, IPlatformDetails
    {
        /// <summary>
        /// Bytes in one megabyte (1024 × 1024); every megabyte figure in this class is bytes
        /// divided by this, truncated unless rounded up explicitly.
        /// </summary>
        private const int BytesPerMByte = 1048576;
        private readonly ReadOnlyCollection<FormatBootSector> _bootSectorsSupported;
        private readonly string _deviceName;
        private readonly ReadOnlyCollection<FormatFileSystem> _fileSystemsSupported;
        private readonly string _platformName;
        private readonly bool _useHighMemorySupported;
        private readonly string _platformId;
        private readonly uint _physicalMemoryMegabytes;
        private readonly uint _upperAddressUsedMegabytes;
        private readonly uint _upperMemoryAvailableMegabytes;
        /// <summary>
        /// The only field written outside a field initializer or readonly assignment; it changes
        /// through the UnlicensedDiskMaxMegabytes setter so that PropertyChanged is raised.
        /// </summary>
        private uint _unlicensedDiskMaxMegabytes;
        /// <summary>
        /// Kept so TotalPhysicalMegabytes can re-read the module list each time it is accessed.
        /// </summary>
        private IHWInfo hwInfo;

        private IFormalLogger Logger { get; set; }

        [ImportingConstructor]
        public PlatformDetails(
            [NotNull] IApplicationServices applicationServices,
            [NotNull] ILogManager logManager,
            [NotNull] OperatingSystemInfo operatingSystemInfo,
            [NotNull] IHWInfo hwInfo,
            [NotNull] IBranding branding)
        {
            this.hwInfo = hwInfo;
            // The logger is obtained first so every later step, including the operating system
            // checks that throw, can log.
            Logger = logManager.GetLogger(GetType());
            Logger.Debug("Initializing new PlatformDetails object");

            // Only the AMD vendor id looks at module makers; any other vendor id gets the fixed
            // 1023 MB cap.
            if (branding.VendorId == "AMD")
            {
                // True when at least one module's maker, after trimming, begins with "AMD" under a
                // case-sensitive ordinal match; an empty module list gives false.
                HaveAmdMemory = hwInfo.MemoryModuleInfo.Any(info => info.Manufacturer.Trim().StartsWith("AMD", StringComparison.Ordinal));
                Logger.Debug("Have AMD memory: {0}", HaveAmdMemory);
                // With AMD memory the cap is 6 × 1023 = 6138 MB, otherwise 4 × 1023 = 4092 MB;
                // since the field starts at 0, the setter raises PropertyChanged here.
                UnlicensedDiskMaxMegabytes = (HaveAmdMemory ? 6U : 4U)*1023U;
            }
            else
            {
                HaveAmdMemory = false;
                UnlicensedDiskMaxMegabytes = 1023U;
            }
            Logger.Debug("Unlicensed max Megabytes: {0}", UnlicensedDiskMaxMegabytes);

            _bootSectorsSupported = new List<FormatBootSector>
            {
                FormatBootSector.Full,
                FormatBootSector.Minimal
            }.AsReadOnly();
            Logger.Debug("Boot Sectors Supported: {0}", _bootSectorsSupported);

            // ReFS is offered, first in the list, only when the license has V44FeaturesVisible;
            // the other four file systems appear in the same order in both lists.
            _fileSystemsSupported = (applicationServices.License.V44FeaturesVisible)
                                        ? new List<FormatFileSystem>
                                        {
                                            FormatFileSystem.ReFS,
                                            FormatFileSystem.FAT,
                                            FormatFileSystem.FAT32,
                                            FormatFileSystem.exFAT,
                                            FormatFileSystem.NTFS
                                        }.AsReadOnly()
                                        : new List<FormatFileSystem>
                                        {
                                            FormatFileSystem.FAT,
                                            FormatFileSystem.FAT32,
                                            FormatFileSystem.exFAT,
                                            FormatFileSystem.NTFS
                                        }.AsReadOnly();
            Logger.Debug("File Systems Supported: {0}", _fileSystemsSupported);

            // These checks run after the lists are built, so an unsupported system still logs the
            // lists before the constructor throws and no instance is created.
            if (!operatingSystemInfo.IsWin32NT)
            {
                throw new PlatformNotSupportedException("Windows NT Required");
            }

            // A 5.x kernel selects the XP id and the RamDiskSE device, a 6.x kernel the VE id and
            // the RamDiskVE device; PlatformName becomes RAMDiskXP or RAMDiskVE, which the
            // registry repos use as the service key name.
            if (operatingSystemInfo.Is5XKernel)
            {
                _platformId = "XP";
                _deviceName = @"\\.\RamDiskSE";
            }
            else if (operatingSystemInfo.Is6XKernel)
            {
                _platformId = "VE";
                _deviceName = @"\\.\RamDiskVE";
            }
            else
            {
                throw new PlatformNotSupportedException("Unsupported operating system version");
            }

            _platformName = "RAMDisk" + PlatformId;
            Logger.Debug("Platform Name: {0}", PlatformName);
            Logger.Debug("Device Name: {0}", DeviceName);

            IsServer = operatingSystemInfo.IsWinServer;
            Logger.Debug("Is Server: {0}", IsServer);
            Is64Bit = operatingSystemInfo.Is64Bit;
            Logger.Debug("Is 64-bit: {0}", Is64Bit);

            // Upper memory figures and high-memory support are set to zero and false here and
            // never change, so UseHighMemorySupported reports false for this class.
            _upperAddressUsedMegabytes = 0;
            _upperMemoryAvailableMegabytes = 0;
            _useHighMemorySupported = false;

            // Truncating division: 8589934592 bytes gives 8192 MB, and any remainder under 1 MB is
            // dropped.
            _physicalMemoryMegabytes = (uint) (new ComputerInfo().TotalPhysicalMemory/BytesPerMByte);
            Logger.Debug("High Mem Supported: {0}", _useHighMemorySupported);
            Logger.Debug("Physical Memory: {0} MB", PhysicalMemoryMegabytes);
            Logger.Debug("Upper Address Used: {0} MB", UpperAddressUsedMegabytes);
        }

        /// <summary>
        /// Sums memory from the first source that reports anything: the hwInfo module list, then
        /// WMI CIM_PhysicalMemory, then ComputerInfo.
        /// </summary>
        private uint TotalPhysicalMegabytes
        {
            get
            {
                ulong totalBytes = 0;
                // foundSome marks that a source returned entries, not that their sizes are
                // nonzero, so a source listing modules of size 0 still stops the fallback.
                var foundSome = false;
                
                foreach (var moduleInfo in hwInfo.MemoryModuleInfo)
                {
                    foundSome = true;
                    totalBytes += moduleInfo.ModuleSize;
                }

                if (!foundSome)
                {
                    // EnumerateDeep also returns instances of classes derived from
                    // CIM_PhysicalMemory.
                    var opts = new EnumerationOptions { EnumerateDeep = true };
                    var mc = new ManagementClass("CIM_PhysicalMemory");

                    foreach (ManagementObject memoryChip in mc.GetInstances(opts))
                    {
                        foundSome = true;
                        // Capacity counts only when it is boxed as a ulong; a missing or
                        // differently typed value adds 0.
                        var chipBytes = memoryChip["Capacity"] is ulong ? (ulong) memoryChip["Capacity"] : 0;
                        Logger.Debug("CIM_PhysicalMemory {0} capacity {1}", memoryChip, chipBytes);

                        totalBytes += chipBytes;
                    }
                }

                if (!foundSome)
                {
                    totalBytes = new ComputerInfo().TotalPhysicalMemory;
                }

                // Two 4096 MB modules give 8589934592 bytes, returned as 8192.
                return (uint) (totalBytes/BytesPerMByte);
            }
        }

        /// <summary>
        /// Finds the highest ending address among the device memory ranges that WMI
        /// Win32_DeviceMemoryAddress reports, converts it to megabytes, and applies a lower bound
        /// and a server allowance.
        /// </summary>
        private uint UpperAddressUsedByWinMegabytes
        {
            get
            {
                ulong maxEndAddress = 0;
                var opts = new EnumerationOptions {EnumerateDeep = true};
                var dma = new ManagementClass("Win32_DeviceMemoryAddress");

                foreach (ManagementObject usedAddress in dma.GetInstances(opts))
                {
                    var endAddress =
                        usedAddress["EndingAddress"] is ulong ? (ulong) usedAddress["EndingAddress"] : 0;

                    Logger.Debug("Win32_DeviceMemoryAddress {0} end {1}", usedAddress, endAddress);

                    if (endAddress > maxEndAddress)
                    {
                        maxEndAddress = endAddress;
                    }
                }

                // Rounds up: an end of 5242881 bytes, just past 5 MB, gives (5242881 + 1048575) /
                // 1048576 = 6.
                var maxMBytes = (uint) ((maxEndAddress + BytesPerMByte - 1)/BytesPerMByte); //roundup conversion to MBytes
                // Never less than 4096 MB, so an end address of 0xFFFFFFFF, which rounds to 4096,
                // or any lower address yields 4096.
                maxMBytes = Math.Max(maxMBytes, 4096);

                // Servers get 1025 MB more on top, so 4096 becomes 5121.
                if (IsServer)
                {
                    maxMBytes += 1025;
                }

                return maxMBytes;
            }
        }

        #region IPlatformDetails Members

        public ReadOnlyCollection<FormatBootSector> BootSectorsSupported
        {
            get { return _bootSectorsSupported; }
        }

        public string DeviceName
        {
            get { return _deviceName; }
        }


        public bool HaveAmdMemory { get; private set; }

        public ReadOnlyCollection<FormatFileSystem> FileSystemsSupported
        {
            get { return _fileSystemsSupported; }
        }

        public bool Is64Bit { get; private set;}

        public uint UnlicensedDiskMaxMegabytes
        {
            get { return _unlicensedDiskMaxMegabytes; }
            // The setter is private and skips equal values, so PropertyChanged is raised only on a
            // real change.
            private set
            {
                if (value == _unlicensedDiskMaxMegabytes)
                {
                    return;
                }
                _unlicensedDiskMaxMegabytes = value;
                RaisePropertyChanged(() => UnlicensedDiskMaxMegabytes);
            }
        }

        public uint PhysicalMemoryMegabytes
        {
            get { return _physicalMemoryMegabytes; }
        }

        public uint UpperAddressUsedMegabytes
        {
            get { return _upperAddressUsedMegabytes; }
        }

        public uint UpperMemoryAvailableMegabytes
        {
            get { return _upperMemoryAvailableMegabytes; }
        }

        public string PlatformId
        {
            get { return _platformId; }
        }

        public string PlatformName
        {
            get { return _platformName; }
        }

        public bool UseHighMemorySupported
        {
            get { return _useHighMemorySupported; }
        }

        public bool IsServer { get; private set; }

        #endregion
    }
}
