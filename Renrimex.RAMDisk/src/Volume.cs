using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace Renrimex.RAMDisk
{
    /// <summary>
    /// Data class for a RAMDisk Volume that extends the <see cref="System.ComponentModel.INotifyPropertyChanged"/> interface
    /// </summary>
    public sealed partial class Volume : DataModelBase<Volume>, IVolume, IVolumeSettings, IVolumeSettingsConstraints, IExtendedErrorInfo, IDataErrorInfo
    {
        #region Member Fields

        private IPlatformDetails _platformDetails;
        private ILicense _license;

        private readonly IBranding _branding;

        private bool _autoSave;
        private uint _autoSaveIntervalSeconds;
        private bool _autoStart;
        private bool _backgroundUpdate;
        private bool _findAndFormatNewDisk;
        private FormatBootSector _bootSector;
        private FormatBootSector _oldBootSector;
        private bool _clearMemoryOnExit;
        private bool _nonSystemDriveImages;

        private bool _createTempDir;
        private bool _oldCreateTempDir;

        private string _diskLabel;
        private string _oldDiskLabel;
        private string _driveLetter;
        private string _oldDriveLetter;
        private uint _diskMegabytes;
        private uint _oldDiskMegabytes;

        private bool _doNotCompress;
        private bool _doNotCreateBackupFile;
        private FormatFileSystem _fileSystem;
        private FormatFileSystem _oldFileSystem;

        private bool _loadAtNextStartup;
        private bool _loadAtStartup;

        private string _imagePath;
        private bool? _loadInBackground;
        private bool _saveAtShutdown;

        private bool _setDiskLabel;
        private bool _oldSetDiskLabel;
        private bool _useHighMemory;

        private ObservableCollection<FormatFileSystem> _fileSystems;
        private ReadOnlyObservableCollection<FormatFileSystem> _fileSystemsSupported;
        private ReadOnlyObservableCollection<FormatBootSector> _bootSectorsSupported;

        private bool _disposed;
        private uint _diskMegabytesIncrement;

        #endregion Member Fields

        /// <summary>
        /// With AppName "Disk" this gives "C:\Disk.img".
        /// </summary>
        private string DefaultSavePath { get { return "C:\\" + _branding.AppName + ".img"; } }

        /// <summary>
        /// Constructor (from IApplicationServices)
        /// </summary>
        /// <param name="applicationServices"><see cref="IApplicationServices"/> to initialize from</param>
        public Volume(IApplicationServices applicationServices)
            : this(applicationServices.Platform, applicationServices.LogManager, applicationServices.Branding, applicationServices.License) { }

        /// <summary>
        /// Constructor (base)
        /// </summary>
        /// <param name="platformDetails"><see cref="IPlatformDetails"/> to initialize from</param>
        /// <param name="logManager"><see cref="ILogManager"/> to initialize from</param>
        /// <param name="branding"><see cref="IBranding"/> to initialize from</param>
        /// <param name="license"><see cref="ILicense"/> to initialize from</param>
        public Volume(IPlatformDetails platformDetails, ILogManager logManager,
            IBranding branding, ILicense license)
        {
            Logger = logManager.GetLogger(GetType());
            Logger.Debug("Initializing new Volume object");

            _branding = branding;

            // Notifications stay off so that assigning the dependencies raises no change events on
            // a half-built object.
            using (SuspendPropertyNotifications())
            {
                PlatformDetails = platformDetails;
                License = license;
            }

            // Must run after PlatformDetails and License are set. SetToDefaults reads
            // License.V44FeaturesVisible and the supported file systems and features, so the
            // license must be non-null here.
            SetToDefaults();
            Logger.Debug("Initialization complete");
        }

        /// <summary>
        /// Calculates the chosen quantization unit of a given size
        /// </summary>
        /// <param name="size">Size to choose a unit for</param>
        /// <returns>The chosen unit for <paramref name="size"/></returns>
        [Pure]
        public uint IncrementForDiskMegabytes(uint size)
        {
            const uint smallUnit = 1;
            const uint mediumUnit = 2;
            const uint largeUnit = 3;
            const uint hugeUnit = 4;

            const uint oneG = 1024;
            const uint twoG = 2048;
            const uint threeG = 3072;

            // The bands are: below 1024 gives 1, 1024 to 2048 gives 2, 2049 to 3072 gives 3, and
            // above 3072 gives 4. The lower bound is inclusive but the two upper checks are
            // strict.
            if (size >= oneG)
            {
                if (size > twoG)
                {
                    if (size > threeG)
                    {
                        return hugeUnit;
                    }
                    return largeUnit;
                }
                return mediumUnit;
            }
            return smallUnit;
        }

        /// <summary>
        /// Rounds a size to a multiple of the chosen quantization unit for its size
        /// </summary>
        /// <param name="size">Size to round</param>
        /// <returns><paramref name="size"/> rounded to a multiple of the chosen quantization unit for its size</returns>
        [Pure]
        public uint RoundToDiskMegabytesIncrement(uint size)
        {
            var increment = IncrementForDiskMegabytes(size);
            // Integer division always rounds down and the increment is never zero. For example,
            // 3075 has increment 4 and becomes 3072, while 1025 has increment 2 and becomes 1024.
            return (size / increment) * increment;
        }

        /// <summary>
        /// Enforces rudimentary semantic invariants and sets the Volume instance to default values
        /// </summary>
        public void SetToDefaults()
        {
            // Suspended so that a full reset does not raise one change event per property.
            using (SuspendPropertyNotifications())
            {
                //BackgroundUpdateSupported
                AutoSave = !BackgroundUpdateSupported;
                // 300 seconds is five minutes.
                AutoSaveIntervalSeconds = 300;
                AutoStart = true;

                //BackgroundUpdateSupported
                BackgroundUpdate = BackgroundUpdateSupported;
                // Each current value and its Old counterpart are given the same value, so they
                // match after a reset.
                BootSector = OldBootSector = FormatBootSector.NotFat;
                ClearMemoryOnExit = false;
                NonSystemDriveImages = false;
                CreateTempDir = OldCreateTempDir = false;
                DiskLabel = OldDiskLabel = null;
                // 40 is below 1024, so its increment is 1 and it is already a rounded size.
                DiskMegabytes = OldDiskMegabytes = 40;
                // DoNotCreateBackupFile below copies BackgroundUpdate, so that line must stay
                // after the BackgroundUpdate assignment.
                DoNotCompress = false;

                //BackgroundUpdateSupported
                DoNotCreateBackupFile = BackgroundUpdate;
                // Takes the first supported entry in priority order, with NTFS first. If none is
                // supported, FirstOrDefault yields the enum's default value.
                FileSystem = OldFileSystem = DefaultFilesystemPriority.FirstOrDefault(fs => FileSystemsSupported.Contains(fs));
                if (License.V44FeaturesVisible)
                {
                    LoadAtStartup = true;
                }
                else
                {
                    LoadAtStartup = false;
                }
                // Set to true whatever the license allows.
                LoadAtNextStartup = true;
                //based on defaultpath
                ImagePath = null;
                //LoadInBackgroundDefault
                LoadInBackground = LoadInBackgroundDefault;

                //BackgroundUpdateSupported
                SaveAtShutdown = !BackgroundUpdateSupported;

                SetDiskLabel = OldSetDiskLabel = false;
                UseHighMemory = false;
            }
        }
    }
}
