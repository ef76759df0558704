/*
 * Supplies an IVolumeViewModel filled with fixed sample settings, limits, status text and three
 * event log entries, with no volume behind it. The constructor sets the limits and read-only
 * lists, calling SetToDefaults partway through; SetToDefaults fills the editable settings and the
 * values derived from them. Values the constructor sets after that call are left alone by any
 * later SetToDefaults call. Every command property returns one shared dummy command, both events
 * discard their handlers, and IncrementForDiskMegabytes, RoundToDiskMegabytesIncrement and
 * OnStartup throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;
using Renrimex.RAMDisk.Interfaces.ViewModels;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace Renrimex.RAMDisk.ClassicControls.Designer
{
    /// <summary>
    /// Because PropertyChanged drops its handlers, a bound view reads each value once and never
    /// sees later changes, including the ones SetToDefaults makes.
    /// </summary>
    [UsedImplicitly]
    internal sealed class MockVolumeViewModel : IVolumeViewModel
    {
        private readonly MockBranding _branding = new MockBranding();

        /// <summary>
        /// One command instance backs all eleven ICommand properties below, so they cannot be told
        /// apart by reference.
        /// </summary>
        private readonly ICommand _dummyCommand = MockCommandSource.DummyCommand();

        /// <summary>
        /// Returned by ConfirmationRequest; nothing in this class raises it, so subscribers never
        /// receive a request.
        /// </summary>
        private readonly InteractionRequest<Confirmation> _dummyConfirmation =
            new InteractionRequest<Confirmation>();

        public MockVolumeViewModel()
        {
            IsLicensed = true;

            // SetToDefaults, called next, replaces this value.
            LoadInBackground = true;
            // Runs before the limits below are assigned, so SetToDefaults must not read
            // MinDiskMegabytes, the timeout bounds or FileSystemsSupported; at this point they are
            // still zero or null.
            SetToDefaults();

            // The range of 60 to 3600 seconds brackets the AutoSaveIntervalSeconds default of 300
            // set in SetToDefaults.
            MinAutoSaveIntervalSeconds = 60;
            MaxAutoSaveIntervalSeconds = 3600;
            BackgroundUpdateSupported = false;

            // Wrapping the list in ReadOnlyObservableCollection lets views bind to it while
            // callers cannot add or remove items through this property.
            BootSectorsSupported = new ReadOnlyObservableCollection<FormatBootSector>(
                new ObservableCollection<FormatBootSector>
                {
                    FormatBootSector.Fat,
                    FormatBootSector.FatFixMbr
                });

            EditDiskLabelEnabled = true;
            EditDriveLetterEnabled = true;

            // Holds one entry per severity, each stamped with DateTime.Now at construction;
            // AsReadOnly wraps the list to match the ReadOnlyCollection property type.
            EventLogEntries = new List<IEventLogEntry>
                              {
                                  new MockLogEntry
                                  {
                                      EntryType = EventLogEntryType.Error,
                                      Source = "RAMDiskVE",
                                      TimeGenerated = DateTime.Now,
                                      Message = "This is an error."
                                  },
                                  new MockLogEntry
                                  {
                                      EntryType = EventLogEntryType.Warning,
                                      Source = "RAMDiskVE",
                                      TimeGenerated = DateTime.Now,
                                      Message = "This a a warning."
                                  },
                                  new MockLogEntry
                                  {
                                      EntryType = EventLogEntryType.Information,
                                      Source = "RAMDiskVE",
                                      TimeGenerated = DateTime.Now,
                                      Message = "This is some info."
                                  }
                              }.AsReadOnly();

            FormatOptionsEnabled = true;

            // The disk size limits equal the format limits, so the default DiskMegabytes of 40
            // lies inside both ranges of 5 to 1234.
            MinDiskMegabytes = 5;
            MaxDiskMegabytes = 1234;
            MinDiskMegabytesForFormat = 5;
            MaxDiskMegabytesForFormat = 1234;
            OSReservedMemoryMegabytes = 600;

            // V44FeaturesVisible returns true, so this branch is the one taken and NTFS is
            // offered.
            if (V44FeaturesVisible)
            {
                FileSystemsSupported = new ReadOnlyObservableCollection<FormatFileSystem>(
                    new ObservableCollection<FormatFileSystem>
                    {
                        FormatFileSystem.Ntfs,
                        FormatFileSystem.Fat,
                        FormatFileSystem.Fat16,
                        FormatFileSystem.Fat32
                    });
            }
            else
            {
                FileSystemsSupported = new ReadOnlyObservableCollection<FormatFileSystem>(
                    new ObservableCollection<FormatFileSystem>
                    {
                        FormatFileSystem.Fat,
                        FormatFileSystem.Fat16,
                        FormatFileSystem.Fat32
                    });
            }

            // The TimeoutSeconds default of 60 set in SetToDefaults lies within this range of 30
            // to 360.
            MinTimeoutSeconds = 30;
            MaxTimeoutSeconds = 360;

            StatusText =
                "Sample status text the quick brown fox jumped over the lazy dog and "
                + "the dish ran away with the spoon";
            StatusIsIndeterminate = false;
            // Because StatusIsIndeterminate is false, this fixed progress value is the one a
            // progress display would use.
            StatusProgress = 0.42;

            UseHighMemorySupported = true;
        }

        public bool AutoSave { get; set; }

        public uint AutoSaveIntervalSeconds { get; set; }

        public bool AutoStart { get; set; }

        public bool BackgroundUpdate { get; set; }

        public FormatBootSector BootSector { get; set; }

        public FormatBootSector OldBootSector { get; set; }

        public bool ClearMemoryOnExit { get; set; }

        public bool NonSystemDriveImages { get; set; }

        public bool CreateTempDir { get; set; }

        public bool OldCreateTempDir { get; set; }

        public string DiskLabel { get; set; }

        public string OldDiskLabel { get; set; }

        public string DriveLetter { get; set; }

        public string OldDriveLetter { get; set; }

        public uint DiskMegabytes { get; set; }

        public uint OldDiskMegabytes { get; set; }

        public bool DoNotCompress { get; set; }

        public bool DoNotCreateBackupFile { get; set; }

        public FormatFileSystem FileSystem { get; set; }

        public FormatFileSystem OldFileSystem { get; set; }

        public string ImagePath { get; set; }

        public bool LoadAtNextStartup { get; set; }

        public bool LoadAtStartup { get; set; }

        public bool LoadInBackground { get; set; }

        public bool ManuallySetTimeout { get; set; }

        public bool SaveAtShutdown { get; set; }

        public bool SetDiskLabel { get; set; }

        public bool OldSetDiskLabel { get; set; }

        public bool SetDriveLetter { get; set; }

        public uint TimeoutSeconds { get; set; }

        public bool UseHighMemory { get; set; }

        /// <summary>
        /// Restores the editable settings and recomputes the values derived from them. Each derived
        /// value reads only fields assigned above it in this method. Each call builds fresh
        /// collections, replacing the instances handed out earlier.
        /// </summary>
        public void SetToDefaults()
        {
            AutoSave = true;
            AutoSaveIntervalSeconds = 300;
            AutoStart = true;
            BackgroundUpdate = false;
            BootSector = FormatBootSector.FatFixMbr;
            ClearMemoryOnExit = false;
            NonSystemDriveImages = false;
            CreateTempDir = false;
            DiskLabel = "RAMDisk";
            // The drive letter is stored as a root path with a trailing backslash;
            // DriveLettersAvailable below is left empty.
            DriveLetter = @"Z:\";
            DiskMegabytes = 40;
            DiskMegabytesIncrement = 1;
            DoNotCompress = false;
            DoNotCreateBackupFile = false;

            // OrderBy is deferred, so Errors holds a query that re-sorts the two ErrorInfoList
            // entries each time it is enumerated, using the default comparer for ErrorInfo.
            Errors = new ErrorInfoList
                     {
                         {"ErrorKey", "Error message"},
                         {"ErrorKey2", "Second error message"}
                     }.OrderBy(e => e);

            DoNotCreateBackupFileEnabled = true;

            // Also deferred and built on Errors, so it must come after that assignment; the two
            // sample messages differ, so it yields both "Error message" and "Second error
            // message".
            DistinctErrorMessages = Errors.Select(e => e.Message).Distinct();

            if (V44FeaturesVisible)
            {
                // Fat32 appears in both FileSystemsSupported lists, so this default is offered
                // whichever list was built.
                FileSystem = FormatFileSystem.Fat32;
            }
            else
            {
                FileSystem = FormatFileSystem.Fat16;
            }

            // Only FAT16 and FAT32 are enabled, while the supported list also contains FAT and
            // NTFS.
            IsLicensed = true;
            IsFat16Enabled = true;
            IsFat32Enabled = true;
            IsFatEnabled = false;
            IsNtfsEnabled = false;

            LoadAtNextStartup = true;
            LoadAtStartup = true;
            ImagePath = @"C:\RAMDisk.img";

            // LoadInBackgroundSupported is never assigned in this class, so it reads false, which
            // makes both LoadInBackground and LoadInBackgroundEnabled false whatever LoadAtStartup
            // holds.
            LoadInBackground = LoadInBackgroundSupported;
            LoadInBackgroundEnabled = LoadAtStartup && LoadInBackgroundSupported;

            ManuallySetTimeout = false;
            PhysicalMemoryMegabytes = 5678;
            SaveAtShutdown = true;
            SetDiskLabel = true;
            SaveMode = SaveMode.Manual;

            // An empty list, so no drive letters are offered for selection.
            DriveLettersAvailable = new ArrayList();
            SaveModesAvailable = new SaveModeCollection();
            // All three startup modes are offered; the StartupMode assignment below picks
            // LoadAtStart from among them.
            StartupModesAvailable = new StartupModeCollection(new ObservableCollection<StartupMode>
                                                              {
                                                                  StartupMode.AutoStart,
                                                                  StartupMode.LoadAtStart,
                                                                  StartupMode.ManualStart
                                                              });

            StartupMode = StartupMode.LoadAtStart;
            TimeoutSeconds = 60;
            UpperAddressUsedMegabytes = 4567;
            // Both operands must be assigned first; with 5678 and 4567 the result is 1111. The
            // subtraction is on uint, so in an unchecked context a used value above the physical
            // value would wrap to a number near four billion instead of going negative.
            UpperMemoryAvailableMegabytes = PhysicalMemoryMegabytes
                                            - UpperAddressUsedMegabytes;
            UseHighMemory = false;
        }

        public uint MinAutoSaveIntervalSeconds { get; private set; }

        public uint MaxAutoSaveIntervalSeconds { get; private set; }

        public bool BackgroundUpdateSupported { get; private set; }

        public ReadOnlyObservableCollection<FormatBootSector> BootSectorsSupported
        {
            get;
            private set;
        }

        public bool LoadAtNextStartupSupported { get; private set; }

        public bool LoadInBackgroundSupported { get; private set; }

        public uint MinDiskMegabytes { get; private set; }

        public uint MaxDiskMegabytes { get; private set; }

        public ReadOnlyObservableCollection<FormatFileSystem> FileSystemsSupported { get; private set; }

        public uint MinTimeoutSeconds { get; private set; }

        public uint MaxTimeoutSeconds { get; private set; }

        public bool UseHighMemorySupported { get; private set; }

        public uint OSReservedMemoryMegabytes { get; private set; }

        /// <summary>
        /// Any call gets NotSupportedException; the same holds for RoundToDiskMegabytesIncrement
        /// and OnStartup.
        /// </summary>
        public uint IncrementForDiskMegabytes(uint size)
        {
            throw new NotSupportedException();
        }

        public uint RoundToDiskMegabytesIncrement(uint size)
        {
            throw new NotSupportedException();
        }

        public uint DiskMegabytesIncrement { get; private set; }

        public uint MinDiskMegabytesForFormat { get; private set; }

        public uint MaxDiskMegabytesForFormat { get; private set; }

        /// <summary>
        /// Always true, while both IDataErrorInfo members below return empty strings, so per-column
        /// validation reports nothing even though Errors holds two entries.
        /// </summary>
        public bool HasErrors => true;

        public IOrderedEnumerable<ErrorInfo> Errors { get; private set; }

        string IDataErrorInfo.this[string columnName] => "";

        string IDataErrorInfo.Error => "";

        /// <summary>
        /// Holds nothing to release, so calling it has no effect and it may be called any number of
        /// times.
        /// </summary>
        public void Dispose()
        {
        }

        public void OnStartup()
        {
            throw new NotSupportedException();
        }

        public bool AutoSaveEnabled => true;

        public string BrandedAppName => _branding.BrandedAppName;

        public IEnumerable<string> DistinctErrorMessages { get; private set; }

        public bool DoNotCreateBackupFileEnabled { get; private set; }

        public ReadOnlyCollection<IEventLogEntry> EventLogEntries { get; private set; }

        public bool FormatOptionsEnabled { get; private set; }

        public bool EditDiskLabelEnabled { get; private set; }

        public bool EditDriveLetterEnabled { get; private set; }

        public bool IsFat16Enabled { get; private set; }

        public bool IsFat32Enabled { get; private set; }

        public bool IsFatEnabled { get; private set; }

        public bool IsNtfsEnabled { get; private set; }

        public bool IsLicensed { get; private set; }

        public bool ImagePathEnabled => true;

        public bool LoadInBackgroundEnabled { get; private set; }

        public uint PhysicalMemoryMegabytes { get; private set; }

        public bool SaveAtShutdownEnabled => true;

        public SaveModeCollection SaveModesAvailable { get; private set; }

        public ArrayList DriveLettersAvailable { get; private set; }

        public StartupMode StartupMode { get; set; }

        public StartupModeCollection StartupModesAvailable { get; private set; }

        public bool CreatingNewDisk => true;

        public bool CreatingNewDiskImage => true;

        /// <summary>
        /// The setter discards the value, so the property reads true after any assignment.
        /// </summary>
        public bool FindAndFormatNewDisk { get { return true; } set { } }

        public bool FormattingNewDisk => true;

        public bool StatusIsIndeterminate { get; private set; }

        public double StatusProgress { get; private set; }

        public string StatusText { get; private set; }

        public uint UpperAddressUsedMegabytes { get; private set; }

        public uint UpperMemoryAvailableMegabytes { get; private set; }

        /// <summary>
        /// All three feature flags are constant true, which fixes the branches taken in the
        /// constructor and in SetToDefaults.
        /// </summary>
        public bool V41FeaturesVisible => true;

        public bool V42FeaturesVisible => true;

        public bool V44FeaturesVisible => true;

        public string VendorName => _branding.VendorName;

        public bool AdvancedSettingsEnabled { get; set; }

        public SaveMode SaveMode { get; set; }

        public bool IsStopped { get; set; }

        public ICommand BrowseForImagePath => _dummyCommand;

        public ICommand CollectSupportInformation => _dummyCommand;

        public ICommand RevertToActive => _dummyCommand;

        public ICommand RevertToSaved => _dummyCommand;

        public ICommand Save => _dummyCommand;

        public ICommand SaveImageNow => _dummyCommand;

        public ICommand ScanEventLog => _dummyCommand;

        public ICommand SetDefaults => _dummyCommand;

        public ICommand ShowEventDetails => _dummyCommand;

        public ICommand StartVolume => _dummyCommand;

        public ICommand StopVolume => _dummyCommand;

        public IInteractionRequest ConfirmationRequest
        {
            get { return _dummyConfirmation; }
        }

        /// <summary>
        /// The empty add and remove accessors store no handlers, so the event can never reach a
        /// subscriber.
        /// </summary>
        public event EventHandler<BackgroundTaskEventArgs> BackgroundTasksChanged
        {
            add { }
            remove { }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { }
            remove { }
        }

        #endregion
    }
}
