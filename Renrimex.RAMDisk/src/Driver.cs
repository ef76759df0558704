/*
 * Manages the lifecycle of a RAM disk driver for a settings UI. It loads and saves volume,
 * driver-start and timeout settings, installs and starts the driver device, waits for the disk
 * image to load, saves images on demand, and stops and removes the device. The public start, stop,
 * save-image and refresh calls each pass an execute method to BackgroundOperation.Start, together
 * with a completion method that turns the result into progress text and user messages. A
 * one-second timer polls the service controller. The ServiceStatus setter moves the resulting
 * IsStarted and IsStopped changes onto the thread that constructed the object, and an IsStarted
 * change in turn reloads the active settings. Three SavedVolumeSettings snapshots (defaults, last
 * saved, active) are compared with DefaultVolume to derive the modified, refresh, restart and
 * match flags.
 */
namespace Renrimex.RAMDisk
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.ComponentModel.Composition;
  using System.Diagnostics;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Linq.Expressions;
  using System.ServiceProcess;
  using System.Text.RegularExpressions;
  using System.Threading;
  using System.Threading.Tasks;

  using Renrimex.ObjectModel;
  using Renrimex.RAMDisk.Interfaces;
  using Renrimex.RAMDisk.Interfaces.Annotations;
  using Renrimex.RAMDisk.Interfaces.Infrastructure;
  using Renrimex.RAMDisk.Interfaces.Models;
  using Renrimex.Utilities;

  /// <summary>
  /// Exported through MEF as the IDriver implementation; composition uses the constructor marked
  /// ImportingConstructor below.
  /// </summary>
  [Export(typeof(IDriver))]
  internal sealed class Driver : DataModelBase<Driver>, IDriver
  {
    /// <summary>
    /// Outcome of the start sequence; StartDriver and StartDriverService return it, and
    /// StartDriverCompletion maps each value to a status message and a dialog.
    /// </summary>
    private enum DriverStartResult
    {
      Timeout,
      RebootRequiredForRemoval,
      RebootRequiredForInstall,
      InstallError,
      NotAccessible,
      IoctlError,
      LoadImageFailed,
      Started,
      ExtractDriverFilesFailed,
      SaveImageFailed,
      SettingsRefreshFailed,
    }

    /// <summary>
    /// Outcome of a device removal; StartDriverService also uses it for its initial removal, and
    /// StopDriverService turns Stopped into StopTimeout when the service still is not reported
    /// stopped after the wait.
    /// </summary>
    private enum DriverStopResult
    {
      Failed,
      RebootRequired,
      Stopped,
      StopTimeout,
    }

    /// <summary>
    /// Builds the registry-backed repository and a new Volume from the same application services,
    /// then defers to the full constructor.
    /// </summary>
    [ImportingConstructor]
    public Driver([NotNull] IApplicationServices applicationServices)
      : this(applicationServices, new RegistryDriverSettingsRepo(applicationServices), new Volume(applicationServices))
    {
    }

    /// <summary>
    /// Takes the settings repository and volume explicitly instead of building them; the order of
    /// the steps below matters because later steps read state set by earlier ones.
    /// </summary>
    public Driver([NotNull] IApplicationServices applicationServices, [NotNull] IDriverSettingsRepo driverSettingsRepo, [NotNull] IVolume defaultVolume)
    {
      this._applicationServices = applicationServices;
      this.Logger = applicationServices.LogManager.GetLogger(this.GetType());
      this.Logger.Debug("Initializing new Driver object");
      this._thread = Thread.CurrentThread;
      // TaskScheduler.FromCurrentSynchronizationContext throws InvalidOperationException when the
      // current thread has no synchronization context, so construction must happen on a thread
      // that has one; work started through _taskFactory runs back on that context.
      this._taskFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
      this._controller = applicationServices.DriverController;
      this.DefaultVolume = defaultVolume;
      this.DriverSettingsRepo = driverSettingsRepo;
      this.ServiceController = applicationServices.GetServiceController(applicationServices.Platform.PlatformName);
      // Taken before LoadSettings, so it holds DefaultVolume's values as the volume was
      // constructed; SettingsMatchDefaults compares against it.
      this._defaultSettings = new SavedVolumeSettings(this.DefaultVolume);
      this.Logger.Debug("Loading settings");
      this.LoadSettings();
      // Taken after LoadSettings, so right after construction the volume matches this snapshot and
      // SettingsModified sees no volume change.
      this._lastSavedSettings = new SavedVolumeSettings(this.DefaultVolume);
      // ActiveSettings must exist before UpdateServiceStatus, because a change of IsStarted calls
      // RefreshActiveSettings, which loads into or resets _activeSettings.
      this.ActiveSettings = new SavedVolumeSettings(this.DefaultVolume) { DefaultSettings = this._lastSavedSettings };
      // An exception from this first status read is rethrown and aborts construction; later reads
      // happen on the timer, whose callback swallows them.
      this.UpdateServiceStatus();
      // Needed explicitly because the IsStarted setter only refreshes on a change, and a service
      // that is not running leaves IsStarted at its initial false.
      this.RefreshActiveSettings();
      // System.Threading.Timer with due time 0 and a 1000 ms period fires at once and then every
      // second on thread-pool threads, which is why the ServiceStatus setter hands its updates to
      // _taskFactory.
      this._timer = new Timer(
        _ =>
          {
            try
            {
              this.UpdateServiceStatus();
            }
            catch (Exception)
            {
              // logged by UpdateServiceStatus; the next tick tries again
            }
          },
        null,
        0,
        TimerIntervalMilliseconds);
      // accept the same values from startup that we would have loaded from settings above
      this.ManuallySetTimeout = this.ApplicationSettings.ManuallySetTimeout;
      this.TimeoutSeconds = this.ApplicationSettings.TimeoutSeconds;
      this.Logger.Debug("Initialization complete");
    }

    /// <summary>
    /// Disposes the timer and the two readonly snapshots only once, guarded by _disposed; the base
    /// class is called on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && !this._disposed)
      {
        this._timer.Dispose();
        this._defaultSettings.Dispose();
        this._lastSavedSettings.Dispose();
        this._disposed = true;
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Write-only; the timer, StartDriverService and StopDriver write it, and equal values return
    /// early, so IsStarted and IsStopped are only recomputed when the status actually changes.
    /// </summary>
    private ServiceStatus ServiceStatus
    {
      set
      {
        if (value == this._serviceStatus)
        {
          return;
        }

        this.Logger.Debug("ServiceStatus = {0}", value);
        this._serviceStatus = value;
        Action doUpdate = () =>
          {
            // NotDetected also counts as stopped; statuses such as Installing or Removing leave
            // both flags false.
            this.IsStarted = this._serviceStatus == ServiceStatus.Running;
            this.IsStopped = (this._serviceStatus == ServiceStatus.Stopped) || (this._serviceStatus == ServiceStatus.NotDetected);
          };
        // On the constructing thread the flags update at once; from the timer or a background
        // operation they are queued to that thread's context, so they can lag the status until
        // that context runs them.
        if (this._thread.Equals(Thread.CurrentThread))
        {
          doUpdate();
        }
        else
        {
          this._taskFactory.StartNew(doUpdate);
        }
      }
    }

    /// <summary>
    /// Pushes the controller's current status through the setter; exceptions are logged and
    /// rethrown so the caller decides whether to continue.
    /// </summary>
    private void UpdateServiceStatus()
    {
      try
      {
        this.ServiceStatus = this.ServiceController.Status;
      }
      catch (Exception exception)
      {
        this.Logger.InfoException("Unhandled exception updating service status", exception);
        throw;
      }
    }

    /// <summary>
    /// A stopped driver resets the active snapshot to defaults; a started one whose repository
    /// cannot load keeps the snapshot but marks it unavailable; otherwise the snapshot is loaded.
    /// Only KeyNotFoundException from Load is absorbed, and any other exception reaches the caller,
    /// including the IsStarted setter.
    /// </summary>
    private void RefreshActiveSettings()
    {
      if (!this.IsStarted)
      {
        this.ActiveSettings.SetToDefaults();
        this.ActiveSettingsAvailable = false;

        return;
      }

      if (!this.ActiveSettingsRepo.CanLoad)
      {
        this.ActiveSettingsAvailable = false;

        return;
      }

      try
      {
        this.ActiveSettingsRepo.Load(this._activeSettings);
        this.ActiveSettingsAvailable = true;
      }
      catch (KeyNotFoundException exception)
      {
        this.Logger.InfoException("Unable to load active settings", exception);
        this.ActiveSettingsAvailable = false;
      }
    }

    private bool _activeSettingsAvailable = false;

    /// <summary>
    /// Notifies only on an actual change; SaveRequiresRefresh and SaveRequiresRestart read it.
    /// </summary>
    public bool ActiveSettingsAvailable
    {
      get
      {
        return this._activeSettingsAvailable;
      }

      private set
      {
        if (value.Equals(this._activeSettingsAvailable))
        {
          return;
        }

        this._activeSettingsAvailable = value;
        this.OnPropertyChanged(() => this.ActiveSettingsAvailable);
      }
    }

    /// <summary>
    /// The setter moves the change listener from the old snapshot to the new one before notifying;
    /// the value is stored through an as-cast, so anything that is not a SavedVolumeSettings is
    /// stored as null.
    /// </summary>
    public IVolumeSettings ActiveSettings
    {
      get
      {
        return this._activeSettings;
      }

      private set
      {
        if (object.Equals(value, this._activeSettings))
        {
          return;
        }

        this.RemoveListener<IVolumeSettings>(this._activeSettings, () => this.ActiveSettings);
        this._activeSettings = value as SavedVolumeSettings;
        this.AddListener<IVolumeSettings>(this._activeSettings, () => this.ActiveSettings);
        this.OnPropertyChanged(() => this.ActiveSettings);
      }
    }

    private IVolume _defaultVolume = null;

    /// <summary>
    /// The volume the UI edits and that every save and start reads; each assignment moves the
    /// listener from the old volume to the new one.
    /// </summary>
    public IVolume DefaultVolume
    {
      get
      {
        return this._defaultVolume;
      }

      private set
      {
        if (object.Equals(value, this._defaultVolume))
        {
          return;
        }

        this.RemoveListener(this.DefaultVolume, () => this.DefaultVolume);
        this._defaultVolume = value;
        this.AddListener(this.DefaultVolume, () => this.DefaultVolume);
        this.OnPropertyChanged(() => this.DefaultVolume);
      }
    }

    private bool _manuallySetTimeout = false;

    /// <summary>
    /// When false, StartDriverService uses DefaultTimeoutSeconds instead of TimeoutSeconds; the
    /// empty DependsOn list with ExplicitDependenciesOnly declares no inputs for this stored value.
    /// </summary>
    [DependsOn(new string[] { }, ExplicitDependenciesOnly = true)]
    public bool ManuallySetTimeout
    {
      get
      {
        return this._manuallySetTimeout;
      }

      set
      {
        if (value.Equals(this._manuallySetTimeout))
        {
          return;
        }

        this._manuallySetTimeout = value;
        this.OnPropertyChanged(() => this.ManuallySetTimeout);
      }
    }

    private uint _timeoutSeconds = 0;

    /// <summary>
    /// Seconds to wait for the driver to open and for image loading to make progress; read only
    /// while ManuallySetTimeout is true.
    /// </summary>
    [DependsOn(new string[] { }, ExplicitDependenciesOnly = true)]
    public uint TimeoutSeconds
    {
      get
      {
        return this._timeoutSeconds;
      }

      set
      {
        if (value == this._timeoutSeconds)
        {
          return;
        }

        this._timeoutSeconds = value;
        this.OnPropertyChanged(() => this.TimeoutSeconds);
      }
    }

    /// <summary>
    /// Returns null when TimeoutSeconds lies between 30 and 1800 inclusive, and otherwise a
    /// message; for example, 20 yields "Timeout must be between 30 and 1800 seconds".
    /// </summary>
    [ValidationDependsOn(new[] { "MinTimeoutSeconds", "MaxTimeoutSeconds" })]
    [Pure]
    private string TimeoutSeconds_Validate()
    {
      if ((this.TimeoutSeconds < this.MinTimeoutSeconds) || (this.TimeoutSeconds > this.MaxTimeoutSeconds))
      {
        return string.Format(
          CultureInfo.InvariantCulture,
          "Timeout must be between {0} and {1} seconds",
          this.MinTimeoutSeconds,
          this.MaxTimeoutSeconds);
      }

      return null;
    }

    /// <summary>
    /// Fixed bounds for the validation above; DefaultTimeoutSeconds of 60 lies inside them.
    /// </summary>
    public uint MinTimeoutSeconds => 30;

    public uint MaxTimeoutSeconds => 1800;

    /// <summary>
    /// Implements INotifyPropertyChanged with empty add and remove accessors, so handlers are
    /// discarded and no notification is ever raised.
    /// </summary>
    private class DoNotRaisePropertyChanged : INotifyPropertyChanged
    {
      public event PropertyChangedEventHandler PropertyChanged
      {
        add
        {
        }

        remove
        {
        }
      }
    }

    /// <summary>
    /// Carries only the start type handed to DriverSettingsRepo.Save; it is set once in the
    /// constructor, so there is nothing to notify.
    /// </summary>
    private class DriverSettings : DoNotRaisePropertyChanged, IDriverSettings
    {
      public DriverSettings(DriverStartType startType)
      {
        this.StartType = startType;
      }

      public DriverStartType StartType { get; private set; }
    }

    private IDriverSettingsRepo DriverSettingsRepo { get; set; }

    /// <summary>
    /// Both volume repositories come from DriverSettingsRepo; this one holds the saved settings,
    /// while ActiveSettingsRepo is only loaded from while IsStarted is true.
    /// </summary>
    private IVolumeSettingsRepo VolumeSettingsRepo
    {
      get
      {
        return this.DriverSettingsRepo.DefaultVolumeRepo;
      }
    }

    private IVolumeSettingsRepo ActiveSettingsRepo
    {
      get
      {
        return this.DriverSettingsRepo.DefaultActiveRepo;
      }
    }

    private IServiceController ServiceController { get; set; }

    private IPlatformDetails PlatformDetails
    {
      get
      {
        return this._applicationServices.Platform;
      }
    }

    private IApplicationSettings ApplicationSettings
    {
      get
      {
        return this._applicationServices.ApplicationSettings;
      }
    }

    /// <summary>
    /// A change calls RefreshActiveSettings before notifying, so listeners see ActiveSettings and
    /// ActiveSettingsAvailable already updated for the new state.
    /// </summary>
    public bool IsStarted
    {
      get
      {
        return this._isStarted;
      }

      private set
      {
        if (value.Equals(this._isStarted))
        {
          return;
        }

        this._isStarted = value;
        this.RefreshActiveSettings();
        this.OnPropertyChanged(() => this.IsStarted);
      }
    }

    private bool _isStopped = false;

    /// <summary>
    /// Polled by StopDriverService while it waits for removal; it is not the negation of IsStarted,
    /// since both are false in transitional statuses.
    /// </summary>
    public bool IsStopped
    {
      get
      {
        return this._isStopped;
      }

      private set
      {
        if (value.Equals(this._isStopped))
        {
          return;
        }

        this._isStopped = value;
        this.OnPropertyChanged(() => this.IsStopped);
      }
    }

    /// <summary>
    /// Asks the driver in the background to reload its stored settings; the completion reports the
    /// outcome and then reloads ActiveSettings.
    /// </summary>
    public IProgress RefreshDriverSettings()
    {
      return BackgroundOperation.Start<DriverTaskStatus>(
        (progress, logger) =>
        {
          return this.RefreshDriverSettingsExecute(progress);
        },
        this.RefreshDriverSettingsCompletion,
        this.Logger);
    }

    private DriverTaskStatus RefreshDriverSettingsExecute(IReportProgress progress)
    {
      DriverTaskStatus result;
      using (this.Logger.Performance("RefreshDriverSettings"))
      {
        progress.ReportProgress(-1, "Activating settings...");
        // ReloadSettings returning false is reported as ControlError, which the completion answers
        // with a hint to restart the driver.
        result = this._controller.ReloadSettings() ? DriverTaskStatus.Done : DriverTaskStatus.ControlError;
      }

      return result;
    }

    private void RefreshDriverSettingsCompletion(IReportProgress progress, Task<DriverTaskStatus> task)
    {
      string errorCaption = this.BrandedAppName + " settings update failed";
      try
      {
        // Result rethrows a failure of the execute step wrapped in AggregateException; the catch
        // below logs it, flushes the log, shows a message and rethrows.
        DriverTaskStatus result = task.Result;
        var statusMessage = DriverTaskStatusString(result, "Settings activated");

        if (result == DriverTaskStatus.Done)
        {
          progress.ReportProgress(1.0, statusMessage, alwaysSkipWait: true);
        }
        else
        {
          progress.ReportProgress(statusMessage, alwaysSkipWait: true);
        }

        // ControlError gets its own advice; other failures quote the mapped status text, so
        // DeviceIoError gives: Settings update failed. The error was "Driver communication error".
        if (result == DriverTaskStatus.ControlError)
        {
          this.Logger.Info("RefreshDriverSettings failed with status {0}", result);
          this._applicationServices.ShowMessage(
            errorCaption,
            "Unable to activate the new settings.\n\n" + "It may be necessary to restart the driver.");
        }
        else if (result != DriverTaskStatus.Done)
        {
          this.Logger.Info("RefreshDriverSettings failed with status {0}", result);
          this._applicationServices.ShowMessage(
            errorCaption,
            string.Format(
              CultureInfo.InvariantCulture,
              "Settings update failed. The error was \"{0}\".",
              statusMessage));
        }
        else
        {
          this.Logger.Debug("RefreshDriverSettings complete");
        }
      }
      catch (Exception exception)
      {
        this.Logger.ErrorException("RefreshDriverSettings failed", exception);
        this._applicationServices.LogManager.Flush();
        this._applicationServices.ShowMessage(errorCaption, "Unexpected error while refreshing settings.");
        throw;
      }

      // Reached only when no exception was thrown, so the active snapshot is reloaded after every
      // reported outcome, whether it failed or not.
      this.RefreshActiveSettings();
    }

    public IProgress SaveImageNow(string saveLocation)
    {
      return BackgroundOperation.Start<DriverTaskStatus>(
        (progress, logger) =>
        {
          return this.SaveImageNowExecute(progress, saveLocation);
        },
        this.SaveImageNowCompletion,
        this.Logger);
    }

    /// <summary>
    /// Maps each listed status to user text and substitutes the caller's completion text for Done;
    /// an unlisted status throws ArgumentOutOfRangeException, which the completion methods' catch
    /// blocks handle as an unexpected error.
    /// </summary>
    private static string DriverTaskStatusString(DriverTaskStatus status, string completeString = "Operation complete")
    {
      switch (status)
      {
        case DriverTaskStatus.Busy:
          return "Driver busy";
        case DriverTaskStatus.ControlError:
          return "Driver control error";
        case DriverTaskStatus.DriverOpenError:
          return "Unable to open driver";
        case DriverTaskStatus.DeviceIoError:
          return "Driver communication error";
        case DriverTaskStatus.NotTested:
          return "Unable to start operation";
        case DriverTaskStatus.Done:
          return completeString;
        case DriverTaskStatus.Timeout:
          return "Driver task busy";
        case DriverTaskStatus.UnderlyingError:
          return "Operation failed";
        default:
          throw new ArgumentOutOfRangeException("status");
      }
    }

    private void SaveImageNowCompletion(IReportProgress progress, Task<DriverTaskStatus> task)
    {
      string errorCaption = this.BrandedAppName + " image save failed";
      try
      {
        DriverTaskStatus result = task.Result;
        var statusMessage = DriverTaskStatusString(result, "Save image complete");

        if (result == DriverTaskStatus.Done)
        {
          progress.ReportProgress(1.0, statusMessage, alwaysSkipWait: true);
        }
        else
        {
          progress.ReportProgress(statusMessage, alwaysSkipWait: true);
        }

        // UnderlyingError gets advice about disk space and network drives; other failures quote
        // the mapped status text.
        if (result == DriverTaskStatus.UnderlyingError)
        {
          this.Logger.Info("SaveImageNow failed with status {0}", result);
          this._applicationServices.ShowMessage(
          errorCaption,
          "The disk image save failed.\n\n" + "The most likely causes are insufficient disk space for the image file, or attempting to save the image to a network drive.");
        }
        else if (result != DriverTaskStatus.Done)
        {
          this.Logger.Info("SaveImageNow failed with status {0}", result);
          this._applicationServices.ShowMessage(
            errorCaption,
            string.Format(
              CultureInfo.InvariantCulture,
              "The disk image save failed. The error was \"{0}\".",
              statusMessage));
        }
        else
        {
          this.Logger.Debug("SaveImageNow complete");
        }
      }
      catch (Exception exception)
      {
        this.Logger.ErrorException("SaveImageNow failed", exception);
        this._applicationServices.LogManager.Flush();
        this._applicationServices.ShowMessage(errorCaption, "Unexpected error while saving image.");
        throw;
      }
    }

    /// <summary>
    /// Refuses to save when the driver is not known to be started and returns NotTested ("Unable to
    /// start operation") without touching the controller.
    /// </summary>
    private DriverTaskStatus SaveImageNowExecute(IReportProgress progress, string saveLocation)
    {
      if (!this.IsStarted)
      {
        progress.ReportProgress(0, "Driver not started", alwaysSkipWait: true);
        return DriverTaskStatus.NotTested;
      }

      return this.SaveImageNowExecuteUnchecked(progress, saveLocation);
    }

    /// <summary>
    /// Issues the save request, then refreshes and polls the Save task until it leaves Busy; there
    /// is no time limit, so the result is whatever status the task settles on. StartDriver calls
    /// this directly because IsStarted may still be false there while the status update is queued.
    /// </summary>
    private DriverTaskStatus SaveImageNowExecuteUnchecked(IReportProgress progress, string saveLocation)
    {
      DriverTaskStatus result;
      using (this.Logger.Performance("SaveImageNow"))
      {
        progress.ReportProgress(0, "Saving disk image...");
        this._controller.SaveDiskImage(saveLocation);
        // Refreshes before the first read so that the loop sees the task state after the request.
        this._controller.Refresh();

        while (this._controller.Save.Status == DriverTaskStatus.Busy)
        {
          progress.ReportProgress(this._controller.Save.Progress);
          progress.WaitUntilReportIsDue();
          this._controller.Refresh();
        }

        result = this._controller.Save.Status;
      }

      return result;
    }

    /// <summary>
    /// Resets the volume and both timeout fields together inside one SuspendPropertyNotifications
    /// scope; none of these resets are saved until a save method runs.
    /// </summary>
    public void SetToDefaults()
    {
      using (this.SuspendPropertyNotifications())
      {
        this.DefaultVolume.SetToDefaults();
        this.ManuallySetTimeout = false;
        this.TimeoutSeconds = DefaultTimeoutSeconds;
      }
    }

    public IProgress StartDriver()
    {
      return BackgroundOperation.Start<DriverStartResult>(this.StartDriver, this.StartDriverCompletion, this.Logger);
    }

    /// <summary>
    /// Runs on the background operation and returns the start outcome; besides starting the driver,
    /// it may create a new image and persists the resulting start type and settings.
    /// </summary>
    private DriverStartResult StartDriver(IReportProgress progress, IFormalLogger logger)
    {
      using (this.Logger.Performance("Starting driver"))
      {
        // A new image needs the V42 flag and the volume's request; a new disk also needs the
        // Unformatted file system, and the V44 flag cancels the Disk Management step.
        bool creatingNewImage = this._applicationServices.License.V42FeaturesVisible && this.DefaultVolume.CreatingNewDiskImage;

        bool creatingNewDisk = this._applicationServices.License.V42FeaturesVisible && this.DefaultVolume.CreatingNewDisk &&
                               (this.DefaultVolume.FileSystem == FormatFileSystem.Unformatted);

        if (this._applicationServices.License.V44FeaturesVisible)
        {
          creatingNewDisk = false;
        }

        // Snapshot of the requested settings taken before start. It may be altered below for the
        // first launch, and it is later compared with DefaultVolume to decide whether the real
        // settings must be written and reloaded.
        var originalSettings = new SavedVolumeSettings(this.DefaultVolume);
        if (!this.ExtractDriverFiles())
        {
          return DriverStartResult.ExtractDriverFilesFailed;
        }

        // While a new image is created, the driver starts with background update and autosave off
        // and save at shutdown on; the volume keeps its own values for after the first save.
        if (creatingNewImage)
        {
          originalSettings.BackgroundUpdate = false;
          originalSettings.AutoSave = false;
          originalSettings.SaveAtShutdown = true;
        }

        var startResult = this.StartDriverService(progress, originalSettings);

        if (this._applicationServices.License.V44FeaturesVisible)
        {
          // Queued to the constructing thread through _taskFactory and not awaited, so the
          // assignment may land after the code below has run.
          this._taskFactory.StartNew(() => this.DefaultVolume.LoadAtStartup = true);
        }

        if (startResult == DriverStartResult.Started)
        {
          if (creatingNewDisk)
          {
            this._applicationServices.OpenDiskManagement();
            // Blocks this background thread on the message queued to the UI context, so the
            // initial image is saved only after the user closes it.
            this._taskFactory.StartNew(
              () =>
              {
                this._applicationServices.ShowMessage(
                  "Initialize the disk",
                  string.Format(
                    CultureInfo.InvariantCulture,
                    "Now opening the Disk Management tool. Use it to create the desired filesystems on the new {0}.{1}",
                    this._applicationServices.Branding.AppName,
                    creatingNewImage ? "\n\nWhen finished, close this dialog to save the initial image file." : string.Empty));
              }).Wait();
          }

          if (creatingNewImage)
          {
            // Uses the unchecked save because IsStarted may not yet reflect the running service
            // here.
            var saveResult = this.SaveImageNowExecuteUnchecked(progress, this.DefaultVolume.ImagePath);
            if (saveResult != DriverTaskStatus.Done)
            {
              this.Logger.Info("Image creation initial save failed with status {0}", saveResult);
              return DriverStartResult.SaveImageFailed;
            }
          }

          // Equal snapshots mean the stored volume settings already match, so only the start type
          // is rewritten. Otherwise everything is saved and the driver is asked to reload; for
          // example, a new image requested with AutoSave on differs in AutoSave and takes the
          // reload path.
          if (originalSettings.SameSettings(this.DefaultVolume))
          {
            this.SaveDriverSettings(this.DefaultVolume, isStarted: true);
            startResult = DriverStartResult.Started;
          }
          else
          {
            this.SaveAllSettings(this.DefaultVolume, isStarted: true);
            startResult = this.RefreshDriverSettingsExecute(progress) == DriverTaskStatus.Done ? DriverStartResult.Started : DriverStartResult.SettingsRefreshFailed;
          }
        }
        else if (creatingNewImage || (startResult != DriverStartResult.LoadImageFailed) && (startResult != DriverStartResult.NotAccessible) && (startResult != DriverStartResult.Timeout))
        {
          this.StopDriverService(progress);

          this.SaveAllSettings(this.DefaultVolume, isStarted: false);
        }
        else
        {
          this.SaveDriverSettings(this.DefaultVolume, isStarted: true);
        }

        return startResult;
      }
    }

    /// <summary>
    /// Removes any existing device instances, saves settings with Manual start and installs the
    /// device from the platform INF. It then polls the controller in three phases: until the device
    /// can be opened, until the load task leaves NotTested, and while loading keeps making
    /// progress.
    /// </summary>
    private DriverStartResult StartDriverService(IReportProgress progress, IVolumeSettings settings)
    {
      // A worker left over from an earlier format is ended before the device is touched again.
      if (this._workerThreadToRemoveError != null)
      {
        this._workerThreadToRemoveError.EndWorker();
        this._workerThreadToRemoveError = null;
      }

      // this call shouldn't be necessary, but if the service was removed then the status should reflect that between the timeout calls
      this.ServiceStatus = ServiceStatus.Installing;

      progress.ReportProgress(-1, "Clearing device list...");

      DriverStopResult removeResult;
      try
      {
        // RemoveDevice returning true means a reboot is needed; that result and a
        // DeviceControlException both end the start with RebootRequiredForRemoval.
        removeResult = DevCon.RemoveDevice(new Regex(@"^ROOT\\RENRIMEX_RAMDISK_DEVICES\\"), this.PlatformDetails.Is64Bit) ? DriverStopResult.RebootRequired : DriverStopResult.Stopped;
        this.Logger.Info("RemoveDevice returned {0}", removeResult);
      }
      catch (DeviceControlException exception)
      {
        this.Logger.ErrorException("Failed to stop driver", exception);
        removeResult = DriverStopResult.Failed;
      }

      if (removeResult != DriverStopResult.Stopped)
      {
        this.Logger.Info("Reboot required for removal");
        return DriverStartResult.RebootRequiredForRemoval;
      }

      progress.ReportProgress(-1, "Saving settings...");
      // Manual start type while installing; the finally below rewrites it to Never on every exit
      // from the install block, including the reboot and error returns, and StartDriver writes the
      // final start type afterwards.
      this.SaveAllSettings(settings, DriverStartType.Manual);
      try
      {
        progress.ReportProgress(-1, "Installing driver...");

        var infFilePath = EmbeddedResources.GetInfFilePath(this.PlatformDetails);
        // InstallDevice returning true means a reboot is needed before the driver can run.
        if (DevCon.InstallDevice(@"*renrimex\" + this.PlatformDetails.PlatformName, infFilePath))
        {
          this.Logger.Info("Reboot required for install");
          return DriverStartResult.RebootRequiredForInstall;
        }
      }
      catch (DeviceControlException exception)
      {
        this.Logger.ErrorException("Driver installation failed", exception);
        return DriverStartResult.InstallError;
      }
      finally
      {
        this.SaveDriverSettings(settings, DriverStartType.Never);
      }

      progress.ReportProgress(-1, "Verifying driver start");

      // Seconds times 1000 ms: the default gives 60 * 1000 = 60000 ms, and the largest valid
      // manual value gives 1800 * 1000 = 1800000 ms.
      var timeoutMilliseconds = (uint)((this.ManuallySetTimeout ? (int)this.TimeoutSeconds : DefaultTimeoutSeconds) * TimerIntervalMilliseconds);

      var stopWatch = new Stopwatch();
      stopWatch.Start();

      this._controller.Refresh();
      // Phase one: DriverOpenError means the device cannot be opened yet, and it is retried until
      // the timeout.
      while (this._controller.Status == DriverTaskStatus.DriverOpenError)
      {
        if (stopWatch.ElapsedMilliseconds > timeoutMilliseconds)
        {
          this.Logger.Info("Unable to open driver after {0} ms", stopWatch.ElapsedMilliseconds);
          return DriverStartResult.NotAccessible;
        }

        progress.WaitUntilReportIsDue();
        this._controller.Refresh();
      }

      // ControlError after opening is reported as an incompatible driver and is not retried.
      if (this._controller.Status == DriverTaskStatus.ControlError)
      {
        this.Logger.Info("IOCTL Failed");
        return DriverStartResult.IoctlError;
      }

      progress.ReportProgress(-1, "Waiting for driver to initialize");

      stopWatch.Restart();

      // Phase two: the load task has up to 5000 ms to leave NotTested, whatever the configured
      // timeout.
      while (this._controller.Load.Status == DriverTaskStatus.NotTested)
      {
        if (stopWatch.ElapsedMilliseconds > StartIdleWaitMilliseconds)
        {
          this.Logger.Info("Load task still idle after {0} ms", stopWatch.ElapsedMilliseconds);
          return DriverStartResult.Timeout;
        }

        progress.WaitUntilReportIsDue();
        this._controller.Refresh();
      }

      stopWatch.Restart();

      var lastProgress = 0.0;
      // Phase three: the stopwatch restarts whenever progress rises, so the timeout limits a stall
      // rather than the whole load. With 60000 ms, a load that advances every 10 s continues,
      // while one stuck for over 60 s leaves the loop still Busy and returns Timeout.
      while ((this._controller.Load.Status == DriverTaskStatus.Busy) && (stopWatch.ElapsedMilliseconds < timeoutMilliseconds))
      {
        if (this._controller.Load.Progress > lastProgress)
        {
          progress.ReportProgress(this._controller.Load.Progress, "Loading disk image file...");
          lastProgress = this._controller.Load.Progress;
          stopWatch.Restart();

          // With background loading, the first rise in progress is enough to report Started and
          // leave the rest of the load to the driver.
          if (this.DefaultVolume.LoadInBackground)
          {
            this.Logger.Info("Load in background active");
            progress.ReportProgress("Loading disk image file will continue in the background");
            return DriverStartResult.Started;
          }
        }

        progress.WaitUntilReportIsDue();
        this._controller.Refresh();
      }

      switch (this._controller.Load.Status)
      {
        case DriverTaskStatus.Busy:
        case DriverTaskStatus.NotTested:
        case DriverTaskStatus.Timeout:
          this.Logger.Info("Load status {0}, returning {1}", this._controller.Load.Status, DriverStartResult.Timeout);
          return DriverStartResult.Timeout;

        case DriverTaskStatus.ControlError:
        case DriverTaskStatus.DriverOpenError:
        case DriverTaskStatus.DeviceIoError:
          this.Logger.Info("Load status {0}, returning {1}", this._controller.Load.Status, DriverStartResult.NotAccessible);
          return DriverStartResult.NotAccessible;

        case DriverTaskStatus.Done:
          this.Logger.Info("Load status {0}, returning {1}", this._controller.Load.Status, DriverStartResult.Started);

          // With the V44 flag, the new disk is found and formatted when requested or when the
          // image is not loaded at startup. The error worker runs around the format call and stays
          // in _workerThreadToRemoveError until the next start or stop ends it.
          if (this._applicationServices.License.V44FeaturesVisible)
          {
            if ((this.DefaultVolume.FindAndFormatNewDisk) || (!this.DefaultVolume.LoadAtStartup))
            {
              this._workerThreadToRemoveError = new BackgroundWorkerForError();
              this._workerThreadToRemoveError.StartMessageElimination();

              var formatted = SystemUtilities.FindRAMDiskAndFormat(
                this.DefaultVolume.DiskLabel,
                this.DefaultVolume.DriveLetter,
                this.PlatformDetails.DeviceName,
                this.DefaultVolume.CreateTempDir);

              this._workerThreadToRemoveError.EndMessageEliminationInFewSeconds();

              if (formatted)
              {
                // When background update is off or unsupported, LoadAtStartup is set on the UI
                // context, and after a 5000 ms pause a separate background save of the fresh image
                // starts; that save is not awaited and reports through its own completion.
                if ((!this.DefaultVolume.BackgroundUpdate) || (!this.DefaultVolume.BackgroundUpdateSupported))
                {
                  this._taskFactory.StartNew(() => this.DefaultVolume.LoadAtStartup = true);

                  Thread.Sleep(StartIdleWaitMilliseconds);

                  this.SaveImageNow(this.DefaultVolume.ImagePath);

                  this._taskFactory.StartNew(() => this.DefaultVolume.FindAndFormatNewDisk = false);
                }
              }
            }
          }

          return DriverStartResult.Started;

        case DriverTaskStatus.UnderlyingError:
          this.Logger.Info("Load status {0}, returning {1}", this._controller.Load.Status, DriverStartResult.LoadImageFailed);
          return DriverStartResult.LoadImageFailed;

        default:
          // Any status not listed above is logged as an error and treated as inaccessible.
          this.Logger.Error("Unexpected Load task status {0}", this._controller.Load.Status);
          return DriverStartResult.NotAccessible;
      }
    }

    /// <summary>
    /// Extracts only when verification finds files missing; an IOException returns false so that
    /// start reports ExtractDriverFilesFailed, while any other exception is logged, flushed and
    /// rethrown.
    /// </summary>
    public bool ExtractDriverFiles()
    {
      try
      {
        if (!EmbeddedResources.VerifyFilesPresent(this.PlatformDetails))
        {
          this.Logger.Info("Driver files missing, attempting to extract");
          EmbeddedResources.ExtractResourceFiles(this.PlatformDetails);
        }
      }
      catch (IOException exception)
      {
        this.Logger.ErrorException("Unable to extract driver files", exception);
        this._applicationServices.LogManager.Flush();
        return false;
      }
      catch (Exception exception)
      {
        this.Logger.ErrorException("Unable to extract driver files", exception);
        this._applicationServices.LogManager.Flush();
        throw;
      }

      return true;
    }

    /// <summary>
    /// Turns the start outcome into progress text, persists extra settings after a new image,
    /// records or rolls back the Old* volume fields, and shows the failure dialog.
    /// </summary>
    private void StartDriverCompletion(IReportProgress progress, Task<DriverStartResult> task)
    {
      DriverStartResult result;

      try
      {
        // An exception from the start task is offered to the user; declining rethrows it, and
        // accepting continues as InstallError.
        result = task.Result;
      }
      catch (Exception exception)
      {
        this.Logger.ErrorException("Driver start failed", exception);
        if (!this._applicationServices.AskQuestion(
          "Unable to start the driver",
          string.Format(
            CultureInfo.InvariantCulture,
            "An unexpected error occured while starting the driver. The error message was {0}. {1} may be able to continue.\n\nIgnore the error?",
            exception.Message,
            this.BrandedAppName)))
        {
          throw;
        }

        result = DriverStartResult.InstallError;
      }

      this.Logger.Info("Driver start result: {0}", result);
      this.Logger.Info("Driver status: {0}", this._controller.Status);

      string statusMessage;
      double? progressValue = null;
      switch (result)
      {
        case DriverStartResult.RebootRequiredForRemoval:
          statusMessage = "A reboot is required to uninstall the previous driver version";
          break;

        case DriverStartResult.RebootRequiredForInstall:
          statusMessage = "A reboot is required to complete the driver installation";
          break;

        case DriverStartResult.InstallError:
          statusMessage = "An error occurred while installing the driver";
          break;

        case DriverStartResult.Started:
          statusMessage = this.BrandedAppName + " driver started successfully";
          progressValue = 1.0;
          break;

        case DriverStartResult.NotAccessible:
          statusMessage = "Unable to communicate with driver";
          break;

        case DriverStartResult.IoctlError:
          statusMessage = "Incompatible driver version";
          break;

        case DriverStartResult.LoadImageFailed:
          statusMessage = "Error loading image file";
          break;

        case DriverStartResult.Timeout:
          statusMessage = "Timeout waiting for load to complete";
          break;

        case DriverStartResult.ExtractDriverFilesFailed:
          statusMessage = "Unable to extract driver files";
          break;

        case DriverStartResult.SaveImageFailed:
          statusMessage = "Error saving image file";
          break;

        case DriverStartResult.SettingsRefreshFailed:
          statusMessage = "Error applying settings";
          break;

        default:
          throw new ArgumentOutOfRangeException("task");
      }
      if (progressValue.HasValue)
      {
        progress.ReportProgress(progressValue.Value, statusMessage, alwaysSkipWait: true);
      }
      else
      {
        progress.ReportProgress(statusMessage, alwaysSkipWait: true);
      }

      bool success = true;
      // SettingsRefreshFailed still leaves a running driver with a created image, so both outcomes
      // mark the image to load at startup and save with isStarted true.
      if ((result == DriverStartResult.Started) || (result == DriverStartResult.SettingsRefreshFailed))
      {
        if ((this._applicationServices.License.V42FeaturesVisible) && (this.DefaultVolume.CreatingNewDiskImage))
        {
          this.DefaultVolume.LoadAtStartup = true;
          this.SaveAllSettings(this.DefaultVolume, isStarted: true);
        }
      }


      switch (result)
      {

        // On success the current values become the Old* fallback that a later failed start
        // restores.
        case DriverStartResult.Started:
          this.RefreshActiveSettings();
          this.DefaultVolume.OldDiskMegabytes = this.DefaultVolume.DiskMegabytes;
          this.DefaultVolume.OldBootSector = this.DefaultVolume.BootSector;
          this.DefaultVolume.OldCreateTempDir = this.DefaultVolume.CreateTempDir;
          this.DefaultVolume.OldDiskLabel = this.DefaultVolume.DiskLabel;
          this.DefaultVolume.OldDriveLetter = this.DefaultVolume.DriveLetter;
          this.DefaultVolume.OldSetDiskLabel = this.DefaultVolume.SetDiskLabel;
          this.DefaultVolume.OldFileSystem = this.DefaultVolume.FileSystem;

          break;

        // Each failure case extends the status text and jumps to the shared rollback case; success
        // stays true unless a case sets it false, and that only changes the dialog wording.
        case DriverStartResult.Timeout:
          statusMessage =
            string.Format(
              CultureInfo.InvariantCulture,
              "{0}.\n\nThere may be a problem with the disk containing the load image. {1} cannot load from a network drive.\n\nThe disk size may be too large. Close other applications or reduce the disk size and try again",
              statusMessage,
              this.BrandedAppName);
          goto case DriverStartResult.RebootRequiredForRemoval;

        case DriverStartResult.LoadImageFailed:
          success = false;
          statusMessage =
            string.Format(
              CultureInfo.InvariantCulture,
              "{0}.\n\nThere may be a problem with the disk containing the load image. {1} cannot load from a network drive.\n\nThe disk size may be too large. Close other applications or reduce the disk size and try again.\n\n{2} will continue unformatted",
              statusMessage,
              this.BrandedAppName,
              this.AppName);
          goto case DriverStartResult.RebootRequiredForRemoval;

        case DriverStartResult.IoctlError:
          // For example, IoctlError yields a dialog titled "Unable to start" plus the branded
          // name, whose text reads "Unable to start the ... driver." followed by "Incompatible
          // driver version." and this installation hint.
          statusMessage += ".\n\nThere may be a problem with the installation. If you recently upgraded a reboot may be required to update the driver";
          goto case DriverStartResult.RebootRequiredForRemoval;

        case DriverStartResult.NotAccessible:
          statusMessage += ".\n\nThe disk size may be too large. Close other applications or reduce the disk size and try again";
          goto case DriverStartResult.RebootRequiredForRemoval;

        case DriverStartResult.InstallError:
          statusMessage += ".\n\nYou may need to reboot";
          goto case DriverStartResult.RebootRequiredForRemoval;

        case DriverStartResult.ExtractDriverFilesFailed:
          statusMessage += ".\n\nThe installation directory is not writable or the installation may be corrupted";
          goto case DriverStartResult.RebootRequiredForRemoval;

        case DriverStartResult.SaveImageFailed:
          // Names the root of the image path and the disk size as the space needed; for example,
          // an image on drive D with a 512 MB disk asks for at least 512 MB on "D:\".
          success = false;
          statusMessage =
            string.Format(
              CultureInfo.InvariantCulture,
              "{0}.\n\nThere may be a problem with the disk containing the save image. {1} cannot save to a network drive.\n\nEnsure the {2} drive has at least {3} MB of free space and try again",
              statusMessage,
              this.BrandedAppName,
              Path.GetPathRoot(this.DefaultVolume.ImagePath),
              this.DefaultVolume.DiskMegabytes);
          goto case DriverStartResult.RebootRequiredForRemoval;

        case DriverStartResult.SettingsRefreshFailed:
          // Names the save mode that may be inactive: AutoSave when the volume has it set,
          // Background Update otherwise.
          success = false;
          statusMessage =
            string.Format(
              CultureInfo.InvariantCulture,
              "{0}.\n\nThe image file was created but {1} may not be active. Try saving settings again, or stop and re-start the driver",
              statusMessage,
              this.DefaultVolume.AutoSave ? "AutoSave" : "Background Update");
          goto case DriverStartResult.RebootRequiredForRemoval;
        // Shared failure tail: every volume property recorded at the last successful start is
        // restored, then one dialog shows the collected text.
        case DriverStartResult.RebootRequiredForRemoval:
        case DriverStartResult.RebootRequiredForInstall:
          this.DefaultVolume.DiskMegabytes = this.DefaultVolume.OldDiskMegabytes;
          this.DefaultVolume.BootSector = this.DefaultVolume.OldBootSector;
          this.DefaultVolume.CreateTempDir = this.DefaultVolume.OldCreateTempDir;
          this.DefaultVolume.DiskLabel = this.DefaultVolume.OldDiskLabel;
          this.DefaultVolume.DriveLetter = this.DefaultVolume.OldDriveLetter;
          this.DefaultVolume.SetDiskLabel = this.DefaultVolume.OldSetDiskLabel;
          this.DefaultVolume.FileSystem = this.DefaultVolume.OldFileSystem;
          var errorString = success ? "Unable to start" : "Error while starting";
          this._applicationServices.ShowMessage(
            String.Format(CultureInfo.InvariantCulture, "{0} {1}", errorString, this.BrandedAppName),
            string.Format(
              CultureInfo.InvariantCulture,
              "{0} the {1} driver.\n\n{2}.\n\nThe Event Log may contain additional information.",
              errorString,
              this.BrandedAppName,
              statusMessage));
          break;
        default:
          throw new ArgumentOutOfRangeException("task");
      }
    }

    private string BrandedAppName
    {
      get
      {
        return this._applicationServices.Branding.BrandedAppName;
      }
    }

    private string AppName
    {
      get
      {
        return this._applicationServices.Branding.AppName;
      }
    }

    public IProgress StopDriver()
    {
      return BackgroundOperation.Start<DriverStopResult>(this.StopDriver, this.StopDriverCompletion, this.Logger);
    }

    /// <summary>
    /// Runs on the background operation: it marks the service as Removing, lets any load finish,
    /// lets the driver save on exit, takes the disk offline and then removes the device.
    /// </summary>
    private DriverStopResult StopDriver(IReportProgress progress, IFormalLogger logger)
    {
      using (this.Logger.Performance("Stopping driver"))
      {
        this.ServiceStatus = ServiceStatus.Removing;

        this.Logger.Info("Updating settings");
        // Start type Never is written first, so the driver is not set to start again even if the
        // rest of the stop fails.
        this.SaveDriverSettings(this.DefaultVolume, startMode: DriverStartType.Never);

        this._controller.Refresh();
        // Waits without a time limit for a running load to finish before asking the driver to save
        // on exit.
        while (this._controller.Load.Status == DriverTaskStatus.Busy)
        {
          progress.ReportProgress(this._controller.Load.Progress, "Loading disk image...");
          progress.WaitUntilReportIsDue();
          this._controller.Refresh();
        }

        progress.ReportProgress(-1, "Stopping the RAMDisk device");
        using (this.Logger.Performance("SaveImage before shutdown"))
        {
          // PrepareToExit returning true means an exit save was started, and its progress is
          // polled until SaveOnExit leaves Busy.
          if (this._controller.PrepareToExit())
          {
            progress.ReportProgress("Saving disk image...");
            this._controller.Refresh();

            while (this._controller.SaveOnExit.Status == DriverTaskStatus.Busy)
            {
              progress.ReportProgress(this._controller.SaveOnExit.Progress);
              progress.WaitUntilReportIsDue();
              this._controller.Refresh();
            }

            this.Logger.Info("Driver status {0}", this._controller.Status);

            progress.ReportProgress(-1, "Stopping the RAMDisk device");
          }
        }

        // Taking the disk offline is best effort: any exception is ignored, and the 200 ms pause
        // comes before device removal.
        try
        {
          // DIY stop
          SystemUtilities.FindRAMDiskAndTakeItOffline(this.PlatformDetails.DeviceName);

          Thread.Sleep(200);
        }
        catch (Exception)
        {
        }

        return this.StopDriverService(progress);
      }
    }

    /// <summary>
    /// Removes the device, waits for the service to report stopped, deletes the driver file and
    /// returns the combined outcome.
    /// </summary>
    private DriverStopResult StopDriverService(IReportProgress progress)
    {
      if (this._workerThreadToRemoveError != null)
      {
        this._workerThreadToRemoveError.EndWorker();
        this._workerThreadToRemoveError = null;
      }

      DriverStopResult result = DriverStopResult.Failed;
      // The result starts as Failed and stays so if every attempt throws; only platform id "XP"
      // gets a second attempt, after a one-second pause, and every other platform stops after the
      // first.
      for (var tries = 0; tries < 2; tries++)
      {
        try
        {
          result = DevCon.RemoveDevice(new Regex(@"^ROOT\\RENRIMEX_RAMDISK_DEVICES\\"), this.PlatformDetails.Is64Bit) ? DriverStopResult.RebootRequired : DriverStopResult.Stopped;
          this.Logger.Info("RemoveDevice returned {0}", result);
        }
        catch (DeviceControlException exception)
        {
          this.Logger.ErrorException("Failed to stop driver", exception);
        }

        if (this.PlatformDetails.PlatformId != "XP")
        {
          break;
        }

        // XP may need a second attempt
        Thread.Sleep(TimerIntervalMilliseconds);
      }

      var stopWatch = new Stopwatch();
      stopWatch.Start();

      // The wait below only reads IsStopped, which changes through the timer's status polls queued
      // to the constructing thread, so the loop depends on that thread running them.
      this.UpdateServiceStatus();

      while (!this.IsStopped && (stopWatch.ElapsedMilliseconds < StopDriverWaitMilliseconds))
      {
        // Reports the elapsed share of the 33000 ms limit; for example, 16500 ms gives 0.5.
        progress.ReportProgress(stopWatch.ElapsedMilliseconds / (double)StopDriverWaitMilliseconds);
        progress.WaitUntilReportIsDue();
      }

      this.Logger.Info("Deleting driver file");
      // The driver file is deleted whatever the removal result.
      this._controller.DeleteDriverFile();

      // A removal that succeeded but whose service is still not stopped after the wait becomes
      // StopTimeout; RebootRequired and Failed are kept.
      if ((result == DriverStopResult.Stopped) && !this.IsStopped)
      {
        result = DriverStopResult.StopTimeout;
      }

      this.Logger.Info("Stop driver returning {0}", result);

      return result;
    }

    private void StopDriverCompletion(IReportProgress progress, Task<DriverStopResult> task)
    {
      DriverStopResult result;

      try
      {
        // An exception from the stop task is offered to the user; declining rethrows it, and
        // accepting continues as Failed.
        result = task.Result;
      }
      catch (Exception exception)
      {
        this.Logger.ErrorException("Driver start failed", exception);
        if (!this._applicationServices.AskQuestion(
          "Unable to stop the driver",
          string.Format(
            CultureInfo.InvariantCulture,
            "An unexpected error occured while stopping the driver. The error message was {0}. {1} may be able to continue.\n\nIgnore the error?",
            exception.Message,
            this.BrandedAppName)))
        {
          throw;
        }

        result = DriverStopResult.Failed;
      }

      string statusMessage;
      // Progress ends at 1.0 for every outcome except Failed, which reports 0.0.
      var progressValue = 1.0;
      switch (result)
      {
        case DriverStopResult.Failed:
          statusMessage = "Failed to stop driver";
          progressValue = 0.0;
          break;

        case DriverStopResult.StopTimeout:
          statusMessage = "Timeout waiting for driver to stop";
          break;

        case DriverStopResult.RebootRequired:
          statusMessage = "Reboot required to stop driver";
          break;

        case DriverStopResult.Stopped:
          statusMessage = "Driver stopped";
          break;

        default:
          throw new ArgumentOutOfRangeException("task");
      }

      progress.ReportProgress(progressValue, statusMessage, alwaysSkipWait: true);

      // After a clean stop, warns when neither TMP nor TEMP names an existing directory. Unset or
      // empty variables are skipped, so TEMP pointing at a missing directory with TMP unset
      // triggers the warning.
      if (result == DriverStopResult.Stopped)
      {
        var vars = new[] { "TMP", "TEMP" };

        if (
          !vars.Select(Environment.GetEnvironmentVariable)
            .Where(s => !string.IsNullOrEmpty(s))
            .Select(s => new DirectoryInfo(s))
            .Any(info => info.Exists))
        {
          this._applicationServices.ShowMessage(
            "Temporary directory variables invalid",
            "The directories pointed to by the TEMP and/or TMP environment variables are invalid." +
            "This may be because you had set these variables to the RAMDisk and the RAMDisk is stopped. Many Windows functions and programs require a valid temporary directory. Please correct these environment variables.");
        }
      }
      else
      {
        this._applicationServices.ShowMessage(
            "Unable to stop driver",
            "The RAMDisk driver could not be stopped. A reboot may be required.");
      }
    }

    /// <summary>
    /// The timer period, also used as the milliseconds-per-second factor in the start timeout and
    /// as the pause before the second removal attempt.
    /// </summary>
    private const int TimerIntervalMilliseconds = 1000;
    /// <summary>
    /// Limit for the load task to leave NotTested, and also the pause before the post-format save.
    /// </summary>
    private const int StartIdleWaitMilliseconds = 5000;
    /// <summary>
    /// Longest wait for IsStopped after device removal.
    /// </summary>
    private const int StopDriverWaitMilliseconds = 33000;
    /// <summary>
    /// Used when ManuallySetTimeout is false, and by SetToDefaults and SettingsMatchDefaults.
    /// </summary>
    private const int DefaultTimeoutSeconds = 60;
    private readonly TaskFactory _taskFactory;
    /// <summary>
    /// The constructing thread; ServiceStatus applies flag updates directly only when running on
    /// it.
    /// </summary>
    private readonly Thread _thread;
    private bool _isStarted;
    private readonly SavedVolumeSettings _defaultSettings;
    private readonly SavedVolumeSettings _lastSavedSettings;
    private SavedVolumeSettings _activeSettings;
    private ServiceStatus _serviceStatus;
    /// <summary>
    /// Kept in a field so that the polling timer stays referenced until Dispose.
    /// </summary>
    [UsedImplicitly]
    private readonly Timer _timer;
    private readonly IDriverController _controller;
    private readonly IApplicationServices _applicationServices;
    private bool _disposed;
    /// <summary>
    /// Created after a format during start, and ended by the next StartDriverService or
    /// StopDriverService.
    /// </summary>
    private BackgroundWorkerForError _workerThreadToRemoveError;

    /// <summary>
    /// True when the volume differs from the last saved snapshot or either timeout value differs
    /// from the application settings; SaveAllSettings clears it by updating all three.
    /// </summary>
    [DependsOn(new[] { "DefaultVolume", "DefaultVolume.*", "ManuallySetTimeout", "ApplicationSettings.ManuallySetTimeout", "TimeoutSeconds", "ApplicationSettings.TimeoutSeconds", "ApplicationSettings" })]
    public bool SettingsModified
    {
      get
      {
        return
          (!this._lastSavedSettings.SameSettings(this.DefaultVolume)) ||
          (this.ManuallySetTimeout != this.ApplicationSettings.ManuallySetTimeout) ||
          (this.TimeoutSeconds != this.ApplicationSettings.TimeoutSeconds)
          ;
      }
    }

    /// <summary>
    /// False unless the driver is started and its active settings are loaded; in that case the
    /// active snapshot decides whether the edited volume needs only a reload.
    /// </summary>
    [DependsOn(new[] { "DefaultVolume", "DefaultVolume.*", "ActiveSettings", "ActiveSettings.*", "IsStarted", "ActiveSettingsAvailable" })]
    public bool SaveRequiresRefresh
    {
      get
      {
        return this.IsStarted && this.ActiveSettingsAvailable && this._activeSettings.NeedRefresh(this.DefaultVolume);
      }
    }

    /// <summary>
    /// True when started and the active settings could not be loaded, since nothing can then be
    /// compared, or when the active snapshot reports that a restart is needed.
    /// </summary>
    [DependsOn(new[] { "DefaultVolume", "DefaultVolume.*", "ActiveSettings", "ActiveSettings.*", "IsStarted", "ActiveSettingsAvailable" })]
    public bool SaveRequiresRestart
    {
      get
      {
        return this.IsStarted && (!this.ActiveSettingsAvailable || this._activeSettings.NeedRestart(this.DefaultVolume));
      }
    }

    /// <summary>
    /// Compares with the active snapshot even when it is unavailable or has been reset to defaults
    /// because the driver is stopped.
    /// </summary>
    [DependsOn(new[] { "DefaultVolume", "DefaultVolume.*", "ActiveSettings", "ActiveSettings.*" })]
    public bool SettingsMatchActive
    {
      get
      {
        return this._activeSettings.SameSettings(this.DefaultVolume);
      }

    }

    /// <summary>
    /// For example, ManuallySetTimeout false, TimeoutSeconds 60 and a volume equal to the snapshot
    /// taken before loading gives true; a manual timeout alone makes it false.
    /// </summary>
    [DependsOn(new[] { "DefaultVolume", "DefaultVolume.*", "ManuallySetTimeout", "TimeoutSeconds" })]
    public bool SettingsMatchDefaults
    {
      get
      {
        return !this.ManuallySetTimeout && (this.TimeoutSeconds == DefaultTimeoutSeconds) &&
               this._defaultSettings.SameSettings(this.DefaultVolume);
      }
    }

    /// <summary>
    /// Loads saved values into the volume; the constructor runs it before taking the saved
    /// snapshot.
    /// </summary>
    private void LoadSettings()
    {
      this.VolumeSettingsRepo.Load(this.DefaultVolume);
    }

    /// <summary>
    /// Copies a snapshot into the existing volume, so edited values change in place and the
    /// DefaultVolume object stays the same.
    /// </summary>
    public void RevertToActive()
    {
      this._activeSettings.CopyTo(this.DefaultVolume);
    }

    public void RevertToSaved()
    {
      this._lastSavedSettings.CopyTo(this.DefaultVolume);
    }

    /// <summary>
    /// An explicit startMode wins. Otherwise, not started or AutoStart off gives Never,
    /// LoadAtStartup gives Auto, and anything else gives Boot; for example, started with AutoStart
    /// on and LoadAtStartup off gives Boot.
    /// </summary>
    private void SaveDriverSettings(IVolumeSettings settings, DriverStartType? startMode = null, bool? isStarted = null)
    {
      DriverStartType startType;
      if (startMode != null)
      {
        startType = startMode.Value;
      }
      else if (!(isStarted ?? this.IsStarted))
      {
        startType = DriverStartType.Never;
      }
      else if (!settings.AutoStart)
      {
        startType = DriverStartType.Never;
      }
      else if (settings.LoadAtStartup)
      {
        startType = DriverStartType.Auto;
      }
      else
      {
        startType = DriverStartType.Boot;
      }

      this.DriverSettingsRepo.Save(new DriverSettings(startType));
    }

    /// <summary>
    /// Writes the start type, then the volume settings, then refreshes the saved snapshot and the
    /// application timeout values, which together leave SettingsModified false for these values.
    /// </summary>
    private void SaveAllSettings(IVolumeSettings settings, DriverStartType? startMode = null, bool? isStarted = null)
    {
      this.SaveDriverSettings(settings, startMode, isStarted);
      this.VolumeSettingsRepo.Save(settings);
      this._lastSavedSettings.CopyFrom(settings);

      this.ApplicationSettings.ManuallySetTimeout = this.ManuallySetTimeout;
      this.ApplicationSettings.TimeoutSeconds = this.TimeoutSeconds;
    }

    /// <summary>
    /// With no start mode or state passed, the start type follows the current IsStarted and the
    /// volume's flags.
    /// </summary>
    public void SaveSettings()
    {
      this.SaveAllSettings(this.DefaultVolume);
    }

    /// <summary>
    /// The IDataErrorInfo indexer delegates to the base class's ColumnError, and Error is always
    /// empty, so errors are reported per property only.
    /// </summary>
    string System.ComponentModel.IDataErrorInfo.this[string columnName]
    {
      get
      {
        return this.ColumnError(columnName);
      }
    }

    string System.ComponentModel.IDataErrorInfo.Error
    {
      get
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Forwards the base class's distinct error messages through the explicit interface member.
    /// </summary>
    IEnumerable<string> IExtendedErrorInfo.DistinctErrorMessages
    {
      get
      {
        return this.DistinctErrorMessages;
      }
    }
  }
}
