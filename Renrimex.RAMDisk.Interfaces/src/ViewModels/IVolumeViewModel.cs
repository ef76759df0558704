/*
 * View model for one RAM disk volume that adds UI state to IVolume and background task reporting.
 * Its many members ending in Enabled tell the view which controls can be edited. Commands cover
 * browsing for the image path, saving, reverting, restoring defaults, starting, stopping, saving
 * the image now, scanning the event log, showing event details and collecting support data.
 * SaveMode and StartupMode each come with a collection of the values available to choose from.
 */
namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using Renrimex.RAMDisk.Interfaces.Annotations;
    using Renrimex.RAMDisk.Interfaces.Infrastructure;
    using Renrimex.RAMDisk.Interfaces.Models;
    using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

    /// <summary>
    /// Interfaces for a view model RAMDisk Volume.
    /// </summary>
    [PublicAPI]
    public interface IVolumeViewModel : IVolume, IBackgroundTaskSource
    {
        // do not use (this is handled internally by settins the active settings 
        // to the default settings on startup
        void OnStartup();

        bool AutoSaveEnabled { get; }

        [NotNull]
        string BrandedAppName { get; }

        bool DoNotCreateBackupFileEnabled { get; }

        ReadOnlyCollection<IEventLogEntry> EventLogEntries { get; }

        bool FormatOptionsEnabled { get; }

        bool EditDiskLabelEnabled { get; }

        bool EditDriveLetterEnabled { get; }

        bool IsFat16Enabled { get; }
        
        bool IsFat32Enabled { get; }

        bool IsFatEnabled { get; }

        bool IsNtfsEnabled { get; }

        bool IsLicensed { get; }

        bool ImagePathEnabled { get; }

        bool LoadInBackgroundEnabled { get; }

        new bool ManuallySetTimeout { get; set; }

        new uint MaxTimeoutSeconds { get; }

        new uint MinTimeoutSeconds { get; }

        uint PhysicalMemoryMegabytes { get; }

        bool SaveAtShutdownEnabled { get; }

        /// <summary>
        /// These mirror the status members of IStatusBarViewModel, including the promise that
        /// StatusText is never null.
        /// </summary>
        bool StatusIsIndeterminate { get; }

        double StatusProgress { get; }

        [NotNull]
        string StatusText { get; }

        new uint TimeoutSeconds { get; set; }

        uint UpperAddressUsedMegabytes { get; }

        uint UpperMemoryAvailableMegabytes { get; }

        /// <summary>
        /// These are the same three version feature flags that ILicense exposes.
        /// </summary>
        bool V41FeaturesVisible { get; }

        bool V42FeaturesVisible { get; }

        bool V44FeaturesVisible { get; }

        string VendorName { get; }
        bool IsStopped { get; }

        /// <summary>
        /// This is the only member ending in Enabled that has a setter, so the view can switch the
        /// advanced settings on and off.
        /// </summary>
        bool AdvancedSettingsEnabled { get; set; }

        ICommand BrowseForImagePath { get; }

        /// <summary>
        /// Paired with SaveModesAvailable, which holds the modes offered for selection.
        /// </summary>
        SaveMode SaveMode { get; set; }

        SaveModeCollection SaveModesAvailable { get; }

        /// <summary>
        /// Paired with StartupModesAvailable, which holds the modes offered for selection.
        /// </summary>
        StartupMode StartupMode { get; set; }

        StartupModeCollection StartupModesAvailable { get; }

        ICommand CollectSupportInformation { get; }

        ICommand RevertToActive { get; }

        ICommand RevertToSaved { get; }

        ICommand Save { get; }

        ICommand SaveImageNow { get; }

        ICommand ScanEventLog { get; }

        ICommand SetDefaults { get; }

        ICommand ShowEventDetails { get; }

        ICommand StartVolume { get; }

        ICommand StopVolume { get; }

        /// <summary>
        /// A Prism interaction request that the view handles to ask the user for confirmation.
        /// </summary>
        IInteractionRequest ConfirmationRequest { get; }

    }
}
