namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    /// <summary>
    ///     Represents the control channel to the RAMDisk driver.
    /// </summary>
    public interface IDriverController
    {
        DriverTaskStatus Status { get; }

        /// <summary>
        /// Load, Save and SaveOnExit each report their own status and progress, separate from the
        /// overall Status.
        /// </summary>
        IDriverTaskState Load { get; }

        IDriverTaskState Save { get; }

        IDriverTaskState SaveOnExit { get; }

        void Refresh();

        bool ReloadSettings();

        void SaveDiskImage(string path);

        bool PrepareToExit();

        void DeleteDriverFile();
    }
}
