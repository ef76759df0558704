using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk
{
    public sealed partial class Volume
    {
        /// <summary>
        /// <para>Gets or sets a value indicating whether AutoSave is enabled</para>
        /// <para>true means AutoSave is enabled</para>
        /// <para>false means AutoSave is disabled</para>
        /// <para>AutoSave automatically saves the RAMDisk image to an image file at an interval specified by AutoSaveIntervalSeconds</para>
        /// </summary>
        public bool AutoSave
        {
            get
            {
                return _autoSave;
            }
            set
            {
                if (value.Equals(_autoSave)) { return; }
                _autoSave = value;
                OnPropertyChanged(() => AutoSave);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating AutoSave interval (in seconds) - i.e., the interval at which the RAMDisk is written to the image file
        /// </summary>
        public uint AutoSaveIntervalSeconds
        {
            get
            {
                return _autoSaveIntervalSeconds;
            }

            set
            {
                if (value == _autoSaveIntervalSeconds) { return; }
                _autoSaveIntervalSeconds = value;
                OnPropertyChanged(() => AutoSaveIntervalSeconds);
            }
        }

        /// <summary>
        /// <para>Validates AutoSaveIntervalSeconds within the supported range</para>
        /// <para>The range can vary depending on the specific product and license</para>
        /// </summary>
        /// <returns>An error message indicating what is wrong with this property</returns>
        [Pure]
        [ValidationDependsOn("MaxAutoSaveIntervalSeconds", "MinAutoSaveIntervalSeconds")]
        private string AutoSaveIntervalSeconds_Validate()
        {
            // Both bounds are inclusive. The bounds come from MinAutoSaveIntervalSeconds and
            // MaxAutoSaveIntervalSeconds, not from constants here.
            if (AutoSaveIntervalSeconds < MinAutoSaveIntervalSeconds ||
                AutoSaveIntervalSeconds > MaxAutoSaveIntervalSeconds)
            {
                return string.Format(CultureInfo.InvariantCulture, "AutoSave interval must be between {0} and {1} seconds", MinAutoSaveIntervalSeconds, MaxAutoSaveIntervalSeconds);
            }
            return null;
        }

        /// <summary>
        /// <para>Gets or sets a value indicating AutoStart</para>
        /// <para>true means AutoStart is enabled</para>
        /// <para>false means AutoStart is disabled</para>
        /// </summary>
        public bool AutoStart
        {
            get
            {
                return _autoStart;
            }
            set
            {
                if (value.Equals(_autoStart)) { return; }
                _autoStart = value;
                OnPropertyChanged(() => AutoStart);
            }
        }

        /// <summary>
        /// <para>Gets or sets a value indicating Background Update</para>
        /// <para>true means Background Update is enabled</para>
        /// <para>false means Background Update is disabled</para>
        /// <para>Background Update writes the RAMDisk to its image file when the volume would otherwise be immediately unmounted</para>
        /// </summary>
        [DependsOn("BackgroundUpdateSupported")]
        public bool BackgroundUpdate
        {
            get
            {
                // The stored preference is kept, but it reads as false while Background Update is
                // unsupported. The setter compares against the stored field, not this result.
                return BackgroundUpdateSupported && _backgroundUpdate;
            }
            set
            {
                if (value.Equals(_backgroundUpdate)) { return; }
                _backgroundUpdate = value;
                OnPropertyChanged(() => BackgroundUpdate);
            }
        }

        /// <summary>
        /// Gets or sets the BootSector control breakout property. The type of Boot Sector used when the RAMDisk is formatted
        /// </summary>
        public FormatBootSector BootSector
        {
            get
            {
                return _bootSector;
            }
            set
            {
                if (value == _bootSector) { return; }
                _bootSector = value;
                OnPropertyChanged(() => BootSector);
            }
        }

        /// <summary>
        /// Gets or sets the old Boot Sector breakout property. The type of Boot Sector used when the was last formatted
        /// </summary>
        public FormatBootSector OldBootSector
        {
            get
            {
                return _oldBootSector;
            }
            set
            {
                if (value == _oldBootSector) { return; }
                _oldBootSector = value;
                OnPropertyChanged(() => OldBootSector);
            }
        }

        /// <summary>
        /// Validates the <see cref="BootSector"/> property
        /// </summary>
        /// <returns>An error message or <see langref="null"/></returns>
        [Pure]
        [ValidationDependsOn("BootSectorsSupported")]
        private string BootSector_Validate()
        {
            // A null supported list accepts any boot sector.
            if (BootSectorsSupported != null && !BootSectorsSupported.Contains(BootSector))
            {
                return string.Format(CultureInfo.InvariantCulture, "Unsupported Boot Sector type {0}", BootSector);
            }
            return null;
        }

        /// <summary>
        /// Gets or sets a value indicating whether ClearMemoryOnExit is enabled
        /// </summary>
        public bool ClearMemoryOnExit
        {
            get
            {
                return _clearMemoryOnExit;
            }
            set
            {
                if (value.Equals(_clearMemoryOnExit)) { return; }
                _clearMemoryOnExit = value;
                OnPropertyChanged(() => ClearMemoryOnExit);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the image file can reside on a non-system drive
        /// </summary>
        public bool NonSystemDriveImages
        {
            get { return _nonSystemDriveImages; }
            set
            {
                if (value.Equals(_nonSystemDriveImages)) { return; }
                _nonSystemDriveImages = value;
                OnPropertyChanged(() => NonSystemDriveImages);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the UI is currently configuring a new RAMDisk (i.e. inverse of <see cref="LoadAtStartup"/>)
        /// </summary>
        [DependsOn("LoadAtStartup")]
        public bool CreatingNewDisk
        {
            get
            {
                // This has no setter and is always the inverse of LoadAtStartup.
                return !LoadAtStartup;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the UI is currently configuring a RAMDisk that will create an image on shutdown
        /// </summary>
        [DependsOn("LoadAtStartup", "SaveAtShutdown", "BackgroundUpdate")]
        public bool CreatingNewDiskImage
        {
            get
            {
                // This is true when a disk created without a loaded image will still write one,
                // either at shutdown or by background update.
                return !LoadAtStartup && (SaveAtShutdown || BackgroundUpdate);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the UI is currently configuring a RAMDisk that will create its volume during startup
        /// </summary>
        [DependsOn("LoadAtStartup", "FileSystem")]
        public bool FormattingNewDisk
        {
            get
            {
                // Windows Ready Cache volumes are created without formatting, so they never count
                // as a disk being formatted.
                return !LoadAtStartup && FileSystem != FormatFileSystem.WindowsReadyCache;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Find and Format the new disk
        /// </summary>
        public bool FindAndFormatNewDisk
        {
            get { return _findAndFormatNewDisk; }
            set
            {
                // There is no equality test, so every assignment raises a change notification.
                _findAndFormatNewDisk = value;
                OnPropertyChanged(() => FindAndFormatNewDisk);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to create a _RamDiskTemp directory for writable Windows Ready Caches
        /// </summary>
        public bool CreateTempDir
        {
            get { return _createTempDir; }
            set
            {
                if (value.Equals(_createTempDir)) { return; }
                _createTempDir = value;
                OnPropertyChanged(() => CreateTempDir);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to create a _RamDiskTemp directory for writable Windows Ready Caches
        /// </summary>
        public bool OldCreateTempDir
        {
            get { return _oldCreateTempDir; }
            set
            {
                if (value.Equals(_oldCreateTempDir)) { return; }
                _oldCreateTempDir = value;
                OnPropertyChanged(() => OldCreateTempDir);
            }
        }

        /// <summary>
        /// <para>Gets or sets the label of the disk and/or the initial folder name that appears when the RAMDisk is opened</para>
        /// <para>A <see langref="null"/> value results in a default value of <see cref="IPlatformDetails.PlatformName"/></para>
        /// </summary>
        [DependsOn("PlatformDetails.PlatformName")]
        public string DiskLabel
        {
            // Only null falls back to the platform name. An empty string is kept, and
            // DiskLabel_Validate then skips the label. Setting the platform name explicitly stores
            // it, so the label no longer follows PlatformDetails.
            get { return _diskLabel ?? PlatformDetails.PlatformName; }
            set
            {
                if (value == _diskLabel) { return; }
                _diskLabel = value;
                OnPropertyChanged(() => DiskLabel);
            }
        }

        /// <summary>
        /// <para>Gets or sets the label of the disk and/or the initial folder name that appears when the RAMDisk is opened from the last loaded RAMDisk</para>
        /// <para>A <see langref="null"/> value results in a default value of <see cref="IPlatformDetails.PlatformName"/></para>
        /// </summary>
        [DependsOn("PlatformDetails.PlatformName")]
        public string OldDiskLabel
        {
            // Same fallback rule as DiskLabel: only null uses the platform name.
            get { return _oldDiskLabel ?? PlatformDetails.PlatformName; }
            set
            {
                if (value == _oldDiskLabel) { return; }
                _oldDiskLabel = value;
                OnPropertyChanged(() => OldDiskLabel);
            }
        }

        /// <summary>
        /// <para>Validates the <see cref="DiskLabel"/> property and its compatibility with the <see cref="FileSystem"/></para>
        /// <para>Also used when validating <see cref="FileSystem"/>, due to its impact on <see cref="DiskLabel"/></para>
        /// </summary>
        /// <returns>An error message or <see langref="null"/></returns>
        [Pure]
        [ValidationDependsOn("SetDiskLabel", "FileSystem")]
        private string DiskLabel_Validate()
        {
            // No label is applied when SetDiskLabel is off, and an empty label has nothing to
            // check, so both cases skip every file-system rule below.
            if (!SetDiskLabel || string.IsNullOrEmpty(DiskLabel)) { return string.Empty; }

            Encoding encoding;
            int limit;
            Func<char, bool> validityTest;

            switch (FileSystem)
            {
                // All FAT-family volumes share the 11-character limit, the default ANSI code page
                // and the FAT character rules.
                case FormatFileSystem.FAT:
                case FormatFileSystem.FAT32:
                case FormatFileSystem.VFAT:
                case FormatFileSystem.exFAT:
                    encoding = Encoding.Default;
                    limit = 11;
                    validityTest = IsValidFatChar;
                    break;

                case FormatFileSystem.NTFS:
                    encoding = Encoding.Unicode;
                    limit = 32;
                    // NTFS labels accept any character the Unicode round trip keeps, except tab.
                    validityTest = c => c != '\t';
                    break;

                // Windows Ready Cache volumes are not formatted, so there is no label to check.
                case FormatFileSystem.WindowsReadyCache:
                    //UI forces this to false, but can't hurt to be safe
                    return string.Empty;

                default:
                    // A file system missing from this switch throws rather than returning a
                    // message, so every new FormatFileSystem value needs a case here.
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Unknown FormatFileSystem value {0}", FileSystem));
            }

            // The limit counts UTF-16 characters, not encoded bytes. For example, a 12-character
            // label fails on FAT even if each character is valid.
            if (DiskLabel.Length > limit)
            {
                return string.Format(CultureInfo.InvariantCulture, "Disk Label too long (limit is {0} characters)", limit);
            }

            // Encoding the label and decoding it again finds characters the target encoding cannot
            // hold, because each such character comes back as a different character at the same
            // index.
            var bytes = encoding.GetBytes(DiskLabel);
            var roundTripped = encoding.GetString(bytes);

            for (int i = 0; i < roundTripped.Length; ++i)
            {
                // The position in the message is 1-based. For example, a bad third character is
                // reported as position 3.
                if (roundTripped[i] != DiskLabel[i] || !validityTest(roundTripped[i]))
                {
                    return string.Format(CultureInfo.InvariantCulture, "Invalid character {0} in Disk Label at position {1}", DisplayCharacter(DiskLabel[i]), i + 1);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets or sets the drive letter of the RAMDisk
        /// </summary>
        public string DriveLetter
        {
            get { return _driveLetter; }
            set
            {
                if (value == _driveLetter) { return; }
                _driveLetter = value;
                OnPropertyChanged(() => DriveLetter);
            }
        }
        /// <summary>
        /// Gets or sets the drive letter of the RAMDisk at the last startup
        /// </summary>
        public string OldDriveLetter
        {
            get { return _oldDriveLetter; }
            set
            {
                if (value == _oldDriveLetter) { return; }
                _oldDriveLetter = value;
                OnPropertyChanged(() => OldDriveLetter);
            }
        }

        /// <summary>
        /// Gets or sets the number of megabytes to allocate for the RAMDisk
        /// </summary>
        public uint DiskMegabytes
        {
            get
            {
                return _diskMegabytes;
            }
            set
            {
                // Rounding happens before the equality test. Two inputs that round to the same
                // size raise no change notification.
                value = RoundToDiskMegabytesIncrement(value);

                if (value == _diskMegabytes) { return; }

                _diskMegabytes = value;
                OnPropertyChanged(() => DiskMegabytes);
                // The increment is recomputed from the new size, and only after the size has
                // actually changed.
                DiskMegabytesIncrement = IncrementForDiskMegabytes(value);
            }
        }

        /// <summary>
        /// Gets or sets the number of megabytes allocated for the last loaded RAMDisk
        /// </summary>
        public uint OldDiskMegabytes
        {
            get
            {
                return _oldDiskMegabytes;
            }
            set
            {
                // There is no equality test, so every assignment raises a change notification,
                // even with an unchanged value.
                _oldDiskMegabytes = value;
                OnPropertyChanged(() => OldDiskMegabytes);
            }
        }

        /// <summary>
        /// Gets or sets the size of a disk size quantization unit
        /// </summary>
        public uint DiskMegabytesIncrement
        {
            get { return _diskMegabytesIncrement; }
            private set
            {
                if (value == _diskMegabytesIncrement) { return; }
                _diskMegabytesIncrement = value;
                OnPropertyChanged(() => DiskMegabytesIncrement);
            }
        }

        /// <summary>
        /// Gets the minimum disk size allowed with the current file system
        /// </summary>
        [DependsOn("FileSystem", "MinDiskMegabytes")]
        public uint MinDiskMegabytesForFormat { get { return Math.Max(FormatFileSystemInfo.FromFormatFileSystem(FileSystem).MinMegabytes, MinDiskMegabytes); } }

        /// <summary>
        /// Gets the maximum disk size allowed with the current file system
        /// </summary>
        [DependsOn("FileSystem", "MaxDiskMegabytes")]
        public uint MaxDiskMegabytesForFormat { get { return Math.Min(FormatFileSystemInfo.FromFormatFileSystem(FileSystem).MaxMegabytes, MaxDiskMegabytes); } }

        /// <summary>
        /// Validates the <see cref="DiskMegabytes"/> property, its supported range, and its compatibility with the <see cref="FileSystem"/>
        /// </summary>
        /// <returns>An error message or <see langref="null"/></returns>
        [Pure]
        [ValidationDependsOn("MinDiskMegabytes", "MaxDiskMegabytes")]
        [ValidationHelper("FileSystemSizeValidate")]
        private string DiskMegabytes_Validate()
        {
            // The configured range is checked first, and the file-system capacity check runs only
            // if the size is inside it. Both bounds are inclusive.
            if (DiskMegabytes < MinDiskMegabytes ||
                DiskMegabytes > MaxDiskMegabytes)
            {
                return string.Format(CultureInfo.InvariantCulture, "Disk size must be between {0}MB and {1}MB", MinDiskMegabytes, MaxDiskMegabytes);
            }
            return FileSystemSizeValidate();
        }

        /// <summary>
        /// <para>Gets or sets a value indicating whether DoNotCompress is enabled</para>
        /// <para>true means DoNotCompress is enabled</para>
        /// <para>false means DoNotCompress is disabled</para>
        /// </summary>
        public bool DoNotCompress
        {
            get
            {
                return _doNotCompress;
            }
            set
            {
                if (value.Equals(_doNotCompress)) { return; }
                _doNotCompress = value;
                OnPropertyChanged(() => DoNotCompress);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating DoNotCreateBackupFile
        /// </summary>
        public bool DoNotCreateBackupFile
        {
            get { return _doNotCreateBackupFile; }
            set
            {
                if (value.Equals(_doNotCreateBackupFile)) { return; }
                _doNotCreateBackupFile = value;
                OnPropertyChanged(() => DoNotCreateBackupFile);
            }
        }

        /// <summary>
        /// Gets or sets the control breakout property for the file system
        /// </summary>
        public FormatFileSystem FileSystem
        {
            get
            {
                return _fileSystem;
            }
            set
            {
                if (value == _fileSystem) { return; }
                _fileSystem = value;
                OnPropertyChanged(() => FileSystem);
            }
        }

        /// <summary>
        /// Validates that the file system is supported for the current platform and RAMDisk configuration
        /// </summary>
        /// <returns>An error message or <see langref="null"/></returns>
        [Pure]
        [ValidationDependsOn("FileSystemsSupported", "LoadAtStartup")]
        [ValidationHelper("FileSystemSizeValidate")]
        private string FileSystem_Validate()
        {
            // The file system only matters when a new disk is created. A null supported list
            // places no restriction on the type, but the size check still runs.
            if (!LoadAtStartup && FileSystemsSupported != null)
            {
                if (!FileSystemsSupported.Contains(FileSystem))
                {
                    return string.Format(CultureInfo.InvariantCulture, "Unsupported File System type {0}", FileSystem);
                }
                return FileSystemSizeValidate();
            }
            return null;
        }

        /// <summary>
        /// Gets or sets the old file system breakout property
        /// </summary>
        public FormatFileSystem OldFileSystem
        {
            get
            {
                return _oldFileSystem;
            }
            set
            {
                if (value == _oldFileSystem) { return; }
                _oldFileSystem = value;
                OnPropertyChanged(() => OldFileSystem);
            }
        }

        /// <summary>
        /// Validates the <see cref="FileSystem"/> against the <see cref="DiskMegabytes"/> to account for file-system-capacity limits
        /// </summary>
        /// <returns>An error message or <see langref="null"/></returns>
        [Pure]
        [ValidationDependsOn("FileSystem", "DiskMegabytes", "LoadAtStartup")]
        private string FileSystemSizeValidate()
        {
            // A disk loaded from an image at startup is not formatted, so the file-system size
            // limits do not apply.
            if (LoadAtStartup) { return null; }

            var fsInfo = FormatFileSystemInfo.FromFormatFileSystem(FileSystem);
            if (DiskMegabytes < fsInfo.MinMegabytes)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} RAMDisks must be at least {1}MB", fsInfo.DisplayName, fsInfo.MinMegabytes);
            }
            if (DiskMegabytes > fsInfo.MaxMegabytes)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} RAMDisks are limited to {1}MB", fsInfo.DisplayName, fsInfo.MaxMegabytes);
            }
            return null;
        }

        /// <summary>
        /// Gets or sets a value indicating LoadAtNextStartup
        /// </summary>
        public bool LoadAtNextStartup
        {
            get
            {
                return _loadAtNextStartup;
            }
            set
            {
                if (value.Equals(_loadAtNextStartup)) { return; }
                _loadAtNextStartup = value;
                OnPropertyChanged(() => LoadAtNextStartup);
            }
        }

        /// <summary>
        /// Gets a value indicating whether LoadAtNextStartup functionality is supported
        /// </summary>
        [DependsOn("License.V42FeaturesVisible")]
        public bool LoadAtNextStartupSupported { get { return License.V42FeaturesVisible; } }

        /// <summary>
        /// Gets or sets a value indicating LoadAtStartup
        /// </summary>
        public bool LoadAtStartup
        {
            get
            {
                return _loadAtStartup;
            }

            set
            {
                if (value.Equals(_loadAtStartup)) { return; }
                _loadAtStartup = value;
                OnPropertyChanged(() => LoadAtStartup);
            }
        }

        /// <summary>
        /// Gets a value indicating the default value for <see cref="LoadInBackground"/> - based on current settings
        /// </summary>
        [DependsOn("LoadInBackgroundSupported", "LoadAtStartup")]
        private bool LoadInBackgroundDefault { get { return LoadAtStartup && LoadInBackgroundSupported; } }

        /// <summary>
        /// Gets or sets a value indicating whether the RAMDisk should be created with asynchronous mount (i.e. not waiting for the RAMDisk to be mounted, which can take some time)
        /// </summary>
        [DependsOn("LoadInBackgroundDefault")]
        public bool LoadInBackground
        {
            get
            {
                // A stored value is kept only when it differed from the default at the time it was
                // set. Null means "use LoadInBackgroundDefault".
                if (_loadInBackground != null)
                {
                    return _loadInBackground.Value;
                }
                return LoadInBackgroundDefault;
            }

            set
            {
                // A value equal to the current default is stored as null, so the property keeps
                // following the default later. For example, with LoadAtStartup and support both
                // true, setting true stores null. If LoadAtStartup later turns false, the property
                // reads false.
                var newValue = value == LoadInBackgroundDefault ? null : (bool?)value;

                if (newValue == _loadInBackground) { return; }
                _loadInBackground = newValue;
                OnPropertyChanged(() => LoadInBackground);
            }
        }

        /// <summary>
        /// Validates LoadInBackground can only be set to true if supported
        /// </summary>
        /// <returns>An error message or <see langref="null"/></returns>
        [Pure]
        [ValidationDependsOn("LoadInBackgroundSupported")]
        private string LoadInBackground_Validate()
        {
            // LoadInBackground can be true from a stored explicit value even when support is
            // missing. The default is true only when supported.
            if (LoadInBackground && !LoadInBackgroundSupported) { return "Background load is not supported"; }
            return null;
        }

        /// <summary>
        /// Gets or sets the path to the image file that will be used to save and/or load from
        /// </summary>
        [DependsOn("DefaultSavePath")]
        public string ImagePath
        {
            get
            {
                // A null stored path falls back to DefaultSavePath. An empty string does not fall
                // back and is returned as is.
                return _imagePath ?? DefaultSavePath;
            }
            set
            {
                // There is no equality test, and assigning null makes the getter fall back to
                // DefaultSavePath.
                _imagePath = value;
                OnPropertyChanged(() => ImagePath);
            }
        }

        /// <summary>
        /// Validates the ImagePath for circumstances where the save path is required to be valid
        ///
        /// This only needs to be valid if (LoadAtStartup (see LoadAtStartupValid_Validate) ||
        /// LoadAtNextStartup) || (SaveAtShutdown || BackgroundUpdate))
        /// Validation will be done strictly all the time, but only propagate errors where appropriate
        /// (see LoadAtStartupValid_Validate and SaveValid_Validate),
        /// so use the most restricted path in this case
        /// </summary>
        //STYLECOP: [Suppress] Method too long
        //STYLECOP: [Suppress] Cyclomatic complexity
        [Pure]
        [ValidationDependsOn("LoadAtNextStartup", "LoadAtStartup", "SaveAtShutdown", "BackgroundUpdate")]
        private string ImagePath_Validate()
        {
            bool loadFromImage = LoadAtStartup || LoadAtNextStartup;
            bool needsToSave = SaveAtShutdown || BackgroundUpdate;

            // The path matters only if the disk is loaded from or saved to the image. When neither
            // applies, any value, even an empty one, passes.
            if (!loadFromImage && !needsToSave) { return null; }

            string imagePath = ImagePath;
            if (string.IsNullOrWhiteSpace(imagePath)) { return "Image Path is not set"; }

            //First check most common problems
            try
            {
                // Path.IsPathRooted can throw ArgumentException for characters that are illegal in
                // paths. That is reported separately from a relative path.
                if (!Path.IsPathRooted(imagePath)) { return "Image Path must be an absolute path"; }
            }
            catch (ArgumentException)
            {
                return "Image Path contains invalid characters";
            }

            try
            {
                // The FileInfo constructor and its Directory and Exists members can throw the path
                // exceptions mapped in the catch below. The DirectoryNotFoundException thrown here
                // is caught by that same catch and becomes the "non-existent directory" message.
                var fi = new FileInfo(imagePath);
                //Directory is null if the path is root
                if (fi.Directory == null) { throw new DirectoryNotFoundException(); }

                //Exists is false when the specified path points to a directory
                if (!fi.Directory.Exists) { throw new DirectoryNotFoundException(fi.Directory.ToString()); }

                //If we need to save, check to see if we can write over the file
                //But first, check to see if it exists so we don't get a FileNotFoundException
                if (needsToSave && fi.Exists && fi.IsReadOnly) { return "Image Path is a readonly file"; }
            }
            catch (Exception ex)
            {
                // Path and FileInfo raise ArgumentException for paths they cannot parse. That case
                // is reported as an unset path.
                if (ex is ArgumentNullException || ex is ArgumentException)
                {
                    return "Image Path is not set";
                }
                // PathTooLongException, DirectoryNotFoundException and FileNotFoundException all
                // derive from IOException. They must be tested before the IOException test below,
                // or they would get the generic "not accessible" message.
                if (ex is PathTooLongException)
                {
                    return "Image Path is too long";
                }
                if (ex is NotSupportedException)
                {
                    return "Image Path is not valid";
                }
                if (ex is DirectoryNotFoundException)
                {
                    return "Image Path specifies a non-existent directory";
                }
                if (ex is UnauthorizedAccessException || ex is FileNotFoundException || ex is IOException)
                {
                    return "Image Path is not accessible";
                }
                // Any exception not listed above is not a path problem and is passed on to the
                // caller.
                throw;
            }

            return null;
        }

        /// <summary>
        /// Gets or sets a value indicating whether Save At Shutdown is enabled
        /// </summary>
        public bool SaveAtShutdown
        {
            get
            {
                return _saveAtShutdown;
            }
            set
            {
                if (value.Equals(_saveAtShutdown)) { return; }
                _saveAtShutdown = value;
                OnPropertyChanged(() => SaveAtShutdown);
            }
        }

        /// <summary>
        /// Validates SaveAtShutdown is disabled if BackgroundUpdate is enabled
        /// </summary>
        /// <returns>An error message or <see langref="null"/></returns>
        [Pure]
        [ValidationDependsOn("BackgroundUpdate")]
        private string SaveAtShutdown_Validate()
        {
            // Save At Shutdown and Background Update must not both be on. Because BackgroundUpdate
            // reads false when unsupported, Save At Shutdown alone always passes here.
            if (!BackgroundUpdate || !SaveAtShutdown) { return null; }

            return "Save at Shutdown must be disabled when Background Update is enabled";
        }

        /// <summary>
        /// Gets or sets a value indicating whether SetDiskLabel is enabled
        /// </summary>
        public bool SetDiskLabel
        {
            get
            {
                return _setDiskLabel;
            }
            set
            {
                if (value.Equals(_setDiskLabel)) { return; }
                _setDiskLabel = value;
                OnPropertyChanged(() => SetDiskLabel);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether SetDiskLabel was enabled at the last startup
        /// </summary>
        public bool OldSetDiskLabel
        {
            get { return _oldSetDiskLabel; }
            set
            {
                if (value.Equals(_oldSetDiskLabel)) { return; }
                _oldSetDiskLabel = value;
                OnPropertyChanged(() => OldSetDiskLabel);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UseHighMemory is enabled
        /// </summary>
        public bool UseHighMemory
        {
            get
            {
                return _useHighMemory;
            }
            set
            {
                if (value.Equals(_useHighMemory)) { return; }
                _useHighMemory = value;
                OnPropertyChanged(() => UseHighMemory);
            }
        }

        #region UseHighMemory Validation

        /// <summary>
        /// Validates UseHighMemory cannot be true if it is not supported
        /// </summary>
        /// <returns>An error message or <see langref="null"/></returns>
        [ValidationDependsOn("UseHighMemorySupported")]
        [Pure]
        private string UseHighMemory_Validate()
        {
            // A true value is an error only when high memory is unsupported. A false value always
            // passes.
            if (UseHighMemory && !UseHighMemorySupported) { return "Use High Memory is not supported on this system"; }
            return null;
        }

        #endregion UseHighMemory Validation
    }
}
