namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    /// <summary>
    ///     The state of one of the driver's tasks (load, save, save on exit).
    /// </summary>
    public interface IDriverTaskState
    {
        /// <summary>
        /// One DriverTaskStatus value. The error members tell where the task failed.
        /// </summary>
        DriverTaskStatus Status { get; }

        double Progress { get; }
    }
}
