/*
 * Exposes an advertisement image URI and a buy command. Displayed lets the view report that the
 * advertisement was shown.
 */
namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows.Input;
    using Renrimex.RAMDisk.Interfaces.Annotations;

    [PublicAPI]
    public interface IAdvertisementViewModel : INotifyPropertyChanged
    {
        Uri AdvertisementImage { get; }

        ICommand BuyNow { get; }

        void Displayed();
    }
}
