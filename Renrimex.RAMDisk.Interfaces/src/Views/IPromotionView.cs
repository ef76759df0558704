/*
 * Promotion dialog that takes its view model and is shown modally with a nullable result.
 */
namespace Renrimex.RAMDisk.Interfaces.Views
{
    using Renrimex.RAMDisk.Interfaces.Annotations;
    using Renrimex.RAMDisk.Interfaces.ViewModels;

    public interface IPromotionView
    {
        void SetViewModel(IPromotionViewModel viewModel);

        [PublicAPI]
        bool? ShowDialog();
    }
}
