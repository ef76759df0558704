/*
 * Registration window that exposes its own view model and a Show method.
 */
namespace Renrimex.RAMDisk.Interfaces.Views
{
    using Renrimex.RAMDisk.Interfaces.ViewModels;

    public interface IRegisterKeyView
    {
        IRegisterKeyViewModel ViewModel { get; }

        void Show();
    }
}
