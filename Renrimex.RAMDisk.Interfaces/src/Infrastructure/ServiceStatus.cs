namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    /// <summary>
    ///     The state of the driver's service; Installing and Removing are the transitions the program itself starts.
    /// </summary>
    public enum ServiceStatus
    {
        Installing,
        Removing,
        /// <summary>
        /// Reported when no service for the driver is found.
        /// </summary>
        NotDetected,
        Stopped,
        Running
    }
}
