/*
 * Takes its view model through SetViewModel and is shown as a modal dialog with a nullable result.
 */
namespace Renrimex.RAMDisk.Interfaces.Views
{
    using Renrimex.RAMDisk.Interfaces.Annotations;
    using Renrimex.RAMDisk.Interfaces.ViewModels;

    public interface IAboutView
    {
        void SetViewModel(IAboutViewModel viewModel);

        [PublicAPI]
        bool? ShowDialog();
    }
}
