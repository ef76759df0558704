/*
 * Redemption window that exposes its own view model and a Show method.
 */
namespace Renrimex.RAMDisk.Interfaces.Views
{
    using Renrimex.RAMDisk.Interfaces.ViewModels;

    public interface IRedeemKeyView
    {
        IRedeemKeyViewModel ViewModel { get; }

        void Show();
    }
}
