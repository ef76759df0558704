using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk
{
    public sealed partial class Volume
    {
        /// <summary>
        /// Gets the minimum automatic save interval
        /// </summary>
        public uint MinAutoSaveIntervalSeconds
        {
            // 300 seconds is 5 minutes.
            get { return 300; }
        }

        /// <summary>
        /// Gets the maximum automatic save interval
        /// </summary>
        public uint MaxAutoSaveIntervalSeconds
        {
            // 32400 seconds is 9 hours.
            get { return 32400; }
        }

        /// <summary>
        /// Gets a value indicating whether Background Update is supported
        /// </summary>
        [DependsOn("License.IsLicensed", "License.V41FeaturesVisible")]
        public bool BackgroundUpdateSupported { get { return License.V41FeaturesVisible && License.IsLicensed; } }

        /// <summary>
        /// Gets the enum of supported Boot Sectors
        /// </summary>
        public ReadOnlyObservableCollection<FormatBootSector> BootSectorsSupported
        {
            // Created once from PlatformDetails on first access. The constructor copies the items,
            // so a later change to PlatformDetails is not reflected.
            get { return _bootSectorsSupported ?? (_bootSectorsSupported = new ReadOnlyObservableCollection<FormatBootSector>(new ObservableCollection<FormatBootSector>(PlatformDetails.BootSectorsSupported))); }
        }

        /// <summary>
        /// Gets a value indicating whether Load in Background is supported
        /// </summary>
        [DependsOn("License.IsLicensed", "License.V41FeaturesVisible")]
        public bool LoadInBackgroundSupported { get { return License.V41FeaturesVisible && License.IsLicensed; } }

        /// <summary>
        /// Gets the minimum disk size in megabytes
        /// </summary>
        public uint MinDiskMegabytes
        {
            get
            {
                // With V44 features visible the minimum is 6 MB, otherwise 5 MB.
                if (License.V44FeaturesVisible) { return 6; }
                return 5;
            }
        }

        /// <summary>
        /// Gets the maximum disk size in megabytes
        /// </summary>
        [DependsOn("UseHighMemorySupported", "UseHighMemory", 
            "PlatformDetails.UpperMemoryAvailableMegabytes", "PlatformDetails.PhysicalMemoryMegabytes", "PlatformDetails.UnlicensedDiskMaxMegabytes",
            "License.IsLicensed", "License.RestrictDiskMegabytes")]
        public uint MaxDiskMegabytes
        {
            get
            {
                // Physical memory at or below the reserve yields 0 instead of wrapping the uint.
                // For example, 8192 MB physical leaves 7192 MB.
                var memory = UseHighMemorySupported && UseHighMemory
                    ? PlatformDetails.UpperMemoryAvailableMegabytes
                    : (PlatformDetails.PhysicalMemoryMegabytes > OSReservedMemoryMegabytes
                        ? PlatformDetails.PhysicalMemoryMegabytes - OSReservedMemoryMegabytes
                        : 0u);

                if (License == null || !License.IsLicensed)
                {
                    // An unlicensed copy is capped at UnlicensedDiskMaxMegabytes. A licensed copy
                    // is capped only when RestrictDiskMegabytes has a value.
                    memory = Math.Min(memory, PlatformDetails.UnlicensedDiskMaxMegabytes);
                }
                else
                {
                    uint? diskLimit = License.RestrictDiskMegabytes;
                    if (diskLimit != null)
                    {
                        memory = Math.Min(memory, License.RestrictDiskMegabytes.Value);
                    }
                }

                //round down to a multiple of the quantization unit for this size
                return RoundToDiskMegabytesIncrement(memory);
            }
        }

        /// <summary>
        /// Gets the amount of memory reserved for the operating system, in megabytes
        /// </summary>
        public uint OSReservedMemoryMegabytes
        {
            get { return 1000; }
        }

        /// <summary>
        /// Gets an enum of supported file systems
        /// </summary>
        public ReadOnlyObservableCollection<FormatFileSystem> FileSystemsSupported
        {
            get { return _fileSystemsSupported ?? (_fileSystemsSupported = new ReadOnlyObservableCollection<FormatFileSystem>(FileSystems)); }
        }

        private ObservableCollection<FormatFileSystem> FileSystems
        {
            get
            {
                if (_fileSystems == null)
                {
                    // The field is assigned before UpdateFileSystems runs, because that method
                    // reads this property back. Subscribing afterwards keeps the initial VFAT
                    // insert from reaching OnFileSystemsCollectionChanged.
                    _fileSystems = new ObservableCollection<FormatFileSystem>(PlatformDetails.FileSystemsSupported);
                    UpdateFileSystems();
                    _fileSystems.CollectionChanged += OnFileSystemsCollectionChanged;
                }
                return _fileSystems;
            }
        }

        //Insert the hidden FAT32 file system if necessary
        [ChangeHandler("License.V42FeaturesVisible")]
        private void UpdateFileSystems()
        {
            if (License.V42FeaturesVisible)
            {
                if (!FileSystems.Contains(FormatFileSystem.VFAT))
                {
                    // VFAT goes right after FAT32's position in the platform list. If FAT32 is
                    // absent, IndexOf gives -1, so VFAT is inserted at the front.
                    FileSystems.Insert(PlatformDetails.FileSystemsSupported.IndexOf(FormatFileSystem.FAT32) + 1, FormatFileSystem.VFAT);
                }
            }
            else
            {
                // Remove does nothing when VFAT is not present.
                FileSystems.Remove(FormatFileSystem.VFAT);
            }
        }

        /// <summary>
        /// Gets a value indicating whether supports permission escalation for sufficiently large disks
        /// </summary>
        public bool UseHighMemorySupported { get { return PlatformDetails.UseHighMemorySupported; } }

        [Reexported]
        private IPlatformDetails PlatformDetails
        {
            get { return _platformDetails; }
            set
            {
                // The listener is moved from the old object to the new one before the change is
                // raised, so only the current object's nested changes are forwarded.
                if (ReferenceEquals(value, _platformDetails)) { return; }

                RemoveListener(_platformDetails, () => PlatformDetails);
                _platformDetails = value;
                AddListener(_platformDetails, () => PlatformDetails);

                OnPropertyChanged(() => PlatformDetails);
            }
        }

        private ILicense License
        {
            get { return _license; }
            set
            {
                // Same pattern as PlatformDetails: unhook the old license, hook the new one, then
                // notify.
                if (ReferenceEquals(value, _license)) { return; }

                RemoveListener(_license, () => License);
                _license = value;
                AddListener(_license, () => License);

                OnPropertyChanged(() => License);
            }
        }
    }
}
