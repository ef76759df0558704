/*
 * Backs a registration dialog in which the purchase code is read-only while the user name and
 * email are settable, with Register and Cancel as the actions. Like the redeem view model, it
 * carries status bar progress and errors, the CloseView and ViewClosed events, and OnViewClosed.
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
    public interface IRegisterKeyViewModel : IStatusBarViewModel, IExtendedErrorInfo, INotifyPropertyChanged
    {
        ImageSource AppIcon { get; }

        string PurchaseCode { get; }
        string UserName { get; set; }
        string EmailAddress { get; set; }


        ICommand Register { get; }

        ICommand Cancel { get; }

        void OnViewClosed();

        event EventHandler CloseView;

        event EventHandler ViewClosed;
    }
}
