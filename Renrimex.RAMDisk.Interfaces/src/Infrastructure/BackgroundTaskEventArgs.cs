/*
 * Carries one background task and whether it was added (true) or removed (false), for
 * IBackgroundTaskSource's BackgroundTasksChanged event.
 */
namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    using System;

    public class BackgroundTaskEventArgs : EventArgs
    {
        public BackgroundTaskEventArgs(IProgress task, bool added)
        {
            Task = task;
            Added = added;
        }

        public IProgress Task { get; private set; }

        public bool Added { get; private set; }
    }
}
