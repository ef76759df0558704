/*
 * Holds the promotion collection, a command that offers the promotions and a flag for showing
 * them. It is disposable, so its owner should dispose it when finished.
 */
namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows.Input;
    using Renrimex.RAMDisk.Interfaces.Annotations;
    using Renrimex.RAMDisk.Interfaces.Models;

    /// <summary>
    ///     Represents a view model for advertisements.
    /// </summary>
    [PublicAPI]
    public interface IPromotionsViewModel : INotifyPropertyChanged, IDisposable
    {
        PromotionCollection Promotions { get; }

        ICommand OfferPromotions { get; }

        bool ShowPromotions { get; }
    }
}
