/*
 * Holds one RAM disk volume's settings as change-notifying properties, and compares a current set
 * against a proposed one to decide what applying it requires. Copying in either direction goes
 * through CopySettings, which assigns property by property, so only values that actually differ
 * raise a change notification on this class. SameSettings checks full equality, while NeedRefresh
 * and NeedRestart check narrower groups of settings and report whether the change needs a refresh
 * or a restart. The Old-prefixed properties stand apart: no copy, comparison or decision method
 * here reads or writes them.
 */
namespace Renrimex.RAMDisk
{
    /// <summary>
    /// The setters below share one pattern: return early when the new value equals the stored one,
    /// otherwise store it and call OnPropertyChanged with a lambda naming the property.
    /// </summary>
    internal class SavedVolumeSettings : Renrimex.ObjectModel.DataModelBase<SavedVolumeSettings>, Renrimex.RAMDisk.Interfaces.Models.IVolumeSettings, System.ComponentModel.INotifyPropertyChanged
    {
        private bool _autoSave;
        private uint _autoSaveIntervalSeconds;
        private bool _autoStart;
        private bool _backgroundUpdate;
        private Renrimex.RAMDisk.Interfaces.Models.FormatBootSector _bootSector;
        /// <summary>
        /// Fields with the _old prefix back the Old-prefixed properties and keep their default
        /// values unless those properties are assigned directly.
        /// </summary>
        private Renrimex.RAMDisk.Interfaces.Models.FormatBootSector _oldBootSector;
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
        private Renrimex.RAMDisk.Interfaces.Models.FormatFileSystem _fileSystem;
        private Renrimex.RAMDisk.Interfaces.Models.FormatFileSystem _oldFileSystem;
        private string _imagePath;
        private bool _loadAtStartup;
        private bool _loadInBackground;
        private bool _saveAtShutdown;
        private bool _setDiskLabel;
        private bool _oldSetDiskLabel;
        private bool _useHighMemory;

        /// <summary>
        /// Passing null throws a NullReferenceException at CopySettings' first read of the source;
        /// DefaultSettings is still null after construction.
        /// </summary>
        public SavedVolumeSettings (Renrimex.RAMDisk.Interfaces.Models.IVolumeSettings other)
        {
            CopyFrom(other);
        }

        /// <summary>
        /// Only SetToDefaults reads this, so it must be assigned before that call.
        /// </summary>
        public Renrimex.RAMDisk.Interfaces.Models.IVolumeSettings DefaultSettings { private get; set; }

        public void CopyFrom(Renrimex.RAMDisk.Interfaces.Models.IVolumeSettings other)
        {
            CopySettings(this, other);
        }

        /// <summary>
        /// The values are written through the other object's own setters, so whether it raises
        /// notifications depends on that object.
        /// </summary>
        public void CopyTo(Renrimex.RAMDisk.Interfaces.Models.IVolumeSettings other)
        {
            CopySettings(other, this);
        }

        /// <summary>
        /// Calls the static overload with this as the left side, so its null-left branch never
        /// applies through this method.
        /// </summary>
        public bool SameSettings(Renrimex.RAMDisk.Interfaces.Models.IVolumeSettings other)
        {
            return SameSettings(this, other);
        }

        /// <summary>
        /// True when any of the nine listed settings differs; AutoStart, LoadAtStartup,
        /// UseHighMemory, drive letter, size, format and label are not part of this check.
        /// ImagePath ignores case, so "D:\Disk.img" against "d:\disk.IMG" counts as unchanged.
        /// </summary>
        public bool NeedRefresh(Renrimex.RAMDisk.Interfaces.Models.IVolumeSettings newSettings)
        {
            return AutoSave != newSettings.AutoSave
                || AutoSaveIntervalSeconds != newSettings.AutoSaveIntervalSeconds
                || BackgroundUpdate != newSettings.BackgroundUpdate
                || ClearMemoryOnExit != newSettings.ClearMemoryOnExit
                || NonSystemDriveImages != newSettings.NonSystemDriveImages
                || DoNotCompress != newSettings.DoNotCompress
                || DoNotCreateBackupFile != newSettings.DoNotCreateBackupFile
                || SaveAtShutdown != newSettings.SaveAtShutdown
                || !string.Equals(ImagePath, newSettings.ImagePath, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The checks run in order and the first one that matches decides the result.
        /// </summary>
        public bool NeedRestart(Renrimex.RAMDisk.Interfaces.Models.IVolumeSettings newSettings)
        {
            // A change to either of these always needs a restart; past this point both are known
            // to be equal on the two objects.
            if (UseHighMemory != newSettings.UseHighMemory || LoadAtStartup != newSettings.LoadAtStartup)
                return true;

            // An image change is a different path, compared ignoring case, or a different
            // background-load flag.
            bool imageChanged = LoadInBackground != newSettings.LoadInBackground
                || !string.Equals(ImagePath, newSettings.ImagePath, System.StringComparison.OrdinalIgnoreCase);

            // With startup loading on, only an image change matters, and size, format, drive
            // letter and label are not checked. Example: both load at startup, DiskMegabytes goes
            // from 512 to 1024, same path and flag: returns false.
            if (newSettings.LoadAtStartup)
                return imageChanged;

            // With startup loading off, an image change counts only if the new settings update in
            // the background or save at shutdown; otherwise it falls through and by itself ends in
            // false.
            if ((newSettings.BackgroundUpdate || newSettings.SaveAtShutdown) && imageChanged)
                return true;

            // DriveLetter uses the string != operator, which is ordinal and case-sensitive, so
            // "e:" against "E:" counts as a change here.
            if (BootSector != newSettings.BootSector
                || CreateTempDir != newSettings.CreateTempDir
                || DiskMegabytes != newSettings.DiskMegabytes
                || FileSystem != newSettings.FileSystem
                || DriveLetter != newSettings.DriveLetter
                || SetDiskLabel != newSettings.SetDiskLabel)
                return true;

            // SetDiskLabel is equal on both sides by now, so a label difference matters only when
            // labelling is on; "RAM" against "ram" differs under the ordinal comparison.
            return SetDiskLabel && !string.Equals(DiskLabel, newSettings.DiskLabel, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Copies twenty settings from source to dest in a fixed order; the Old-prefixed values and
        /// DefaultSettings are not copied. Each assignment runs the destination's setter, so on
        /// this class unchanged values raise no notification.
        /// </summary>
        private static void CopySettings(Renrimex.RAMDisk.Interfaces.Models.IVolumeSettings dest, Renrimex.RAMDisk.Interfaces.Models.IVolumeSettings source)
        {
            dest.AutoSave = source.AutoSave;
            dest.AutoSaveIntervalSeconds = source.AutoSaveIntervalSeconds;
            dest.AutoStart = source.AutoStart;
            dest.BackgroundUpdate = source.BackgroundUpdate;
            dest.BootSector = source.BootSector;
            dest.ClearMemoryOnExit = source.ClearMemoryOnExit;
            dest.NonSystemDriveImages = source.NonSystemDriveImages;
            dest.CreateTempDir = source.CreateTempDir;
            dest.DiskLabel = source.DiskLabel;
            dest.DriveLetter = source.DriveLetter;
            dest.DiskMegabytes = source.DiskMegabytes;
            dest.DoNotCompress = source.DoNotCompress;
            dest.DoNotCreateBackupFile = source.DoNotCreateBackupFile;
            dest.FileSystem = source.FileSystem;
            dest.ImagePath = source.ImagePath;
            dest.LoadAtStartup = source.LoadAtStartup;
            dest.LoadInBackground = source.LoadInBackground;
            dest.SaveAtShutdown = source.SaveAtShutdown;
            dest.SetDiskLabel = source.SetDiskLabel;
            dest.UseHighMemory = source.UseHighMemory;
        }

        private static bool SameSettings(Renrimex.RAMDisk.Interfaces.Models.IVolumeSettings left, Renrimex.RAMDisk.Interfaces.Models.IVolumeSettings right)
        {
            // A null left side returns false even when the right side is null too, so two nulls
            // never compare as the same.
            if (ReferenceEquals(null, left))
                return false;
            // Also covers an object compared with itself, skipping the comparisons below.
            if (ReferenceEquals(left, right))
                return true;
            if (ReferenceEquals(null, right))
                return false;

            // Drive letters count as different only when both are non-null, have the same length
            // and differ ordinally. Examples: "E:" against "F:" differs; "E:" against "E:\" counts
            // as same because the lengths differ; null against "E:" counts as same.
            bool sameDrive = !(left.DriveLetter != null
                && right.DriveLetter != null
                && left.DriveLetter.Length == right.DriveLetter.Length
                && !string.Equals(left.DriveLetter, right.DriveLetter, System.StringComparison.Ordinal));

            // Every remaining setting must match: DiskLabel compares with case, ImagePath ignores
            // case, and the Old-prefixed values are not compared.
            return sameDrive
                && left.AutoSave == right.AutoSave
                && left.AutoSaveIntervalSeconds == right.AutoSaveIntervalSeconds
                && left.AutoStart == right.AutoStart
                && left.BackgroundUpdate == right.BackgroundUpdate
                && left.BootSector == right.BootSector
                && left.ClearMemoryOnExit == right.ClearMemoryOnExit
                && left.NonSystemDriveImages == right.NonSystemDriveImages
                && left.CreateTempDir == right.CreateTempDir
                && string.Equals(left.DiskLabel, right.DiskLabel, System.StringComparison.Ordinal)
                && left.DiskMegabytes == right.DiskMegabytes
                && left.DoNotCompress == right.DoNotCompress
                && left.DoNotCreateBackupFile == right.DoNotCreateBackupFile
                && left.FileSystem == right.FileSystem
                && string.Equals(left.ImagePath, right.ImagePath, System.StringComparison.OrdinalIgnoreCase)
                && left.LoadAtStartup == right.LoadAtStartup
                && left.LoadInBackground == right.LoadInBackground
                && left.SaveAtShutdown == right.SaveAtShutdown
                && left.SetDiskLabel == right.SetDiskLabel
                && left.UseHighMemory == right.UseHighMemory;
        }

        public bool AutoSave
        {
            get { return _autoSave; }
            set
            {
                // Comparing first means a repeated assignment, such as one made by CopyFrom with
                // an unchanged value, raises no notification.
                if (value == _autoSave) return;
                _autoSave = value;
                OnPropertyChanged(() => AutoSave);
            }
        }

        public uint AutoSaveIntervalSeconds
        {
            get { return _autoSaveIntervalSeconds; }
            set
            {
                // No range check: 0 or any other uint is stored as given.
                if (value == _autoSaveIntervalSeconds) return;
                _autoSaveIntervalSeconds = value;
                OnPropertyChanged(() => AutoSaveIntervalSeconds);
            }
        }

        public bool AutoStart
        {
            get { return _autoStart; }
            set
            {
                if (value == _autoStart) return;
                _autoStart = value;
                OnPropertyChanged(() => AutoStart);
            }
        }

        public bool BackgroundUpdate
        {
            get { return _backgroundUpdate; }
            set
            {
                if (value == _backgroundUpdate) return;
                _backgroundUpdate = value;
                OnPropertyChanged(() => BackgroundUpdate);
            }
        }

        public Renrimex.RAMDisk.Interfaces.Models.FormatBootSector BootSector
        {
            get { return _bootSector; }
            set
            {
                if (value == _bootSector) return;
                _bootSector = value;
                OnPropertyChanged(() => BootSector);
            }
        }

        /// <summary>
        /// Not written by CopyFrom or CopyTo and not compared anywhere here, so it keeps whatever
        /// was last assigned to it directly.
        /// </summary>
        public Renrimex.RAMDisk.Interfaces.Models.FormatBootSector OldBootSector
        {
            get { return _oldBootSector; }
            set
            {
                if (value == _oldBootSector) return;
                _oldBootSector = value;
                OnPropertyChanged(() => OldBootSector);
            }
        }

        public bool NonSystemDriveImages
        {
            get { return _nonSystemDriveImages; }
            set
            {
                if (value == _nonSystemDriveImages) return;
                _nonSystemDriveImages = value;
                OnPropertyChanged(() => NonSystemDriveImages);
            }
        }

        public bool ClearMemoryOnExit
        {
            get { return _clearMemoryOnExit; }
            set
            {
                if (value == _clearMemoryOnExit) return;
                _clearMemoryOnExit = value;
                OnPropertyChanged(() => ClearMemoryOnExit);
            }
        }

        public bool CreateTempDir
        {
            get { return _createTempDir; }
            set
            {
                if (value == _createTempDir) return;
                _createTempDir = value;
                OnPropertyChanged(() => CreateTempDir);
            }
        }

        public bool OldCreateTempDir
        {
            get { return _oldCreateTempDir; }
            set
            {
                if (value == _oldCreateTempDir) return;
                _oldCreateTempDir = value;
                OnPropertyChanged(() => OldCreateTempDir);
            }
        }

        public string DiskLabel
        {
            get { return _diskLabel; }
            set
            {
                // The string == comparison is ordinal and case-sensitive, so a change of case
                // alone is stored and notified, and null to an empty string also counts as a
                // change.
                if (value == _diskLabel) return;
                _diskLabel = value;
                OnPropertyChanged(() => DiskLabel);
            }
        }

        public string OldDiskLabel
        {
            get { return _oldDiskLabel; }
            set
            {
                if (value == _oldDiskLabel) return;
                _oldDiskLabel = value;
                OnPropertyChanged(() => OldDiskLabel);
            }
        }

        public string DriveLetter
        {
            get { return _driveLetter; }
            set
            {
                // Any string, null included, is stored without a format check; SameSettings and
                // NeedRestart compare it as given.
                if (value == _driveLetter) return;
                _driveLetter = value;
                OnPropertyChanged(() => DriveLetter);
            }
        }

        public string OldDriveLetter
        {
            get { return _oldDriveLetter; }
            set
            {
                if (value == _oldDriveLetter) return;
                _oldDriveLetter = value;
                OnPropertyChanged(() => OldDriveLetter);
            }
        }

        public uint DiskMegabytes
        {
            get { return _diskMegabytes; }
            set
            {
                // No lower or upper bound is enforced here; any change reaching NeedRestart with
                // startup loading off requires a restart.
                if (value == _diskMegabytes) return;
                _diskMegabytes = value;
                OnPropertyChanged(() => DiskMegabytes);
            }
        }

        public uint OldDiskMegabytes
        {
            get { return _oldDiskMegabytes; }
            set
            {
                if (value == _oldDiskMegabytes) return;
                _oldDiskMegabytes = value;
                OnPropertyChanged(() => OldDiskMegabytes);
            }
        }

        public bool DoNotCompress
        {
            get { return _doNotCompress; }
            set
            {
                if (value == _doNotCompress) return;
                _doNotCompress = value;
                OnPropertyChanged(() => DoNotCompress);
            }
        }

        public bool DoNotCreateBackupFile
        {
            get { return _doNotCreateBackupFile; }
            set
            {
                if (value == _doNotCreateBackupFile) return;
                _doNotCreateBackupFile = value;
                OnPropertyChanged(() => DoNotCreateBackupFile);
            }
        }

        public Renrimex.RAMDisk.Interfaces.Models.FormatFileSystem FileSystem
        {
            get { return _fileSystem; }
            set
            {
                if (value == _fileSystem) return;
                _fileSystem = value;
                OnPropertyChanged(() => FileSystem);
            }
        }

        public Renrimex.RAMDisk.Interfaces.Models.FormatFileSystem OldFileSystem
        {
            get { return _oldFileSystem; }
            set
            {
                if (value == _oldFileSystem) return;
                _oldFileSystem = value;
                OnPropertyChanged(() => OldFileSystem);
            }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                // A case-only change is stored and notified here, even though NeedRefresh,
                // NeedRestart and SameSettings treat such paths as equal.
                if (value == _imagePath) return;
                _imagePath = value;
                OnPropertyChanged(() => ImagePath);
            }
        }

        public bool LoadAtStartup
        {
            get { return _loadAtStartup; }
            set
            {
                // A change here always makes NeedRestart true, and when the new value is true it
                // narrows the restart check to image changes.
                if (value == _loadAtStartup) return;
                _loadAtStartup = value;
                OnPropertyChanged(() => LoadAtStartup);
            }
        }

        public bool LoadInBackground
        {
            get { return _loadInBackground; }
            set
            {
                if (value == _loadInBackground) return;
                _loadInBackground = value;
                OnPropertyChanged(() => LoadInBackground);
            }
        }

        public bool SaveAtShutdown
        {
            get { return _saveAtShutdown; }
            set
            {
                if (value == _saveAtShutdown) return;
                _saveAtShutdown = value;
                OnPropertyChanged(() => SaveAtShutdown);
            }
        }

        public bool SetDiskLabel
        {
            get { return _setDiskLabel; }
            set
            {
                if (value == _setDiskLabel) return;
                // Decides whether NeedRestart looks at DiskLabel at all; a change of this flag by
                // itself also requires a restart when startup loading is off.
                _setDiskLabel = value;
                OnPropertyChanged(() => SetDiskLabel);
            }
        }

        public bool OldSetDiskLabel
        {
            get { return _oldSetDiskLabel; }
            set
            {
                if (value == _oldSetDiskLabel) return;
                _oldSetDiskLabel = value;
                OnPropertyChanged(() => OldSetDiskLabel);
            }
        }

        public bool UseHighMemory
        {
            get { return _useHighMemory; }
            set
            {
                // A change here always makes NeedRestart true, whatever else differs.
                if (value == _useHighMemory) return;
                _useHighMemory = value;
                OnPropertyChanged(() => UseHighMemory);
            }
        }

        public void SetToDefaults()
        {
            // Replaces every copied setting with the DefaultSettings values while leaving the
            // Old-prefixed ones as they are; a null DefaultSettings throws a
            // NullReferenceException at CopySettings' first read.
            CopyFrom(DefaultSettings);
        }
    }
}
