/*
 * Presents one event log entry with a title, license status, and commands that step to the
 * previous and next entries. It also has a CloseView event and an OnViewClosed callback.
 */
namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows.Input;
    using Renrimex.RAMDisk.Interfaces.Annotations;
    using Renrimex.RAMDisk.Interfaces.Models;

    [PublicAPI]
    public interface IEventDetailsViewModel : IEventLogEntry, INotifyPropertyChanged
    {
        string Title { get; }

        ICommand PreviousEntry { get; }

        ICommand NextEntry { get; }

        bool IsLicensed { get; }

        event EventHandler CloseView;

        void OnViewClosed();
    }
}
