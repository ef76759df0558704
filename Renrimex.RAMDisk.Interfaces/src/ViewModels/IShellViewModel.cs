namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    using System.Windows.Input;
    using System.Windows.Media;
    using Renrimex.RAMDisk.Interfaces.Annotations;
    using Renrimex.RAMDisk.Interfaces.Infrastructure;

    /// <summary>
    ///     Represents a view model for <see cref="IShellWindow"/>.
    /// </summary>
    [PublicAPI]
    public interface IShellViewModel : IStatusBarViewModel
    {
        /// <summary>
        /// Indicate that the App has started up, and is now available for central configuration.
        /// </summary>
        void OnStartup(bool interactive);

        ImageSource AppIcon { get; }

        string AppTitle { get; }

        ICommand BuyNow { get; }

        ICommand EnterLicenseKey { get; }

        /// <summary>
        /// Exposed as a view model so the Hardware tab can bind to it directly.
        /// </summary>
        IHWInfoViewModel HWInfoViewModel { get; }

        bool IsLicensed { get; }

        ICommand OpenAppWebsite { get; }

        ICommand OpenSupportCenter { get; }

        string UpSellName { get; }

        ICommand ShowAbout { get; }

        /// <summary>
        /// Show the Hardware tab if a license is not present.
        /// </summary>
        bool ShowHardwareTab { get; }

        ICommand ShowUsersManual { get; }

        ICommand ShowReleaseNotes { get; }

        // property, just to "materialize" the image from config. Not required for 
        // configurations that disable the sidebar, but harmless
        ImageSource SidebarImage { get; }

        /// <summary>
        /// Brushes and image sources are WPF objects, so create them or freeze them on the UI
        /// thread before another thread uses them.
        /// </summary>
        Brush ThemeUpSellBackground { get; }

        Brush ThemeUpSellForeground { get; }

        string VendorWebsiteTitle { get; }

        IVolumeViewModel Volume { get; }

        /// <summary>
        /// Each flag below pairs with the command after it: CanUpgrade with UpgradeNow,
        /// NeedRegistration with RegisterNow.
        /// </summary>
        bool CanUpgrade { get; }

        ICommand UpgradeNow { get; }

        bool NeedRegistration { get; }

        ICommand RegisterNow { get; }
    }
}
