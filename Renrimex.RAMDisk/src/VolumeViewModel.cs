namespace Renrimex.RAMDisk
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Input;
    using Renrimex.ObjectModel;
    using Renrimex.ObjectModel.InteractionRequest;
    using Renrimex.RAMDisk.Interfaces.Annotations;
    using Renrimex.RAMDisk.Interfaces.Infrastructure;
    using Renrimex.RAMDisk.Interfaces.Models;
    using Renrimex.RAMDisk.Interfaces.ViewModels;
    using Renrimex.RAMDisk.Interfaces.Views;
    using Renrimex.Utilities;
    using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
    using Microsoft.VisualBasic;

    /// <summary>
    /// View model for RamDisk driver settings
    /// </summary>
    [Export(typeof(IVolumeViewModel))]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Central class has large amount of coupling, but breaking it up would increase complexity of the design.")]
#pragma warning disable SA1001 // CommasMustBeSpacedCorrectly
#pragma warning disable RCS1102
	public sealed class VolumeViewModel : ViewModelBase<VolumeViewModel>, IVolumeViewModel, IBackgroundTaskSource
    {
        /// <summary>
        /// Filename extension for image files
        /// </summary>
        private const string ImageFileExtension = ".img";

        /// <summary>
        /// File type filter for image files in file dialogs
        /// </summary>
        private const string ImageFileFilter = "Disk images|*.img|All files|*.*";

        /// <summary>
        /// Display at most this many event log entries
        /// </summary>
        private const int MaxEventLogEntries = 1000;

        /// <summary>
        /// Default status display time in milliseconds
        /// </summary>
        private const int DefaultStatusDisplayTime = 5000;

        /// <summary>
        /// Number of bytes in a megabyte (used for memory sizes)
        /// </summary>
        private const int BytesPerMegabyte = 1048576;

        /// <summary>
        /// GUID for known image file format with metadata
        /// </summary>
        private static readonly Guid ImageFileFormat2 = new Guid(0x8746ddf4, 0xb44d, 0x4af9, 0x94, 0x2c, 0x75, 0x2f, 0x92, 0xfb, 0x3d, 0xa9);

        /// <summary>
        /// If object has been disposed
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Value of StatusIsIndeterminate property
        /// </summary>
        private bool _statusIsIndeterminate;

        /// <summary>
        /// Value of StatusProgress property
        /// </summary>
        private double _statusProgress;

        /// <summary>
        /// Value of StatusText property
        /// </summary>
        private string _statusText = string.Empty;

        /// <summary>
        /// Value of LoadImageError property
        /// </summary>
        private string _loadImageError;

        /// <summary>
        /// Indicates if the driver has been started yet
        /// </summary>
        private bool _started;
        /// <summary>
        /// processingStartup stays true until OnStartup has finished.
        /// </summary>
        private bool processingStartup = true;
        /// <summary>
        /// bRestoreDefaults and bNotFirstNotification limit verification during a 4.4 defaults
        /// restore.
        /// </summary>
        private bool bRestoreDefaults = false;
        private bool bNotFirstNotification = false;
        /// <summary>
        /// These flags suppress verification and messages while related settings change.
        /// </summary>
        private bool isSaveModeUpdateInProgress = false;
        private bool isNonSystemDriveUpdateInProgress = false;

        /// <summary>
        /// Value of StartupMode property
        /// </summary>
        private StartupMode _startupMode;

        /// <summary>
        /// Collection of available startup modes
        /// </summary>
        private ObservableCollection<StartupMode> _startupModes;

        /// <summary>
        /// Read-only collection of available startup modes
        /// </summary>
        private StartupModeCollection _startupModesAvailable;

        /// <summary>
        /// Collection of available save modes
        /// </summary>
        private ObservableCollection<SaveMode> _saveModes;

        /// <summary>
        /// Internal use collection of all available drive letters
        /// </summary>
        private ArrayList _driveLetters;

        /// <summary>
        /// Read-only collection of all available drive letters
        /// </summary>
        private ArrayList _driveLettersAvailable;

        /// <summary>
        /// Read-only collection of available save modes
        /// </summary>
        private SaveModeCollection _saveModesAvailable;

        /// <summary>
        /// Timer for clearing status text
        /// </summary>
        private Timer _clearStatusTimer;

        /// <summary>
        /// Value of <see cref="ApplicationSettings"/> property
        /// </summary>
        private IApplicationSettings _applicationSettings;

        /// <summary>
        /// Value of <see cref="Driver"/> property
        /// </summary>
        private IDriver _driver;

        /// <summary>
        /// Value of <see cref="EventLogScanner"/> property
        /// </summary>
        private IEventLogScanner _eventLogScanner;

        /// <summary>
        /// Value of <see cref="Volume"/> property
        /// </summary>
        private IVolume _volume;

        /// <summary>
        /// Value of <see cref="Platform"/> property
        /// </summary>
        private IPlatformDetails _platform;

        /// <summary>
        /// Value of <see cref="License"/> property
        /// </summary>
        private ILicense _license;

        /// <summary>
        /// Interaction requests for confirmation dialogs.
        /// </summary>
        private readonly InteractionRequest<Confirmation> _confirmationRequest = new InteractionRequest<Confirmation>();

        /// <summary>
        /// Value of the <see cref="ApplicationServices"/> property
        /// </summary>
        private readonly IApplicationServices _applicationServices;

        /// <summary>
        /// Value of the <see cref="BackgroundTaskProgress"/> property.
        /// </summary>
        private IProgress _backgroundTaskProgress;

        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeViewModel"/> class.
        /// </summary>
        /// <param name="driver">Driver model object</param>
        /// <param name="applicationServices">Application service provider</param>
        [ImportingConstructor]
        public VolumeViewModel(IDriver driver, IApplicationServices applicationServices)
		{
			_applicationServices = applicationServices;

			Logger = applicationServices.LogManager.GetLogger(GetType());
			Logger.Trace("Initializing new VolumeViewModel");

			// Notifications are batched while dependencies are attached. Volume comes from Driver,
			// so Driver must be set first.
			using (SuspendPropertyNotifications()) {
				Driver = driver;
                EventLogScanner = applicationServices.NewEventLogScanner();

				Volume = Driver.DefaultVolume;

				Platform = ApplicationServices.Platform;
                License = ApplicationServices.License;
                ApplicationSettings = ApplicationServices.ApplicationSettings;
                StatusIsIndeterminate = false;
                // This is assigned to the field to avoid the setter's side effects on the volume
                // during construction.
                _startupMode = StartupMode.LoadImageFile;
			}

			// Registers closing with the host shutdown command, so shutdown goes through the save
			// prompt.
			HostCommands.Shutdown.RegisterCommand(Close);

			Logger.Trace("Initialized VolumeViewModel");
		}

        /// <summary>
        /// Gets the ClearStatusTimer property
        /// </summary>
        private Timer ClearStatusTimer => _clearStatusTimer ?? (_clearStatusTimer = new Timer(_ => ClearStatusTimerExpired()));

        /// <summary>
        /// Execute callback for <see cref="BrowseForImagePath"/>
        /// </summary>
        private void BrowseForImagePathExecute()
		{
			// In load mode an existing file is opened. Otherwise a save path is chosen.
			string imagePath = StartupMode == StartupMode.LoadImageFile ? ApplicationServices.GetOpenFilePath(ImagePath, ImageFileExtension, ImageFileFilter) : ApplicationServices.GetSaveFilePath(ImagePath, ImageFileExtension, ImageFileFilter, true);
			if (!String.IsNullOrEmpty(imagePath)) {
				ImagePath = imagePath;
			}
		}

        /// <summary>
        /// Execute callback for <see cref="Close"/>
        /// </summary>
        /// <param name="arg">Event cancel argument</param>
        private void CloseExecute(object arg)
		{
            CancelEventArgs e = arg as CancelEventArgs;

            Logger.Debug("CloseExecute");

			// Closing with unsaved changes needs confirmation. Without changes, closing proceeds
			// at once.
			if (!SettingsModified) {
                Logger.Debug("CloseExecute: No save required");
                return;
			}

            // Invalid settings cannot be saved. The user can only exit without saving, or stay,
            // which cancels the close.
            if (HasErrors) {
                Logger.Debug("CloseExecute: Can't save invalid settings");

                _confirmationRequest.Raise(
                    new Question {
                        Content = "The current RAMDisk settings are invalid and cannot be saved:\n" +
                            String.Concat(DistinctErrorMessages.Select(s => "    - " + s + "\n").ToArray()) +
                            "\n" + "Exit without saving?",
                        Title = BrandedAppName
                    },
                    confirmation => {
                        Logger.Debug("CloseExecute confirmation callback: Confirmed = {0}",
                            confirmation.Confirmed);

                        // The argument is null when the command parameter was not a
                        // CancelEventArgs. In that case the close cannot be cancelled.
                        if (!confirmation.Confirmed && e != null) {
                            e.Cancel = true;
                        }
                    }
                );
            } else {
                Logger.Debug("CloseExecute: Prompt to save settings");

                _confirmationRequest.Raise(
                    new CancelableQuestion {
                        Content = "Do you want to save the current RAMDisk settings?",
                        Title = BrandedAppName
                    },
                    confirmation => {
                        var cancelableConfirmation = confirmation as CancelableQuestion;

                        Logger.Debug("CloseExecute confirmation callback: Confirmed = {0} Cancel = {1}",
                            confirmation.Confirmed, (cancelableConfirmation != null) && cancelableConfirmation.Canceled);

                        // Yes saves, and the save may still cancel the close if a restart prompt
                        // is declined. No exits. Cancel keeps the window open.
                        if (confirmation.Confirmed) {
                            SaveExecute(e);
                        } else {
                            if ((cancelableConfirmation != null) && cancelableConfirmation.Canceled && (e != null)) {
                                e.Cancel = true;
                            }
                        }
                    }
                );
            }

            Logger.Debug("CloseExecute: Confirmation request raised");
        }

        /// <summary>
        /// Execute callback for <see cref="CollectSupportInformation"/>
        /// </summary>
        private void CollectSupportInformationExecute()
        {
            if (LongRunningCommandActive) {
                return;
            }

            // The flag makes the scan-completion handler write a support report after the scan.
            CollectingSupportInfo = true;
            ScanEventLogExecute();
        }

        /// <summary>
        /// Gets or sets a value indicating whether a support report is generated when the event log scan completes.
        /// </summary>
        private bool CollectingSupportInfo { get; set; }

        /// <summary>
        /// Execute callback for <see cref="ScanEventLog"/>
        /// </summary>
        private void ScanEventLogExecute()
        {
            if (LongRunningCommandActive) {
                return;
            }

            // The System log is scanned for this application's entries, at most 1000 of them.
            BackgroundTaskProgress = EventLogScanner.Scan("System", Branding.AppName, MaxEventLogEntries);
            BackgroundTaskProgress.PropertyChanged += ScanEventLogOnProgress;
        }

        /// <summary>
        /// Event callback for progress of the event log scan.
        /// </summary>
        /// <param name="sender">The object sender of this event</param>
        /// <param name="e">Event arguments</param>
        private void ScanEventLogOnProgress(object sender, PropertyChangedEventArgs e)
        {
            // Nothing below runs until the scan has completed.
            if (!BackgroundTaskUpdate(e, ScanEventLogOnProgress)) {
                return;
            }

            int entryCount = EventLogEntries.Count;
            StatusText = string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1} event {2} displayed.",
                entryCount == 0 ? "No" : entryCount.ToString(CultureInfo.InvariantCulture),
                BrandedAppName,
                StringUtilities.PluralizeUnits(entryCount, "record", "records"));

            if (!CollectingSupportInfo) {
                return;
            }

            var supportInformation = new SupportInformation(ApplicationServices, EventLogEntries);
            try {
                string reportPath = supportInformation.GenerateSupportInformation();
                string message = string.Format(
                    CultureInfo.InvariantCulture,
                    "A new support information file has been created on your desktop:\n\n\t{0}\n\nPlease attach this file to your support request.",
                    reportPath);
                ApplicationServices.ShowMessage("Support information generated", message);
            }
            catch (Exception ex) {
                Logger.ErrorException("Unable to create support report", ex);
                // Only I/O failures are shown to the user. Any other exception propagates.
                if (ex is IOException) {
                    ApplicationServices.ShowMessage("Support information collection failed",
                        "An error occurred while collecting support information:\n\n\t" + ex);
                }
                else {
                    throw;
                }
            }

            // The flag is cleared after a report or after an I/O failure.
            CollectingSupportInfo = false;
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="ShowEventDetails"/> command is executable.
        /// </summary>
        /// <param name="index">Index of the event log entry</param>
        /// <returns><c>true</c> if the index refers to an existing entry.</returns>
        private bool ShowEventDetailsCanExecute(int? index)
        {
            // A null index compares false, so a null index cannot execute.
            return (index >= 0) && (index < EventLogEntries.Count);
        }

        /// <summary>
        /// Execute callback for <see cref="ShowEventDetails"/>
        /// </summary>
        /// <param name="index">Index of the event log entry</param>
        private void ShowEventDetailsExecute(int? index)
        {
            if (!index.HasValue || !ShowEventDetailsCanExecute(index)) {
                return;
            }

            var view = ApplicationServices.GetView<IEventDetailsView>();
            if (view == null) {
                return;
            }

            view.SetViewModel(new EventDetailsViewModel(EventLogEntries, index.Value, Platform, License));
            // Licensed users get a non-modal details window. Otherwise it is shown modally.
            if (IsLicensed) {
                view.Show();
                return;
            }

            view.ShowDialog();
        }

        /// <summary>
        /// Gets the command that handles closing of the application
        /// </summary>
        private ICommand Close => CommandFor<CancelEventArgs>(s => s.Close, c => c.WithAction(CloseExecute));

        /// <summary>
        /// Gets a value indicating whether the <see cref="RevertToActive"/> command is executable.
        /// </summary>
        [DependsOn("License.IsLicensed", "Driver.ActiveSettingsAvailable", "Driver.SettingsMatchActive")]
		private bool RevertToActiveCanExecute => License.IsLicensed && Driver.ActiveSettingsAvailable && !Driver.SettingsMatchActive;

        /// <summary>
        /// Gets a command to apply the active settings
        /// </summary>
        public ICommand RevertToActive => CommandFor(s => s.RevertToActive, c => c.WithAction(RevertToActiveExecute).CanExecute(() => RevertToActiveCanExecute));

        /// <summary>
        /// After a revert, the Old format values are made equal to the current ones.
        /// HaveFormatSettingsChanged is then false, so there is no overwrite prompt and
        /// verification is not suppressed.
        /// </summary>
        private void ResetSettingsChangesDuringRestore() {
            if (HaveFormatSettingsChanged()) {
                using (SuspendPropertyNotifications()) {
                    OldBootSector = BootSector;
                    OldCreateTempDir = CreateTempDir;
                    OldDiskLabel = DiskLabel;
                    OldDiskMegabytes = DiskMegabytes;
                    OldFileSystem = FileSystem;
                    OldSetDiskLabel = SetDiskLabel;
                    OldDriveLetter = DriveLetter;
                }
            }
        }

        /// <summary>
        /// Execute callback for <see cref="RevertToActive"/>
        /// </summary>
        private void RevertToActiveExecute()
		{
			Driver.RevertToActive();

            ResetSettingsChangesDuringRestore();

            StatusText = "Active settings loaded";
		}

		/// <summary>
		/// Gets a value indicating whether the RevertToSaved command is executable.
		/// </summary>
		[DependsOn("License.IsLicensed", "Driver.SettingsModified")]
        private bool RevertToSavedCanExecute => License.IsLicensed && Driver.SettingsModified;

        /// <summary>
        /// Gets a command to load the last saved settings
        /// </summary>
        public ICommand RevertToSaved => CommandFor(s => s.RevertToSaved, c => c.WithAction(RevertToSavedExecute).CanExecute(() => RevertToSavedCanExecute));

        /// <summary>
        /// Execute callback for <see cref="RevertToSaved"/>
        /// </summary>
        private void RevertToSavedExecute()
        {
            Driver.RevertToSaved();

            ResetSettingsChangesDuringRestore();

            StatusText = "Last saved settings loaded";
        }

        /// <summary>
        /// Gets a command to save the settings
        /// </summary>
        public ICommand Save => CommandFor(s => s.Save, c => c.WithAction(() => SaveExecute()).CanExecute(() => SaveCanExecute));

        /// <summary>
        /// Gets a value indicating whether changing settings requires restart of the driver.
        /// </summary>
        [DependsOn("Driver.SaveRequiresRestart", "Driver.SaveRequiresRefresh", nameof(V42FeaturesVisible))]
		private bool SaveRequiresRestart => Driver.SaveRequiresRestart || (!V42FeaturesVisible && Driver.SaveRequiresRefresh);

        /// <summary>
        /// Gets a value indicating whether changing settings requires refresh of the driver.
        /// </summary>
        [DependsOn("Driver.SaveRequiresRefresh", nameof(V42FeaturesVisible))]
		private bool SaveRequiresRefresh => V42FeaturesVisible && Driver.SaveRequiresRefresh;

        /// <summary>
        /// Save driver settings and prompt to refresh them (if appropriate).
        /// </summary>
        /// <param name="restartNeeded">Restart needed</param>
        private void SaveExecuteConfirmed(bool restartNeeded)
        {

            Driver.SaveSettings();
            StatusText = "Settings saved";

            // Only 4.2 and later can apply changed settings to a running driver through a refresh.
            if (!SaveRequiresRefresh) {
				return;
			}

            Logger.Debug("SaveExecuteConfirmed: Driver running, prompt to refresh");

            _confirmationRequest.Raise(
                new Question {
                    Content = restartNeeded ? 
                        "Changes to save options can be applied now. Activate those settings?" :
                        string.Format(
                        CultureInfo.InvariantCulture,
                        "The {0} driver is currently running. Activate changed settings?", Branding.AppName),
                    Title = "Driver running"
                },
                confirmation => {
                    Logger.Debug("SaveExecuteConfirmed refresh callback: Confirmed = {0}", confirmation.Confirmed);

                    if (confirmation.Confirmed) {
                        // The refresh runs as a background task, tracked like start and stop.
                        BackgroundTaskProgress = Driver.RefreshDriverSettings();
                        BackgroundTaskProgress.PropertyChanged += BackgroundTaskOnProgress;
                    }
                }
            );
        }

        /// <summary>
        /// Execute callback for <see cref="Save"/>
        /// </summary>
        /// <param name="cancelEvent">Event cancellation argument (may be null)</param>
        private void SaveExecute(CancelEventArgs cancelEvent = null)
        {
            // When a restart is needed, the user must confirm. Declining also cancels a pending
            // application close.
            if (SaveRequiresRestart) {
                Logger.Debug("SaveExecute: Driver running, restart required, prompt to save anyway");

                _confirmationRequest.Raise(
                    new Confirmation {
                        Content = string.Format(
                        CultureInfo.InvariantCulture,
                        "The {0} driver is currently running. {1} settings will not be applied until the next time the driver is started.", Branding.AppName, SaveRequiresRefresh ? "Some saved" : "Saved"),
                        Title = "Driver running"
                    },
                    confirmation => {
                        Logger.Debug("SaveExecute confirmation callback: Confirmed = {0}", confirmation.Confirmed);

                        if (confirmation.Confirmed) {
                            // True selects the message about save options in the refresh prompt.
                            SaveExecuteConfirmed(true);
                        } else {
                            if (cancelEvent != null) {
                                cancelEvent.Cancel = true;
                            }
                        }
                    }
                );
            } else {
                SaveExecuteConfirmed(false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether settings have been modified since they were saved.
        /// </summary>
        private bool SettingsModified => Driver.SettingsModified;

        /// <summary>
        /// Gets a value indicating whether the <see cref="Save"/> command is executable.
        /// </summary>
        [DependsOn(nameof(HasErrors), nameof(LongRunningCommandActive), nameof(SettingsModified))]
#pragma warning disable SA1001 // CommasMustBeSpacedCorrectly
#pragma warning disable RCS1102
		private bool SaveCanExecute => !LongRunningCommandActive && !HasErrors && SettingsModified;

        /// <summary>
        /// Gets a command to save the disk image now
        /// </summary>
        public ICommand SaveImageNow => CommandFor(s => s.SaveImageNow, c => c.WithAction(SaveImageNowExecute).CanExecute(() => SaveImageNowCanExecute));

        /// <summary>
        /// Gets a value indicating whether the <see cref="SaveImageNow"/> command is executable.
        /// </summary>
        [DependsOn(nameof(LongRunningCommandActive), "Driver.IsStarted")]
        private bool SaveImageNowCanExecute => !LongRunningCommandActive && Driver.IsStarted;

        /// <summary>
        /// Execute callback for <see cref="SaveImageNow"/>
        /// </summary>
        private void SaveImageNowExecute()
        {
            if (!SaveImageNowCanExecute)
                return;

            string fileName = SaveImageNowPath;
            // Re-prompts until the chosen file is not the image the driver is updating in the
            // background. The path comparison ignores case. An empty choice cancels.
            while (true) {
                fileName = ApplicationServices.GetSaveFilePath(fileName, ImageFileExtension, ImageFileFilter, true);
                if (string.IsNullOrEmpty(fileName))
                    return;

                if (!BackgroundUpdate || string.Compare(fileName, ImagePath, StringComparison.OrdinalIgnoreCase) != 0)
                    break;

                ApplicationServices.ShowMessage("Invalid path",
                    "The selected file is in use by the driver. Please select a different path.");
            }

            // The chosen path is remembered in the application settings for the next save.
            SaveImageNowPath = fileName;
            BackgroundTaskProgress = Driver.SaveImageNow(SaveImageNowPath);
            BackgroundTaskProgress.PropertyChanged += BackgroundTaskOnProgress;
        }

        /// <summary>
        /// Gets or sets the SaveImageNowPath property
        /// </summary>
        private string SaveImageNowPath
		{
			get {
				// With no remembered path, ImagePath is offered.
				return string.IsNullOrEmpty(ApplicationSettings.SaveImageNowPath) ? ImagePath : ApplicationSettings.SaveImageNowPath;
			}
			set {
				// Null is stored as an empty string, which brings back the ImagePath fallback.
				ApplicationSettings.SaveImageNowPath = value ?? "";
			}
		}

        /// <summary>
        /// Gets a command to scan the event log
        /// </summary>
        public ICommand ScanEventLog => CommandFor(s => s.ScanEventLog, c => c.WithAction(ScanEventLogExecute).CanExecute(() => ScanEventLogCanExecute));

        /// <summary>
        /// Gets a value indicating whether the <see cref="ScanEventLog"/> command is executable.
        /// </summary>
        [DependsOn(nameof(LongRunningCommandActive))]
        private bool ScanEventLogCanExecute => !LongRunningCommandActive;

        /// <summary>
        /// Gets a command to collect support information
        /// </summary>
        public ICommand CollectSupportInformation => CommandFor(s => s.CollectSupportInformation, c => c.WithAction(CollectSupportInformationExecute).CanExecute(() => CollectSupportInformationCanExecute));

        /// <summary>
        /// Gets a value indicating whether the <see cref="CollectSupportInformation"/> command is executable.
        /// </summary>
        [DependsOn(nameof(LongRunningCommandActive))]
        private bool CollectSupportInformationCanExecute => !LongRunningCommandActive;

        /// <summary>
        /// Gets a command to load the default settings
        /// </summary>
        public ICommand SetDefaults => CommandFor(s => s.SetDefaults, c => c.WithAction(SetToDefaults).CanExecute(() => SetDefaultsCanExecute));

        /// <summary>
        /// Gets a value indicating whether the <see cref="SetDefaults"/> command is executable.
        /// </summary>
        [DependsOn("Driver.SettingsMatchDefaults")]
        private bool SetDefaultsCanExecute => !Driver.SettingsMatchDefaults;

        /// <summary>
        /// Gets a command to show the details of an event log entry
        /// </summary>
        public ICommand ShowEventDetails => CommandFor<int?>(s => s.ShowEventDetails, c => c.WithAction(ShowEventDetailsExecute).CanExecuteMethod(ShowEventDetailsCanExecute));

        /// <summary>
        /// Event callback for <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/> on the <see cref="BackgroundTaskProgress"/> property.
        /// </summary>
        /// <param name="sender">The object sender of this event (should be the <see cref="BackgroundTaskProgress"/> object).</param>
        /// <param name="e">Event arguments</param>
        private void BackgroundTaskOnProgress(object sender, PropertyChangedEventArgs e)
        {
            BackgroundTaskUpdate(e, BackgroundTaskOnProgress);
        }

        /// <summary>
        /// Complete handling of background task event callback for <see cref="BackgroundTaskProgress"/>.
        /// </summary>
        /// <param name="e">Event arguments</param>
        /// <param name="eventHandler">Event handler to unregister when the task completes</param>
        /// <returns>Returns <c>true</c> if the task is complete or <c>false</c> if there is progress.</returns>
#pragma warning restore SA1001 // CommasMustBeSpacedCorrectly
#pragma warning restore RCS1102
		private bool BackgroundTaskUpdate(PropertyChangedEventArgs e, PropertyChangedEventHandler eventHandler)
        {
            // An empty or null property name means every property of the task may have changed.
            var updateAll = string.IsNullOrEmpty(e.PropertyName);
            var progress = BackgroundTaskProgress;
            if (progress == null) {
                return false;
            }

            // Completion is handled once. The final text and progress are copied, this handler is
            // detached, and the task is cleared, which ends LongRunningCommandActive.
            if (progress.Complete) {
                StatusText = progress.StatusText;
                StatusProgress = progress.Progress;

                // StatusText is set before the task is cleared, while a task is still active, so
                // the timer is held. Clearing the task then re-arms it, and the final message
                // stays for 5 seconds.
                BackgroundTaskProgress.PropertyChanged -= eventHandler;
                BackgroundTaskProgress = null;

                return true;
            }

            if (updateAll || (e.PropertyName == "StatusText")) {
                StatusText = progress.StatusText;
            }

            if (updateAll || (e.PropertyName == "Progress")) {
                StatusProgress = progress.Progress;
            }

            return false;
        }

        /// <summary>
        /// Gets or sets the ApplicationSettings property
        /// </summary>
        [Reexported]
        private IApplicationSettings ApplicationSettings
		{
			get {
				return _applicationSettings;
			}
			set {
				if (value == _applicationSettings) {
					return;
				}

				RemoveListener(_applicationSettings, () => ApplicationSettings);
				_applicationSettings = value;
				AddListener(_applicationSettings, () => ApplicationSettings);
				OnPropertyChanged(() => ApplicationSettings);
			}
		}

        /// <summary>
        /// Gets or sets the Driver property
        /// </summary>
        [Reexported]
        private IDriver Driver
		{
			get {
				return _driver;
			}
			set {
				if (value == _driver) {
					return;
				}

				RemoveListener(_driver, () => Driver);

				_driver = value;

				AddListener(_driver, () => Driver);
				OnPropertyChanged(() => Driver);
			}
		}

        /// <summary>
        /// Gets or sets the EventLogScanner property
        /// </summary>
        [Reexported]
        private IEventLogScanner EventLogScanner
        {
            get {
                return _eventLogScanner;
            }
            set {
                if (value == _eventLogScanner) {
                    return;
                }

                RemoveListener(_eventLogScanner, () => EventLogScanner);
                _eventLogScanner = value;
                AddListener(_eventLogScanner, () => EventLogScanner);
                OnPropertyChanged(() => EventLogScanner);
            }
        }

        /// <summary>
        /// Gets or sets the Volume property
        /// </summary>
        [Reexported]
        private IVolume Volume
		{
			get {
				return _volume;
			}
			set {
				if (value == _volume) {
					return;
				}

				RemoveListener(_volume, () => Volume);

				_volume = value;

				AddListener(_volume, () => Volume);
				OnPropertyChanged(() => Volume);
			}
		}

        /// <summary>
        /// Gets or sets the Platform property
        /// </summary>
        [Reexported]
        private IPlatformDetails Platform {
			get {
				return _platform;
			}
			set {
				if (value == _platform) {
					return;
				}

				RemoveListener(_platform, () => Platform);

				_platform = value;

				AddListener(_platform, () => Platform);
				OnPropertyChanged(() => Platform);
			}
		}

		/// <summary>
		/// Gets or sets the value of the License property.
		/// </summary>
		[Reexported]
		private ILicense License
		{
			get {
				return _license;
			}
			set {
				if (value == _license) {
					return;
				}

				RemoveListener(_license, () => License);

				_license = value;

				AddListener(_license, () => License);
				OnPropertyChanged(() => License);
			}
		}

        /// <summary>
        /// Gets the Branding property
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "This property re-exports another interface.")]
		private IBranding Branding => ApplicationServices.Branding;

		private IApplicationServices ApplicationServices => _applicationServices;

		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				Logger.Debug("Dispose");

				if (!_disposed) {
					// Setting each dependency to null detaches its listener through the property
					// setter. The _disposed flag keeps this from running twice.
					Driver = null;
					Volume = null;
					Platform = null;
					License = null;
					ApplicationSettings = null;
                    EventLogScanner = null;
                    BackgroundTaskProgress = null;
                    // The timer is disposed last. Clearing a running task just above re-arms the
                    // timer and can create it.
                    _clearStatusTimer?.Dispose();

                    _disposed = true;
                }
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the AutoSave
		/// </summary>
		public bool AutoSave {
			get {
				return Volume.AutoSave;
			}
			set {
				Volume.AutoSave = value;
				// Turning auto-save on forces save-at-shutdown on.
				if (value) {
					Volume.SaveAtShutdown = true;
				}
			}
		}

        /// <summary>
        /// Gets the AutoSaveEnabled property
        /// </summary>
		[DependsOn(nameof(SaveAtShutdown), nameof(BackgroundUpdate))]
        public bool AutoSaveEnabled => SaveAtShutdown && !BackgroundUpdate;

        /// <summary>
        /// Gets or sets the AutoSaveIntervalSeconds property
        /// </summary>
        public uint AutoSaveIntervalSeconds {
			get {
				return Volume.AutoSaveIntervalSeconds;
			}
			set {
				// An unchanged value leaves the status text untouched.
				if (Volume.AutoSaveIntervalSeconds == value) {
					return;
				}

				Volume.AutoSaveIntervalSeconds = value;
				StatusText = "Save disk image every " + StringUtilities.TimeSpanString(value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the AutoStart
		/// </summary>
		public bool AutoStart {
			get {
				return Volume.AutoStart;
			}
			set {
				Volume.AutoStart = value;
			}
		}

		/// <summary>
        /// Gets or sets the BackgroundUpdate property
		/// </summary>
        [DependsOn(nameof(BackgroundUpdateSupported))]
        public bool BackgroundUpdate {
			get {
				// This reads false whenever background update is unsupported, whatever the volume
				// stores.
				return BackgroundUpdateSupported && Volume.BackgroundUpdate;
			}
			set {
				using (SuspendPropertyNotifications()) {
					LoadImageError = null;
					Volume.BackgroundUpdate = value;
					if (!value) {
						return;
					}

					// Background update excludes save-at-shutdown and auto-save, so both are
					// cleared.
					SaveAtShutdown = false;
					AutoSave = false;
				}
			}
		}

        /// <summary>
        /// Gets or sets the BootSector property
        /// </summary>
        public FormatBootSector BootSector
		{
			get {
				return Volume.BootSector;
			}
			set {
				Volume.BootSector = value;
			}
		}

		/// <summary>
		/// Gets or sets the OldBootSector property.
		/// </summary>
        public FormatBootSector OldBootSector {
            get {
                return Volume.OldBootSector;
            }
            set {
                Volume.OldBootSector = value;
            }
        }

        /// <summary>
        /// Gets or sets the ClearMemoryOnExit property
        /// </summary>
        public bool ClearMemoryOnExit {
			get {
				return Volume.ClearMemoryOnExit;
			}
			set {
				Volume.ClearMemoryOnExit = value;
			}
		}

        /// <summary>
        /// Gets or sets the NonSystemDriveImages property
        /// </summary>
        public bool NonSystemDriveImages
        {
            get {
                return Volume.NonSystemDriveImages;
            }
            set {
                // The flag suppresses the missing-image message during this re-check. The error is
                // cleared, so verification runs again.
                isNonSystemDriveUpdateInProgress = true;
                Volume.NonSystemDriveImages = value;
                CheckForNonSystemDriveInImagePath();
                LoadImageError = null;
                VerifyLoadImageFile(false);
                isNonSystemDriveUpdateInProgress = false;
            }
        }

		/// <summary>
		/// Gets a value indicating whether the CreatingNewDisk property
		/// </summary>
		[DependsOn(nameof(FormatOptionsEnabled))]
        public bool CreatingNewDisk {
            get {
                if (V44FeaturesVisible)
                    return FormatOptionsEnabled;

                return Volume.CreatingNewDisk;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the CreatingNewDiskImage property
        /// </summary>
        public bool CreatingNewDiskImage {
			get {
				return Volume.CreatingNewDiskImage;
			}
		}

        /// <summary>
        /// Gets or sets the FindAndFormatNewDisk property
        /// </summary>
        public bool FindAndFormatNewDisk {
            get {
                return Volume.FindAndFormatNewDisk;
            }
            set {
                Volume.FindAndFormatNewDisk = value;
            }
        }

		/// <summary>
		/// Gets or sets a value indicating whether the CreateTempDir
		/// </summary>
		public bool CreateTempDir {
			get {
				return Volume.CreateTempDir;
			}
			set {
				Volume.CreateTempDir = value;
			}
		}

        /// <summary>
        /// Gets or sets the OldCreateTempDir property
        /// </summary>
        public bool OldCreateTempDir {
			get {
				return Volume.OldCreateTempDir;
			}
			set {
				Volume.OldCreateTempDir = value;
			}
		}

        /// <summary>
        /// Gets or sets the DiskLabel property
        /// </summary>
        public string DiskLabel {
			get {
				return Volume.DiskLabel;
			}
			set {
				Volume.DiskLabel = value;
			}
		}

        /// <summary>
        /// Gets or sets the OldDiskLabel property
        /// </summary>
        public string OldDiskLabel {
            get {
                return Volume.OldDiskLabel;
            }
            set {
                Volume.OldDiskLabel = value;
            }
        }


        /// <summary>
        /// Gets or sets the DriveLetter property
        /// </summary>
        public string DriveLetter {
			get {
				return Volume.DriveLetter;
			}
			set {
				Volume.DriveLetter = value;
			}
		}

        /// <summary>
        /// Gets or sets the OldDriveLetter property.
        /// </summary>
        public string OldDriveLetter {
            get {
                return Volume.OldDriveLetter;
            }
            set {
                Volume.OldDriveLetter = value;
            }
        }

        /// <summary>
        /// Gets the complete collection of all available drive letters
        /// </summary>
        private ArrayList DriveLetters
        {
            get {
                // The drive list is built once, on first access, and never refreshed. As a side
                // effect, DriveLetter and OldDriveLetter are set equal, so picking a letter here
                // is never a format change.
                if (_driveLetters == null) {
                    _driveLetters = SystemUtilities.GetAllAvailableLogicalDriveLetters();

                    if (_driveLetters.Count > 0) {
                        if (Volume.DriveLetter != null && Volume.DriveLetter.Length > 0) {
                            if (_driveLetters.Contains(Volume.DriveLetter)) {
                                DriveLetter = OldDriveLetter = Volume.DriveLetter;
                            }
                            else {
                                // A configured letter that is not free is kept by adding it to the
                                // list, but only while the volume cannot be started. Otherwise the
                                // last free letter replaces it.
                                if (!StartVolumeCanExecute) {
                                    _driveLetters.Add(Volume.DriveLetter);
                                    DriveLetter = OldDriveLetter = Volume.DriveLetter;
                                }
                                else {
                                    DriveLetter = OldDriveLetter = _driveLetters[_driveLetters.Count - 1].ToString();
                                }
                            }
                        }
                        else {
                            DriveLetter = OldDriveLetter = _driveLetters[_driveLetters.Count - 1].ToString();
                        }
                    }
                    else {
                        // With no free letters, the drive letter becomes an empty string.
                        DriveLetter = OldDriveLetter = "";
                    }                    
                }
                return _driveLetters;
            }
        }

        /// <summary>
        /// Gets the complete collection of all available drive letters plus the current settings value
        /// </summary>
        public ArrayList DriveLettersAvailable
        {
            get {
                // This returns the same list instance as DriveLetters, not a copy.
                return _driveLettersAvailable ?? (_driveLettersAvailable = DriveLetters);
            }
        }

		/// <summary>
		/// Gets or sets the DiskMegabytes property
		/// </summary>
        public uint DiskMegabytes {
			get {
				return Volume.DiskMegabytes;
			}
			set {
				Volume.DiskMegabytes = value;
			}
		}

        /// <summary>
		/// Gets or sets the OldDiskMegabytes property
		/// </summary>
        public uint OldDiskMegabytes
        {
            get {
                return Volume.OldDiskMegabytes;
            }
            set {
                Volume.OldDiskMegabytes = value;
            }
        }

        /// <summary>
        /// Gets the value of the DiskMegabytesIncrement property
        /// </summary>
        public uint DiskMegabytesIncrement {
            get {
                return Volume.DiskMegabytesIncrement;
            }
        }

		/// <summary>
		/// Gets the MinDiskMegabytesForFormat property
		/// </summary>
		public uint MinDiskMegabytesForFormat {
			get {
				return Volume.MinDiskMegabytesForFormat;
			}
		}

        /// <summary>
        /// Gets the MaxDiskMegabytesForFormat property
        /// </summary>
        public uint MaxDiskMegabytesForFormat {
			get {
				return Volume.MaxDiskMegabytesForFormat;
			}
		}

        /// <summary>
        /// Gets or sets the DoNotCompress property
        /// </summary>
        public bool DoNotCompress
        {
			get {
				return Volume.DoNotCompress;
			}
			set {
				Volume.DoNotCompress = value;
			}
		}

        /// <summary>
        /// Gets or sets the DoNotCreateBackupFile property
        /// </summary>
		[DependsOn(nameof(BackgroundUpdate))]
        public bool DoNotCreateBackupFile
        {
			get {
				// Background update never creates a backup file, whatever the stored value.
				return Volume.DoNotCreateBackupFile || BackgroundUpdate;
			}
			set {
				Volume.DoNotCreateBackupFile = value;
			}
		}

        /// <summary>
        /// Gets or sets the file system type for a newly created disk
        /// </summary>
        /// <value>An enum from the set of file system type</value>
        public FormatFileSystem FileSystem {
			get {
				return Volume.FileSystem;
			}
			set {
				Volume.FileSystem = value;
			}
		}

        /// <summary>
        /// Gets or sets the previous file system type for a newly created disk
        /// </summary>
        /// <value>An enum from the set of file system type</value>
        public FormatFileSystem OldFileSystem
        {
            get {
                return Volume.OldFileSystem;
            }
            set {
                Volume.OldFileSystem = value;
            }
        }

        /// <summary>
        /// Gets the value of the FormattingNewDisk property
        /// </summary>
		[DependsOn(nameof(FormatOptionsEnabled))]
        public bool FormattingNewDisk {
            get {
                if (V44FeaturesVisible) {
                    return Volume.FormattingNewDisk || FormatOptionsEnabled;
                }
                return Volume.FormattingNewDisk;
            }
        }

		/// <summary>
		/// Gets or sets the LoadAtStartup property
		/// </summary>
		public bool LoadAtStartup
		{
			get {
				return Volume.LoadAtStartup;
			}
			set {
				if (Volume.LoadAtStartup == value) {
					return;
				}

                using (SuspendPropertyNotifications()) {
                    LoadImageError = null;

                    Volume.LoadAtStartup = value;

                    if (!value) {
                        return;
                    }

                    // In 4.4, loading an image sets NTFS as both the current and the Old file
                    // system.
                    if (V44FeaturesVisible) {
                        FileSystem = OldFileSystem = FormatFileSystem.NTFS;
                    }

                    // Background loading is on by default whenever it is supported.
                    LoadInBackground = LoadInBackgroundSupported;
				}
			}
		}

        /// <summary>
        /// Gets or sets the LoadInBackground property
        /// </summary>
        public bool LoadInBackground {
			get {
				return Volume.LoadInBackground;
			}
			set {
				Volume.LoadInBackground = value;
			}
		}

        /// <summary>
        /// Gets the LoadInBackgroundEnabled property
        /// </summary>
		[DependsOn(nameof(LoadAtStartup), nameof(LoadInBackgroundSupported))]
        public bool LoadInBackgroundEnabled => LoadAtStartup && LoadInBackgroundSupported;

        /// <summary>
        /// Gets the ImagePathEnabled property
        /// </summary>
        [DependsOn(nameof(LoadAtStartup), nameof(SaveAtShutdown), nameof(BackgroundUpdate))]
        public bool ImagePathEnabled {
            get {
                if (V44FeaturesVisible)
                    return true;
                else
                    return LoadAtStartup || SaveAtShutdown || BackgroundUpdate;
            }
        }

        /// <summary>
        /// Gets the LabelStringFromImage property
        /// </summary>
		[DependsOn(nameof(StartupMode))]
        public string LabelStringFromImage {
            get {
                return (StartupMode == StartupMode.CreateNtfs) ? "Store Image at" : "From Image";
            }
        }

        /// <summary>
        /// Gets or sets the ImagePath property
        /// </summary>
		[DependsOn(nameof(ImagePathEnabled))]
        public string ImagePath
		{
			get {
				return Volume.ImagePath;
			}
			set {
                // The error is cleared before the path changes, so the new path is verified when
                // it is next queried.
                LoadImageError = null;
                Volume.ImagePath = value;
			}
		}

        /// <summary>
        /// Gets or sets the ManuallySetTimeout property.
        /// </summary>
        public bool ManuallySetTimeout
        {
			get {
				return Driver.ManuallySetTimeout;
			}
			set {
				Driver.ManuallySetTimeout = value;
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether the SaveAtShutdown property
        /// </summary>
		public bool SaveAtShutdown {
			get {
				return Volume.SaveAtShutdown;
			}
			set {
				Volume.SaveAtShutdown = value;
				if (value) {
					return;
				}

				// Turning save-at-shutdown off also turns auto-save off.
				AutoSave = false;
			}
		}

        /// <summary>
        /// Gets or sets the SetDiskLabel property
        /// </summary>
        public bool SetDiskLabel {
			get {
				return Volume.SetDiskLabel;
			}
			set {
				Volume.SetDiskLabel = value;
			}
		}

        /// <summary>
        /// Gets or sets the OldSetDiskLabel property.
        /// </summary>
        public bool OldSetDiskLabel
        {
            get {
                return Volume.OldSetDiskLabel;
            }
            set {
                Volume.OldSetDiskLabel = value;
            }
        }

        /// <summary>
        /// Gets or sets the DriveLetter property which will be used for new disks only.
        /// </summary>
        /// <value>None, A-Z</value>
        public string SetDriveLetter
		{
			get {
				return Volume.DriveLetter;
			}
			set {
				Volume.DriveLetter = value;
			}
		}

		/// <summary>
		/// Gets or sets the TimeoutSeconds property
		/// </summary>
		public uint TimeoutSeconds
		{
			get {
				return Driver.TimeoutSeconds;
			}
			set {
				// An unchanged value leaves the status text untouched.
				if (Driver.TimeoutSeconds == value) {
					return;
				}

				Driver.TimeoutSeconds = value;
				StatusText = "Driver start timeout set to " + StringUtilities.TimeSpanString(value);
			}
		}

        /// <summary>
        /// Gets or sets the UseHighMemory property
        /// </summary>
        public bool UseHighMemory
        {
			get {
				return Volume.UseHighMemory;
			}
			set {
				Volume.UseHighMemory = value;
			}
		}

		/// <summary>
		/// Resets the settings and disk format options to their default values
		/// </summary>
		public void SetToDefaults()
		{
            using (SuspendPropertyNotifications()) {
                if (V44FeaturesVisible) {
                    // During a 4.4 restore, verification runs once. The flags are reset after the
                    // startup mode is set.
                    bRestoreDefaults = true;
                    bNotFirstNotification = false;
                }
                // The save-now path returns to the ImagePath fallback.
                Driver.SetToDefaults();
                SaveImageNowPath = null;
            }
            if (V44FeaturesVisible) {
                StartupMode = StartupMode.LoadImageFile;
                bNotFirstNotification = true;
                bRestoreDefaults = false;
            }
            StatusText = "Default settings loaded";
		}

		string IDataErrorInfo.this[string columnName]
		{
			get {
				// The volume's own error wins. A query for ImagePath then runs verification, which
				// can show dialogs.
				string volumeError = Volume[columnName];
				if (!string.IsNullOrEmpty(volumeError)) {
					return volumeError;
				}

				if (columnName == "ImagePath") {
					VerifyLoadImageFile(false);
					return LoadImageError;
				}

                return Driver[columnName];
			}
		}

		string IDataErrorInfo.Error {
			get {
				return null;
			}
		}

        /// <summary>
        /// Gets a value indicating whether this object has errors
        /// </summary>
		[DependsOn(nameof(LoadImageError))]
        public override bool HasErrors => !string.IsNullOrEmpty(LoadImageError) || Driver.HasErrors || Volume.HasErrors;

        /// <summary>
        /// Gets a sequence of errors for this view model
        /// </summary>
		[DependsOn(nameof(LoadImageError))]
        public override IOrderedEnumerable<ErrorInfo> Errors
        {
            get {
				var errorInfoList = new ErrorInfoList {
					{ "ImagePath", LoadImageError },
				};

				// An empty ImagePath error is filtered out, so the verified state adds no entry.
				return Volume.Errors.Concat(Driver.Errors).Concat(errorInfoList.Where(e => !string.IsNullOrEmpty(e.Message))).OrderBy(e => e);
            }
        }

        /// <summary>
        /// Gets the DoNotCreateBackupFileEnabled property
        /// </summary>
        [DependsOn(nameof(BackgroundUpdate))]
		public bool DoNotCreateBackupFileEnabled => !BackgroundUpdate;

        /// <summary>
        /// Gets the MinAutoSaveIntervalSeconds property
        /// </summary>
        public uint MinAutoSaveIntervalSeconds => Volume.MinAutoSaveIntervalSeconds;

        /// <summary>
        /// Gets the MaxAutoSaveIntervalSeconds property
        /// </summary>
        public uint MaxAutoSaveIntervalSeconds => Volume.MaxAutoSaveIntervalSeconds;

        /// <summary>
        /// Gets the BackgroundUpdateSupported property
        /// </summary>
        public bool BackgroundUpdateSupported => Volume.BackgroundUpdateSupported;

        /// <summary>
        /// Gets the BootSectorsSupported property
        /// </summary>
        public ReadOnlyObservableCollection<FormatBootSector> BootSectorsSupported => Volume.BootSectorsSupported;

        /// <summary>
        /// Gets the LoadAtNextStartupSupported property
        /// </summary>
        public bool LoadAtNextStartupSupported => Volume.LoadAtNextStartupSupported;

        /// <summary>
        /// Gets the LoadInBackgroundSupported property
        /// </summary>
        public bool LoadInBackgroundSupported => Volume.LoadInBackgroundSupported;

        /// <summary>
        /// Gets the MinDiskMegabytes property
        /// </summary>
        public uint MinDiskMegabytes => Volume.MinDiskMegabytes;

        /// <summary>
        /// Gets the MaxDiskMegabytes property
        /// </summary>
        public uint MaxDiskMegabytes => Volume.MaxDiskMegabytes;

        /// <summary>
        /// Gets the FileSystemsSupported property
        /// </summary>
        public ReadOnlyObservableCollection<FormatFileSystem> FileSystemsSupported => Volume.FileSystemsSupported;

        /// <summary>
        /// Gets the MinTimeoutSeconds property
        /// </summary>
        public uint MinTimeoutSeconds => Driver.MinTimeoutSeconds;

        /// <summary>
        /// Gets the MaxTimeoutSeconds property
        /// </summary>
        public uint MaxTimeoutSeconds => Driver.MaxTimeoutSeconds;

        /// <summary>
        /// Gets the UseHighMemorySupported property
        /// </summary>
        public bool UseHighMemorySupported => Volume.UseHighMemorySupported;

        /// <summary>
        /// Gets the OSReservedMemoryMegabytes property
        /// </summary>
        public uint OSReservedMemoryMegabytes => Volume.OSReservedMemoryMegabytes;

        /// <summary>
        /// Returns the increment size required to accommodate the given size exactly.
        /// </summary>
        /// <param name="size">Size to accommodate exactly, in megabytes.</param>
        /// <returns>Increment size required to accommodate the given size exactly, in megabytes.</returns>
        public uint IncrementForDiskMegabytes(uint size) => Volume.IncrementForDiskMegabytes(size);

        /// <summary>
        /// Returns size rounded to the closest valid increment.
        /// </summary>
        /// <param name="size">Size to round to nearest valid increment, in megabytes.</param>
        /// <returns>Disk size, in megabytes, rounded to the closest valid increment.</returns>
        public uint RoundToDiskMegabytesIncrement(uint size) => Volume.RoundToDiskMegabytesIncrement(size);

        /// <summary>
        /// Perform startup tasks
        /// </summary>
        public void OnStartup()
        {
            // processingStartup hides the missing-image message, and _started allows verification.
            // Clearing the error forces one fresh check, and the ImagePath notification makes
            // bindings query it.
            processingStartup = true;
            _started = true;

            if (!AdvancedSettingsEnabled)
                SimplifySettings();

            LoadImageError = null;
            VerifyLoadImageFile(false);
            OnPropertyChanged(() => ImagePath);
            // After startup, a missing image shows its message.
            processingStartup = false;
        }

        /// <summary>
        /// Simplify the settings by removing advanced options.
        /// </summary>
        private void SimplifySettings()
        {
            AutoStart = true;
            // FAT and FAT32 become exFAT. The Old values are set too, so this is not a format
            // change.
            if ((FileSystem == FormatFileSystem.FAT)
                || (FileSystem == FormatFileSystem.FAT32))
                FileSystem = OldFileSystem = FormatFileSystem.exFAT;
            BootSector = OldBootSector = FormatBootSector.Full;

            // Don't cancel load in background -- we don't want any complicated choices
            if (LoadAtStartup) {
                LoadInBackground = LoadInBackgroundSupported;
            }
        }

        /// <summary>
        /// Gets if settings need simplification.
        /// </summary>
        private bool SettingsNeedSimplification => !AutoStart || (FileSystem == FormatFileSystem.FAT) || (FileSystem == FormatFileSystem.FAT32) || (BootSector != FormatBootSector.Full) || ((LoadAtStartup && LoadInBackgroundSupported && !LoadInBackground));

        /// <summary>
        /// Gets or sets if advanced settings are enabled.
        /// </summary>
        [DependsOn(nameof(V42FeaturesVisible), "ApplicationSettings.AdvancedSettingsConfigured",
            "ApplicationSettings.AdvancedSettingsEnabled")]
        public bool AdvancedSettingsEnabled
        {
            get {
                if (!V42FeaturesVisible)
                    return true;

                // With nothing configured, the first read stores a value from
                // SettingsNeedSimplification and marks it configured. A getter can therefore
                // change settings once.
                if (!ApplicationSettings.AdvancedSettingsConfigured) {
                    // By default, set simple mode if not required
                    AdvancedSettingsEnabled = !SettingsNeedSimplification;
                }
                return ApplicationSettings.AdvancedSettingsEnabled;
            }
            set {
                ApplicationSettings.AdvancedSettingsEnabled = value;
                ApplicationSettings.AdvancedSettingsConfigured = true;
                if (!value)
                    SimplifySettings();
            }
		}

		/// <summary>
		/// Gets the BrandedAppName property.
		/// </summary>
        public string BrandedAppName => Branding.BrandedAppName;

        /// <summary>
        /// Gets the event log entries collection
        /// </summary>
        public ReadOnlyCollection<IEventLogEntry> EventLogEntries => EventLogScanner.EventLogEntries;

        /// <summary>
        /// Gets the FormatOptionsEnabled property
        /// </summary>
		[DependsOn(nameof(StartupMode), nameof(LoadAtStartup), nameof(FileSystem), "Volume.FindAndFormatNewDisk")]
        public bool FormatOptionsEnabled {
            get {

                if (V44FeaturesVisible) {
                    // In 4.4, a failed image load also enables the format options.
                    return (StartupMode == StartupMode.CreateNtfs) || (!String.IsNullOrEmpty(LoadImageError)) || (Volume.FindAndFormatNewDisk);
                }
                else {
                    return (FileSystem != FormatFileSystem.Unformatted);
                }
            }
        }

        /// <summary>
        /// Gets the EditDiskLabelEnabled property
        /// </summary>
		[DependsOn(nameof(FormatOptionsEnabled), nameof(SetDiskLabel))]
        public bool EditDiskLabelEnabled => FormatOptionsEnabled && SetDiskLabel;

        /// <summary>
        /// Gets the EditDriveLetterEnabled property
        /// </summary>
		[DependsOn(nameof(FormatOptionsEnabled), nameof(SetDriveLetter))]
        public bool EditDriveLetterEnabled => FormatOptionsEnabled && SetDriveLetter != null;

        /// <summary>
        /// Gets the IsFat16Enabled property
        /// </summary>
		[DependsOn(nameof(FileSystemsSupported), nameof(DiskMegabytes))]
        public bool IsFat16Enabled => IsFileSystemEnabled(FormatFileSystem.FAT);

        /// <summary>
        /// Gets the IsFat32Enabled property
        /// </summary>
		[DependsOn(nameof(FileSystemsSupported), nameof(DiskMegabytes))]
        public bool IsFat32Enabled => IsFileSystemEnabled(FormatFileSystem.FAT32);

        /// <summary>
        /// Gets the IsFatEnabled property
        /// </summary>
		[DependsOn(nameof(FileSystemsSupported), nameof(DiskMegabytes))]
        public bool IsFatEnabled => IsFileSystemEnabled(FormatFileSystem.exFAT);

        /// <summary>
        /// Gets the IsNtfsEnabled property
        /// </summary>
		[DependsOn(nameof(FileSystemsSupported), nameof(DiskMegabytes))]
        public bool IsNtfsEnabled => IsFileSystemEnabled(FormatFileSystem.NTFS);

        private bool IsFileSystemEnabled(FormatFileSystem fileSystem)
        {
            // Enabled only if the file system is supported and the current size is valid for it.
            return FileSystemsSupported.Contains(fileSystem) && FormatFileSystemInfo.FromFormatFileSystem(fileSystem).IsValidMegabytes(DiskMegabytes);
        }

        /// <summary>
        /// Gets the IsLicensed property
        /// </summary>
        public bool IsLicensed => License.IsLicensed;

        /// <summary>
        /// Gets a value indicating whether 4.1 features are currently visible.
        /// </summary>
        public bool V41FeaturesVisible => License.V41FeaturesVisible;

        /// <summary>
        /// Gets a value indicating whether 4.2 features are currently visible.
        /// </summary>
        public bool V42FeaturesVisible => License.V42FeaturesVisible;

        /// <summary>
        /// Gets a value indicating whether 4.4 features are currently visible.
        /// </summary>
        public bool V44FeaturesVisible => License.V44FeaturesVisible;

		/// <summary>
		/// Gets the PhysicalMemoryMegabytes property
		/// </summary>
        public uint PhysicalMemoryMegabytes => Platform.PhysicalMemoryMegabytes;

        /// <summary>
        /// Gets the SaveAtShutdownEnabled property
        /// </summary>
        [DependsOn(nameof(BackgroundUpdate))]
        public bool SaveAtShutdownEnabled => !BackgroundUpdate;

        /// <summary>
        /// Gets the collection of available save modes
        /// </summary>
        private ObservableCollection<SaveMode> SaveModes
		{
			get {
				if (_saveModes == null) {
					_saveModes = new ObservableCollection<SaveMode> { SaveMode.DoNotSave, SaveMode.SaveOnStop, SaveMode.SaveInBackground };
					UpdateSaveModes(_saveModes);
					_saveModes.CollectionChanged += (sender, args) => OnPropertyChanged(() => SaveModesAvailable);
				}

				return _saveModes;
			}
		}

        /// <summary>
        /// Gets the read-only collection of available save modes
        /// </summary>
        public SaveModeCollection SaveModesAvailable => _saveModesAvailable ?? (_saveModesAvailable = new SaveModeCollection(SaveModes));

        /// <summary>
        /// Update the save modes available when the 'BackgroundUpdateSupported' property changes.
        /// </summary>
		[ChangeHandler(nameof(BackgroundUpdateSupported))]
        private void UpdateSaveModes() => UpdateSaveModes(SaveModes);

        /// <summary>
        /// Update the save modes available.
        /// </summary>
        /// <param name="saveModes">Save modes collection to update</param>
		private void UpdateSaveModes(ObservableCollection<SaveMode> saveModes)
        {
            // The background save mode is appended at the end when supported and removed when not.
            if (BackgroundUpdateSupported) {
                if (!saveModes.Contains(SaveMode.SaveInBackground))
                    saveModes.Add(SaveMode.SaveInBackground);
            }
            else {
                saveModes.Remove(SaveMode.SaveInBackground);
            }
        }

        /// <summary>
        /// Gets or sets the StartupMode property
        /// </summary>
		[DependsOn(nameof(FileSystem))]
        public StartupMode StartupMode
        {
            // With 4.4 features, the mode is stored in its own field. Before 4.4, it is derived
            // from LoadAtStartup and then from FileSystem.
            get {
                if (V44FeaturesVisible) {
                    return _startupMode;
                }
                if (LoadAtStartup)
                    return StartupMode.LoadImageFile;

                switch(FileSystem) {
                    case FormatFileSystem.FAT:
                    case FormatFileSystem.FAT32:
                    case FormatFileSystem.exFAT:
                        return StartupMode.CreateFat;
                    case FormatFileSystem.NTFS:
                        return StartupMode.CreateNtfs;
                    default:
                        if (V44FeaturesVisible)
                            return StartupMode.CreateNtfs;
                        else
                            return StartupMode.CreateUnformatted;
                }
            }
            set {
                // Before 4.4, the mode is encoded in LoadAtStartup and FileSystem. Those
                // assignments are what the getter reads back.
                switch (value) {
                    case StartupMode.LoadImageFile:
                        LoadImageError = null;
                        LoadAtStartup = true;
                        LoadInBackground = LoadInBackgroundSupported;
                        // The stored field has no notifying setter, so the 4.4 branches raise the
                        // changes themselves.
                        if (V44FeaturesVisible) {
                            _startupMode = StartupMode.LoadImageFile;
                            OnPropertyChanged(() => StartupMode);
                            OnPropertyChanged(() => LoadAtStartup);
                        }
                        break;

                    case StartupMode.CreateUnformatted:
                        LoadAtStartup = false;
                        FileSystem = FormatFileSystem.Unformatted;
                        break;

                    case StartupMode.CreateFat:
                        LoadAtStartup = false;
                        FileSystem = FormatFileSystem.exFAT;
                        break;

                    case StartupMode.CreateNtfs:
                        // In 4.4, CreateNtfs leaves LoadAtStartup unchanged.
                        if (V44FeaturesVisible) {
                            _startupMode = StartupMode.CreateNtfs;
                            FileSystem = FormatFileSystem.NTFS;
                            OnPropertyChanged(() => StartupMode);
                        }
                        else {
                            FileSystem = FormatFileSystem.NTFS;
                            LoadAtStartup = false;
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(value));
                }
            }
		}

        /// <summary>
        /// Gets the collection of available startup modes
        /// </summary>
        private ObservableCollection<StartupMode> StartupModes
		{
			get {
				if (_startupModes == null) {
                    // The mode list depends on 4.4 visibility at first access only.
                    if (V44FeaturesVisible) {
                        _startupModes = new ObservableCollection<StartupMode> { StartupMode.CreateNtfs, StartupMode.LoadImageFile };

                    }
                    else {
                        _startupModes = new ObservableCollection<StartupMode> { StartupMode.CreateNtfs, StartupMode.CreateFat, StartupMode.CreateUnformatted, StartupMode.LoadImageFile };

                    }
                    UpdateStartupModes(_startupModes);
					_startupModes.CollectionChanged += (sender, args) => OnPropertyChanged(() => StartupModesAvailable);
				}

				return _startupModes;
			}
		}

        /// <summary>
        /// Gets the read-only collection of available startup modes
        /// </summary>
        public StartupModeCollection StartupModesAvailable => _startupModesAvailable ?? (_startupModesAvailable = new StartupModeCollection(StartupModes));

        /// <summary>
        /// Update the startup modes available when the 'FileSystemsSupported' property changes.
        /// </summary>
		[ChangeHandler(nameof(FileSystemsSupported))]
        private void UpdateStartupModes() => UpdateStartupModes(StartupModes);

        /// <summary>
        /// Update the startup modes available.
        /// </summary>
        /// <param name="startupModes">Startup modes collection to update</param>
		private void UpdateStartupModes(ObservableCollection<StartupMode> startupModes)
        {
            // CreateNtfs is kept first in the list, or removed when NTFS is unsupported.
            if (FileSystemsSupported.Contains(FormatFileSystem.NTFS)) {
                if (!startupModes.Contains(StartupMode.CreateNtfs))
                    startupModes.Insert(0, StartupMode.CreateNtfs);
            }
            else {
                startupModes.Remove(StartupMode.CreateNtfs);
            }
        }

		[ChangeHandler(nameof(V41FeaturesVisible), nameof(BackgroundUpdateSupported), nameof(AutoSave))]
		private void UpdateAutosave()
		{
			// With 4.1 features and background update supported, auto-save is converted into
			// background update.
			if (!V41FeaturesVisible || !BackgroundUpdateSupported) {
				return;
			}

			if (AutoSave) {
				BackgroundUpdate = true;
				AutoSave = false;
			}
		}

		[ChangeHandler(nameof(V41FeaturesVisible), nameof(LoadInBackgroundSupported))]
		private void UpdateLoadInBackground()
		{
			// With 4.1 features, load-at-startup always loads in the background when that is
			// supported.
			if (!V41FeaturesVisible || !LoadInBackgroundSupported) {
				return;
			}

			if (LoadAtStartup) {
				LoadInBackground = true;
			}
		}

        /// <summary>
        /// Gets a value indicating whether the status is indeterminate
        /// </summary>
        public bool StatusIsIndeterminate
        {
            get {
                return _statusIsIndeterminate;
            }
            private set {
				if (value.Equals(_statusIsIndeterminate)) {
					return;
				}

                _statusIsIndeterminate = value;
                OnPropertyChanged(() => StatusIsIndeterminate);
            }
        }

        /// <summary>
        /// Gets the StatusProgress property
        /// </summary>
        public double StatusProgress
        {
            get {
                return _statusProgress;
            }
            private set {
                // A negative value means progress is indeterminate. It is stored as 0, so -1 shows
                // an indeterminate bar with a value of 0.
                StatusIsIndeterminate = value < 0d;
                value = Math.Max(0d, value);
                // Changes smaller than 0.01 raise no notification. For example, going from 0.500
                // to 0.505 is ignored.
                if (Math.Abs(value - _statusProgress) < 0.01) {
                    return;
                }

                _statusProgress = value;
                OnPropertyChanged(() => StatusProgress);
            }
        }

        /// <summary>
        /// Gets the StatusText property
        /// </summary>
        public string StatusText
        {
            get {
                return _statusText;
            }
            private set {
                // Any non-empty text restarts the clear timer, even when the text is unchanged.
                // While a task runs, the timer is held indefinitely.
                if (!string.IsNullOrEmpty(value)) {
                    ClearStatusTimer.Change(LongRunningCommandActive ? Timeout.Infinite : DefaultStatusDisplayTime, Timeout.Infinite);
                }

                if (value == _statusText) {
                    return;
                }

                _statusText = value;
                OnPropertyChanged(() => StatusText);
            }
        }

        /// <summary>
        /// TimerCallback for clearing status text
        /// </summary>
        private void ClearStatusTimerExpired()
		{
			// This runs on a thread-pool timer thread, not on the thread that set the text.
			StatusText = string.Empty;
			StatusProgress = 0;
		}

        /// <summary>
        /// Gets or sets the current active background task.
        /// </summary>
        private IProgress BackgroundTaskProgress
        {
            get {
                return _backgroundTaskProgress;
            }
            set {
                if (value == _backgroundTaskProgress) {
                    return;
                }

                // The old task's listener is removed and its removal is announced before the new
                // task is stored.
                RemoveListener(_backgroundTaskProgress, () => BackgroundTaskProgress);

                if (_backgroundTaskProgress != null) {
                    OnBackgroundTasksChanged(_backgroundTaskProgress, false);
                }

                _backgroundTaskProgress = value;

	            AddListener(_backgroundTaskProgress, () => BackgroundTaskProgress);

	            // With no running task, the clear timer is re-armed so the last status text
	            // disappears after 5 seconds.
	            if (value == null) {
		            ClearStatusTimer.Change(DefaultStatusDisplayTime, Timeout.Infinite);
	            }
	            else {
		            OnBackgroundTasksChanged(_backgroundTaskProgress, true);
	            }

	            OnPropertyChanged(() => BackgroundTaskProgress);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the long running command is active.
        /// </summary>
        [DependsOn(nameof(BackgroundTaskProgress))]
        private bool LongRunningCommandActive => BackgroundTaskProgress != null;

        /// <summary>
        /// Gets the memory used by upper addresses in this computer
        /// </summary>
        public uint UpperAddressUsedMegabytes => Platform.UpperAddressUsedMegabytes;

        /// <summary>
        /// Gets the amount of upper memory in this computer
        /// </summary>
        public uint UpperMemoryAvailableMegabytes => Platform.UpperMemoryAvailableMegabytes;

        /// <summary>
        /// Gets the VendorName property.
        /// </summary>
        public string VendorName => Branding.VendorName;

        /// <summary>
        /// Gets or sets the SaveMode property
        /// </summary>
		[DependsOn(nameof(BackgroundUpdate), nameof(AutoSave), nameof(SaveAtShutdown))]
        public SaveMode SaveMode {
			get {
				if (BackgroundUpdate) {
					return SaveMode.SaveInBackground;
				}

				if (SaveAtShutdown) {
					return SaveMode.SaveOnStop;
				}

				return SaveMode.DoNotSave;
			}
			set {
				// The flag suppresses image verification while the three save settings change one
				// by one.
				isSaveModeUpdateInProgress = true;
				using (SuspendPropertyNotifications()) {
					switch (value) {
						case SaveMode.DoNotSave:
							SaveAtShutdown = false;
							BackgroundUpdate = false;
							AutoSave = false;
							break;

						case SaveMode.SaveOnStop:
							SaveAtShutdown = true;
							BackgroundUpdate = false;
							AutoSave = false;
							break;

						// BackgroundUpdate's setter clears save-at-shutdown and auto-save.
						case SaveMode.SaveInBackground:
							BackgroundUpdate = true;
							break;

						default:
							throw new ArgumentOutOfRangeException(nameof(value));
					}
				}
				isSaveModeUpdateInProgress = false;
			}
		}

		/// <summary>
		/// Gets the ConfirmationRequest property
		/// </summary>
		public IInteractionRequest ConfirmationRequest => _confirmationRequest;

		/// <summary>
		/// Browsing is possible only while the image path is enabled.
		/// </summary>
		public ICommand BrowseForImagePath => CommandFor(s => s.BrowseForImagePath, c => c.WithAction(BrowseForImagePathExecute).CanExecute(() => ImagePathEnabled));

        /// <summary>
        /// Event raised when background task status changes.
        /// </summary>
		public event EventHandler<BackgroundTaskEventArgs> BackgroundTasksChanged;

        /// <summary>
        /// Raises the <see cref="BackgroundTasksChanged"/> event
        /// </summary>
        /// <param name="task">Progress object that was added or removed</param>
        /// <param name="added">Indicates the object was added (if <c>true</c>) or removed (if <c>false</c>)</param>
        private void OnBackgroundTasksChanged(IProgress task, bool added)
        {
            // A local copy keeps the check and the call on the same handler list.
            var handler = BackgroundTasksChanged;
            if (handler != null) {
                handler(this, new BackgroundTaskEventArgs(task, added));
            }
		}

		IEnumerable<string> IExtendedErrorInfo.DistinctErrorMessages => base.DistinctErrorMessages;

		/// <summary>
		/// Gets a command to start the driver volume.
		/// </summary>
		public ICommand StartVolume => CommandFor(s => s.StartVolume, c => c.WithAction(StartVolumeExecute).CanExecute(() => StartVolumeCanExecute));

		private bool HaveFormatSettingsChanged() {
            // DiskLabel counts as a change only when a label is being set.
            if ((DiskMegabytes != OldDiskMegabytes) || (DriveLetter != OldDriveLetter) || (FileSystem != OldFileSystem) ||
                (SetDiskLabel != OldSetDiskLabel) || ((SetDiskLabel) && (DiskLabel != OldDiskLabel)) || (BootSector != OldBootSector) ||
                (CreateTempDir != OldCreateTempDir)) {
                    return true;
            }
            return false;
        }

		/// <summary>
		/// Performs a start of the driver volume.
		/// </summary>
		private void StartVolumeExecute()
		{
			if (!StartVolumeCanExecute) {
				return;
			}

			try {
				FileInfo imageFileInfo = new FileInfo(ImagePath);
				if (imageFileInfo.Exists) {
					string loadAndSaveOverwriteMessage = string.Format(
						CultureInfo.InvariantCulture,
						"Do you want the new disk drive to overwrite the contents of the image {0}?", ImagePath);

					// When format settings differ from their Old values, the stronger warning is
					// shown, quoting the old size in MB and the path.
					if (HaveFormatSettingsChanged()) {
						loadAndSaveOverwriteMessage =
							string.Format(
								CultureInfo.InvariantCulture,
								"There is an existing {0} MB disk image saved {1}.  Changing the disk size or other format options could overwrite that image.  All data on the old image could be lost.  Do you want to proceed?", OldDiskMegabytes, ImagePath);
					}

					// The prompt appears only when an existing image could be overwritten. That
					// happens when the format changed or the mode is not load-image. With
					// unchanged settings in load mode, the image is loaded without asking.
					if (HaveFormatSettingsChanged() || StartupMode != StartupMode.LoadImageFile) {
						if (!ApplicationServices.AskQuestion(
							"RAMDisk Image file already exists",
							"WARNING! Existing RAMDisk imagefile contents could be overwritten!\n\n" + loadAndSaveOverwriteMessage)) {

							// If the user declines, every format setting returns to its Old value
							// and nothing is started.
							DiskMegabytes = OldDiskMegabytes;
							DriveLetter = OldDriveLetter;
							FileSystem = OldFileSystem;
							SetDiskLabel = OldSetDiskLabel;
							DiskLabel = OldDiskLabel;
							BootSector = OldBootSector;
							CreateTempDir = OldCreateTempDir;
							return;
						}

						// After the user accepts, load-at-startup is turned off so the driver
						// creates a new disk over the image instead of loading it.
						LoadAtStartup = false;
					}
				}
				else {
					// With no existing image file there is nothing to load, so a new disk is
					// created.
					LoadAtStartup = false;
				}
			}
			catch (Exception ex) {
				var backgroundUpdate = Volume.BackgroundUpdate;
				// This filter is the same as in VerifyLoadImageFile. A sharing violation while
				// background update is on does not stop the start.
				if (((ex.GetType() != typeof(IOException)) || !backgroundUpdate) || !ex.Message.Contains("The process cannot access the file") || !ex.Message.Contains("because it is being used by another process")) {

					Logger.InfoException(string.Format(CultureInfo.InvariantCulture, "Unable to verify image during start{0}", ImagePath), ex);

					LoadImageError = "An error occurred while attempting to open the image file during start.";
					ApplicationServices.ShowMessage("Unable to open image file",
						string.Format(CultureInfo.InvariantCulture, "{1} The error was:\n{0}", ex.Message, LoadImageError));

					if ((ex is IOException) || (ex is UnauthorizedAccessException) || (ex is NotSupportedException)) {
						/* handled, we can continue normally */
					}
					else
						throw;
				}
			}

			// Before 4.4, a new FAT disk has its size clamped into the range FAT allows, for
			// example raised to its minimum size.
			if (!V44FeaturesVisible && (!LoadAtStartup && (FileSystem == FormatFileSystem.FAT))) {
				var info = FormatFileSystemInfo.FromFormatFileSystem(FileSystem);
				if (DiskMegabytes < info.MinMegabytes) {
					DiskMegabytes = info.MinMegabytes;
				}

				if (DiskMegabytes > info.MaxMegabytes) {
					DiskMegabytes = info.MaxMegabytes;
				}
			}

			// Starting is asynchronous. Commands stay disabled until BackgroundTaskUpdate sees
			// completion and clears the task.
			BackgroundTaskProgress = Driver.StartDriver();
			BackgroundTaskProgress.PropertyChanged += BackgroundTaskOnProgress;
		}

		/// <summary>
		/// Gets the StartVolumeCanExecute property.
		/// </summary>
		[DependsOn("Driver.IsStarted", nameof(LongRunningCommandActive), nameof(HasErrors))]
		private bool StartVolumeCanExecute => !LongRunningCommandActive && (!Driver.IsStarted && !HasErrors);

		/// <summary>
		/// Gets the IsStopped property.
		/// </summary>
		[DependsOn("Driver.IsStopped")]
		public bool IsStopped => Driver.IsStopped;

		/// <summary>
		/// Gets a command to stop the driver volume.
		/// </summary>
		public ICommand StopVolume => CommandFor(s => s.StopVolume, c => c.WithAction(StopVolumeExecute).CanExecute(() => StopVolumeCanExecute));

		/// <summary>
		/// Execute callback for <see cref="StopVolume"/>.
		/// </summary>
		private void StopVolumeExecute()
		{
			if (!StopVolumeCanExecute) {
				return;
			}

			BackgroundTaskProgress = Driver.StopDriver();
			BackgroundTaskProgress.PropertyChanged += BackgroundTaskOnProgress;
		}

		/// <summary>
		/// Gets the StopVolumeCanExecute property.
		/// </summary>
		[DependsOn("Driver.IsStopped", nameof(LongRunningCommandActive))]
		private bool StopVolumeCanExecute => !LongRunningCommandActive && !Driver.IsStopped;

		[Flags]
		[PublicAPI]
		private enum ImageFileMetadataFlags : uint
		{
			None = 0,
			/// <summary>
			/// Set in the metadata of an image that was not closed properly. Loading such an image
			/// shows a warning, but the image is still accepted.
			/// </summary>
			Dirty = 1,
		}

        /// <summary>
        /// Sequential layout with Pack 8 places MetadataLength at offset 16 and ImageId at offset
        /// 32. Reordering the fields breaks the detection of existing images.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        private struct ImageFileMetadata
        {
			/// <summary>
			/// Field order and packing must match the on-disk metadata record that ReadStruct
			/// fills. With this layout the record is 48 bytes: marker 16, length 8, generation 4,
			/// flags 4 and id 16.
			/// </summary>
			public readonly Guid FormatMarker;
			public readonly ulong MetadataLength;
			public readonly uint Generation;
			public readonly ImageFileMetadataFlags Flags;
			public readonly Guid ImageId;
        }

        [DependsOn(nameof(ImagePath))]
        private string LoadImageError
        {
            get {
                return _loadImageError;
            }
            set {
                // Null, empty and text are different states. Equal values raise no notification.
                if (value == _loadImageError) {
                    return;
                }

                _loadImageError = value;

                OnPropertyChanged(() => LoadImageError);
            }
        }

        /// <summary>
        /// Verify the load image file.
        /// </summary>
        private void VerifyLoadImageFile(bool bStopInProgress)
        {
            // LoadImageError has three states. Null means not yet verified, empty means verified
            // without error, and text is the error. Setters clear it to null to force a new check.
            // While defaults are being restored, the check runs even when a result is already
            // stored.
            if ((LoadImageError != null) && (!bRestoreDefaults))
                return;

            // Verification is skipped when the volume already reports an ImagePath error, before
            // OnStartup has run, or during a save mode change or a license update. It is also
            // skipped when format settings differ from their Old values and either nothing is
            // loaded at startup or 4.4 features are on.
            if ((!String.IsNullOrEmpty(Volume["ImagePath"])) || (!_started) ||
                (isSaveModeUpdateInProgress) || ((!LoadAtStartup) && (HaveFormatSettingsChanged())) ||
                   (License.IsLicenseUpdateInProgress || ((V44FeaturesVisible) && (LoadAtStartup) && (HaveFormatSettingsChanged()))))
                    return;

            // Take minimal action if it is the same image as the active one
            if (Driver.IsStarted && (Driver.ActiveSettingsAvailable)) {
                // The active driver already saves to this same path, so the image is treated as
                // valid without opening it. The path match ignores case.
                if ((Driver.ActiveSettings.SaveAtShutdown || Driver.ActiveSettings.AutoSave || Driver.ActiveSettings.BackgroundUpdate)
                    && (Driver.ActiveSettings.ImagePath.Equals(ImagePath, StringComparison.OrdinalIgnoreCase))) {
                        Logger.Debug("Load image matches current save image setting");
                        LoadImageError = "";
                        return;
                    }
            }

            // During a 4.4 defaults restore, only the first verification gets past this point.
            // SetToDefaults clears bNotFirstNotification before resetting and sets it again
            // afterwards.
            if (V44FeaturesVisible && (LoadAtStartup) && (bRestoreDefaults)) {
                if (bNotFirstNotification)
                    return;
                bNotFirstNotification = true;
            }

            try {
                // ---verify the file size is large enough---
                FileInfo imageFileInfo = new FileInfo(ImagePath);
                if (!imageFileInfo.Exists) {
                    // This drive check runs before FindAndFormatNewDisk is set below, because the
                    // check resets that flag when only system-drive images are allowed.
                    if (!CheckForNonSystemDriveInImagePath())
                        return;

                    if (!bStopInProgress) {

                        Logger.Debug("Load image does not exist");

                        if (isNonSystemDriveUpdateInProgress)
                            return;

                        if (V44FeaturesVisible) {
                            if ((!processingStartup) && (StartupMode != StartupMode.CreateNtfs)) {
                                // Don't show this warning on startup
                                ApplicationServices.ShowMessage("Image file does not exist", "The image file specified does not exist. A new, blank disk will be created. " + ((V42FeaturesVisible) ? ((AdvancedSettingsEnabled) ? "\n\nTo create a new image file, enable image save and configure the format settings as desired." : "\n\nTo create a new image file, choose a different startup option.") : ""));
                            }
                        }
                        else {
                            if (!processingStartup) {
                                // Don't show this warning on startup
                                ApplicationServices.ShowMessage("Image file does not exist", "The image file specified does not exist. A new, blank disk needs to be created. " + ((V42FeaturesVisible) ? ((AdvancedSettingsEnabled) ? "\n\nTo create a new image file, enable image save and configure the format settings as desired." : "\n\nTo create a new image file, choose a different startup option.") : ""));
                            }
                        }
                        // A missing image is not an error. It switches the volume to formatting a
                        // new disk, and the empty string marks the path as verified.
                        Volume.FindAndFormatNewDisk = true;
                        LoadImageError = "";

                    }
                    return;
                }

                if (!CheckForNonSystemDriveInImagePath())
                    return;

                // In 4.4 create-NTFS mode the image is a save target, so its existing contents are
                // not checked.
                if (V44FeaturesVisible && StartupMode == StartupMode.CreateNtfs)
                    return;

                // The multiplication is done in long so that a minimum above 4095 MB does not
                // overflow uint.
                long imageMinimumLength = MinDiskMegabytes * (long)BytesPerMegabyte;
                // Some versions of Windows 7 refresh directory cache entries lazily, so check and see if the file grew
                imageFileInfo.Refresh();
                if (imageFileInfo.Length < imageMinimumLength) {
                    Logger.Debug("Load image too small {0} < {1}", imageFileInfo.Length, imageMinimumLength);
                    LoadImageError = "The selected load image file is smaller than the minimum disk size.";
                    ApplicationServices.ShowMessage("Image file too small", LoadImageError);
                    return;
                }

                // ---check if it is an old format image or a new format image---
                bool oldFormatImage;
                // The stream is disposed in the finally block on every path, including the early
                // returns inside the scan.
                FileStream fileStream = File.OpenRead(ImagePath);
                try {
                    // Whole megabytes in the file, snapped to a valid disk size, give the first
                    // candidate image length. For example, a file of 1,073,741,888 bytes is 1024
                    // MB plus 64 bytes. If 1024 is a valid size, the candidate is 1,073,741,824
                    // bytes and the 64 trailing bytes are checked as metadata.
                    long imageLength = Volume.RoundToDiskMegabytesIncrement((uint)(fileStream.Length / BytesPerMegabyte)) * (long)BytesPerMegabyte;

                    // true if the file length is exactly a valid disk size
                    oldFormatImage = imageLength == fileStream.Length;

                    using (Logger.Performance("Scanning for metadata")) {
                        // Each pass reads a metadata record at the candidate length. On a miss,
                        // the candidate drops to the valid size just below it. The scan stops once
                        // the candidate falls under the minimum disk length.
                        while (imageLength >= imageMinimumLength) {
                            fileStream.Seek(imageLength, SeekOrigin.Begin);
                            var metadata = StreamUtilities.ReadStruct<ImageFileMetadata>(fileStream);
                            // A record counts only if its marker matches and its stated length
                            // plus the candidate length is exactly the file length. The comparison
                            // against long.MaxValue keeps the cast and the sum from overflowing.
                            if ((metadata.FormatMarker == ImageFileFormat2)
                                && (metadata.MetadataLength < (ulong)(long.MaxValue - imageLength))
                                && ((long)metadata.MetadataLength + imageLength == fileStream.Length)) {
                                Logger.Debug(
                                    "Found valid metadata at offset {0}, file ID {1}, generation {2}, flags {3}, metadata length {4}",
                                    imageLength, metadata.ImageId, metadata.Generation, metadata.Flags, metadata.MetadataLength);

                                // The size limit is computed in ulong so that MaxDiskMegabytes
                                // times a megabyte cannot wrap around in 32-bit arithmetic.
                                if (imageLength > (long)(MaxDiskMegabytes * (ulong)BytesPerMegabyte)) {
                                    Logger.Debug("Load image too large {0} > {1}", imageLength, MaxDiskMegabytes * BytesPerMegabyte);

                                    LoadImageError = "The selected load image file is larger than the maximum disk size.";
                                    ApplicationServices.ShowMessage("Image File Too Large", LoadImageError);
                                    return;
                                }

                                if (metadata.Flags.HasFlag(ImageFileMetadataFlags.Dirty))
                                    ApplicationServices.ShowMessage("Image file is dirty", "The selected image file was not closed properly the last time it was saved. Some data may have been lost.");

                                // The disk size is taken from the image and also written to the
                                // Old value, so loading an image never counts as a format change.
                                DiskMegabytes = OldDiskMegabytes = (uint)(imageLength / BytesPerMegabyte);
                                LoadImageError = "";
                                return;
                            }

                            // step down to the next smaller valid disk size
                            imageLength = Volume.RoundToDiskMegabytesIncrement((uint)(imageLength / BytesPerMegabyte) - 1u) * (long)BytesPerMegabyte;
                        }

                        // No metadata was found. An oversize file is rejected first. Otherwise a
                        // file whose length is exactly a valid disk size is accepted as an
                        // old-format image with no metadata.
                        if (fileStream.Length > (long)(MaxDiskMegabytes * (ulong)BytesPerMegabyte)) {
                            Logger.Debug("Load image too large {0} > {1}", fileStream.Length, MaxDiskMegabytes * BytesPerMegabyte);
                            LoadImageError = "The selected load image file is larger than the maximum disk size.";
                            ApplicationServices.ShowMessage("Image File Too Large", LoadImageError);
                        }
                        else if (oldFormatImage) {
                            Logger.Debug("Valid old format load image ({0} bytes)", fileStream.Length);

                            // if the image is of the old format.
                            DiskMegabytes = OldDiskMegabytes = (uint)(fileStream.Length / BytesPerMegabyte);
                            LoadImageError = "";
                        }
                        else {
                            Logger.Debug("Load image invalid ({0} bytes)", fileStream.Length);
                            LoadImageError = "The selected load image file does not appear to be a RAMDisk image file.";
                            ApplicationServices.ShowMessage("Invalid file format", LoadImageError);
                        }
                    }
                }
                finally {
                    fileStream.Dispose();
                }
            }
            catch (Exception ex) {
                var backgroundUpdate = Volume.BackgroundUpdate;
                // Only an exact IOException, not a subclass, whose message contains both
                // sharing-violation phrases, and only while background update is on, is ignored
                // silently. The match depends on the exception's message text.
                if (((ex.GetType() != typeof(IOException)) || (!backgroundUpdate)) || (!ex.Message.Contains("The process cannot access the file") || (!ex.Message.Contains("because it is being used by another process")))) {
                    Logger.InfoException(string.Format(CultureInfo.InvariantCulture, "Unable to verify load image {0}", ImagePath), ex);

                    LoadImageError = "An error occurred while attempting to open the load image file.";
                    ApplicationServices.ShowMessage("Unable to open image file",
                        string.Format(CultureInfo.InvariantCulture, "{1} The error was:\n{0}", ex.Message, LoadImageError));

                    // IOException subclasses, access errors and unsupported paths are reported
                    // through LoadImageError and then absorbed. Any other exception type is
                    // rethrown after the message is shown.
                    if ((ex is IOException) || (ex is UnauthorizedAccessException) || (ex is NotSupportedException)) {
                        /* handled, we can continue normally */
                    }
                    else
                        throw;
                }
            }
        }

        /// <summary>
        /// Check that the image file is on the system drive unless images on other drives are allowed
        /// </summary>
		private bool CheckForNonSystemDriveInImagePath()
        {
            // When other drives are not allowed, the image path must share its drive with
            // SystemDrive. A relative path is first resolved against the current directory.
            if (!(NonSystemDriveImages)) {
                Volume.FindAndFormatNewDisk = false;

                string systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                string imagePathDrive = Path.GetPathRoot(Path.GetFullPath(ImagePath));
                if ((systemDrive != null) && (imagePathDrive != null)) {
                    // The first two characters are compared, for example "C:" from "C:\" and from
                    // "C:". A UNC root starts with two backslashes, so it never matches a drive.
                    imagePathDrive = imagePathDrive.Substring(0, 2);
                    systemDrive = systemDrive.Substring(0, 2);

                    if (!imagePathDrive.ToLower().Equals(systemDrive.ToLower())) {
                        Logger.Debug("System Drive is {0} whereas image file is on Drive {1}", systemDrive, imagePathDrive);
                        LoadImageError = "The selected load image file is not located in a path on the SystemDrive.";
                        ApplicationServices.ShowMessage("Image file location invalid", LoadImageError);
                        return false;
                    }

                }
            }
            else{
                // When images on other drives are allowed, any stored error is replaced with the
                // verified-empty state.
                LoadImageError = "";
            }
            return true;
        }
    }
}
