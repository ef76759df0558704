/*
 * Backs a purchase code redemption dialog. The code is held whole in PurchaseCode and also as four
 * settable parts. CanEditPurchaseCode says whether editing is allowed, and Redeem and Cancel are
 * the actions. Through the status bar members it reports progress and errors. It also exposes the
 * CloseView and ViewClosed events plus an OnViewClosed callback for the view.
 */
namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows.Input;
    using System.Windows.Media;
    using Renrimex.RAMDisk.Interfaces.Annotations;
    using Renrimex.RAMDisk.Interfaces.Infrastructure;

    /// <summary>
    ///     Represents a view model for <see cref="IRegisterKeyView"/>
    /// </summary>
    [PublicAPI]
    public interface IRedeemKeyViewModel : IStatusBarViewModel, IExtendedErrorInfo, INotifyPropertyChanged
    {
        ImageSource AppIcon { get; }

        string PurchaseCodePart1 { get; set; }

        string PurchaseCodePart2 { get; set; }

        string PurchaseCodePart3 { get; set; }

        string PurchaseCodePart4 { get; set; }

        string PurchaseCode { get; set; }

        bool CanEditPurchaseCode { get; }

        ICommand Redeem { get; }

        ICommand Cancel { get; }

        void OnViewClosed();

        event EventHandler CloseView;

        event EventHandler ViewClosed;
    }
}
