/*
 * Event details window that takes its view model and can be shown through Show or modally through
 * ShowDialog.
 */
namespace Renrimex.RAMDisk.Interfaces.Views
{
    using Renrimex.RAMDisk.Interfaces.Annotations;
    using Renrimex.RAMDisk.Interfaces.ViewModels;

    public interface IEventDetailsView
    {
        void SetViewModel(IEventDetailsViewModel value);

        void Show();

        [PublicAPI]
        bool? ShowDialog();
    }
}
