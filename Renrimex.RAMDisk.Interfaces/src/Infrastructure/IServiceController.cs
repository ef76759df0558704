namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    /// <summary>
    ///     Represents the Windows service of the RAMDisk driver.
    /// </summary>
    public interface IServiceController
    {
        /// <summary>
        /// Installing and Removing apply only to changes this program started.
        /// </summary>
        ServiceStatus Status { get; }
    }
}
