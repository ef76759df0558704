namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    using System.ComponentModel;
    using Renrimex.RAMDisk.Interfaces.Annotations;

    /// <summary>
    ///     Represents the progress of a background operation, as seen by the view.
    /// </summary>
    [PublicAPI]
    public interface IProgress : INotifyPropertyChanged
    {
        /// <summary>
        /// Changes are announced through PropertyChanged so that the view can bind to them.
        /// </summary>
        double Progress { get; }

        string StatusText { get; }

        bool Complete { get; }

        void Cancel();
    }
}
