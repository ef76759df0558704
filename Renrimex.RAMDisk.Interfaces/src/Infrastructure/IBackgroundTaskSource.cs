namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    using System;

    /// <summary>
    ///     Represents a model that starts background tasks and tells when one is added or removed.
    /// </summary>
    public interface IBackgroundTaskSource
    {
        /// <summary>
        /// Raised with Added true when a task starts and false when it is removed.
        /// </summary>
        event EventHandler<BackgroundTaskEventArgs> BackgroundTasksChanged;
    }
}
