/*
 * Contract for controlling a RAM disk driver: starting and stopping it, refreshing its settings,
 * saving its memory image now, and editing settings that can be compared with the active, saved
 * and default values. StartDriver, StopDriver, RefreshDriverSettings and SaveImageNow return an
 * IProgress for tracking the work. Errors are reported through IExtendedErrorInfo and
 * IDataErrorInfo, and changes through INotifyPropertyChanged.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System;
    using System.ComponentModel;
    using Renrimex.RAMDisk.Interfaces.Infrastructure;

    public interface IDriver : INotifyPropertyChanged, IExtendedErrorInfo, IDataErrorInfo, IDisposable
    {
        IVolumeSettings ActiveSettings { get; }

        bool ActiveSettingsAvailable { get; }

        IVolume DefaultVolume { get; }

        bool IsStarted { get; }

        bool IsStopped { get; }

        bool ManuallySetTimeout { get; set; }

        uint MaxTimeoutSeconds { get; }

        uint MinTimeoutSeconds { get; }

        bool SaveRequiresRefresh { get; }

        bool SaveRequiresRestart { get; }

        bool SettingsModified { get; }

        bool SettingsMatchActive { get; }

        bool SettingsMatchDefaults { get; }

        uint TimeoutSeconds { get; set; }

        IProgress RefreshDriverSettings();

        void RevertToActive();

        void RevertToSaved();

        void SaveSettings();

        IProgress SaveImageNow(string saveLocation);

        void SetToDefaults();

        IProgress StartDriver();

        IProgress StopDriver();

        bool ExtractDriverFiles();
    }
}
