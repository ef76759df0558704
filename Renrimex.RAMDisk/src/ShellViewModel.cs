/*
 * Coordinates the main window of a RAM disk application: license state, the volume view model,
 * promotions, upgrade links and help commands, mostly by passing calls through to the injected
 * application services and branding. Both the license and the volume are held behind setters that
 * move a change listener from the old object to the new one, and several properties depend on them
 * by path. Promotions arrive from a download during interactive startup, are shown once in a
 * dialog and kept in a collection only if the user chooses to keep them. OnStartup runs the
 * license checks, promotions, memory warning and volume startup in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;
using Renrimex.RAMDisk.Interfaces.ViewModels;
using Renrimex.RAMDisk.Interfaces.Views;

namespace Renrimex.RAMDisk
{
    /// <summary>
    /// Exported to the composition container as the shell view model, and also serves as the status
    /// bar, error and data-error source by delegating to the volume.
    /// </summary>
    [Export(typeof(IShellViewModel))]
    internal sealed class ShellViewModel : ViewModelBase<ShellViewModel>, IShellViewModel, IStatusBarViewModel, IExtendedErrorInfo, IDataErrorInfo, INotifyPropertyChanged
    {
        private bool _disposed;
        private readonly IApplicationServices _applicationServices;
        /// <summary>
        /// Becomes null after Dispose, which is why the status and data-error members check it for
        /// null.
        /// </summary>
        private IVolumeViewModel _volume;
        private readonly PromotionCollection _promotions;
        private ILicense _license;
        /// <summary>
        /// Cleared while the redeem-key window is open and set again when it closes, so only one
        /// such window can be opened at a time.
        /// </summary>
        private bool _enterLicenseKeyCanExecute;
        /// <summary>
        /// Cleared while the register-key window is open and set again when it closes, in the same
        /// way as the redeem-key flag.
        /// </summary>
        private bool _registerNowCanExecute;

        [ImportingConstructor]
        public ShellViewModel(IApplicationServices applicationServices, IVolumeViewModel volume, IHWInfoViewModel hwInfoViewModel)
        {
            _applicationServices = applicationServices;
            Logger = ApplicationServices.LogManager.GetLogger( GetType() );

            // Initial values are assigned with notifications suspended, so nothing is raised while
            // the object is still being built.
            using ( SuspendPropertyNotifications() )
            {
                Volume = volume;
                HWInfoViewModel = hwInfoViewModel;
                License = ApplicationServices.License;
                EnterLicenseKeyCanExecute = true;
                RegisterNowCanExecute = true;
            }

            // The collection is created after the suspended block; each change to it raises
            // ShowPromotions, whose value depends on the count.
            _promotions = new PromotionCollection();
            _promotions.CollectionChanged += OnPromotionsCollectionChanged;

            // The register command is also attached to the shared host command, so host-level
            // register actions reach RegisterNowExecute.
            HostCommands.Register.RegisterCommand( RegisterNow );
        }

        private IApplicationServices ApplicationServices
        {
            get { return _applicationServices; }
        }

        private IApplicationSettings ApplicationSettings
        {
            get { return ApplicationServices.ApplicationSettings; }
        }

        private IBranding Branding
        {
            get { return ApplicationServices.Branding; }
        }

        [Reexported]
        private ILicense License
        {
            get { return _license; }
            // Re-assigning the same instance does nothing; otherwise the listener moves from the
            // old license to the new one before the change is raised, so it is never left on both.
            set
            {
                if (ReferenceEquals(value, _license))
                    return;

                RemoveListener(_license, () => License);
                _license = value;
                AddListener(_license, () => License);
                OnPropertyChanged(() => License);
            }
        }

        private void ShowAboutExecute()
        {
            var view = ApplicationServices.GetView<IAboutView>();
            // If no about view can be resolved, the command silently does nothing.
            if (view == null)
                return;

            view.SetViewModel(new AboutViewModel(ApplicationServices));
            view.ShowDialog();
        }

        protected override void Dispose(bool disposing)
        {
            // Runs the cleanup only once; base.Dispose is still called on every invocation.
            if (disposing && !_disposed)
            {
                Logger.Debug("Dispose");

                using (SuspendPropertyNotifications())
                {
                    // Setting both to null detaches the listeners added by their setters;
                    // notifications are suspended so no handlers run during teardown.
                    License = null;
                    Volume = null;
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        private void CheckPromos()
        {
            using (Logger.Performance("CheckPromos"))
            {
                var checker = new PromotionChecker(ApplicationServices);
                // The handler is attached only for the duration of the download and detached
                // afterwards, so a checker that outlives this method cannot raise into the shell.
                checker.NewPromotion += OnNewPromotion;

                Logger.Debug("Starting promo check");
                try
                {
                    checker.Download(ApplicationServices.NewDownloader());
                    Logger.Debug("Completed promo check");
                }
                catch (WebException ex)
                {
                    // A network failure is logged and skipped, so startup continues without
                    // promotions.
                    Logger.InfoException("Unable to complete promo check", ex);
                }

                checker.NewPromotion -= OnNewPromotion;

                // When the test setting is on, three fixed promotions of different types are
                // pushed through the same path as downloaded ones, including the once-only check.
                if (!ApplicationSettings.TestPromotions)
                    return;

                OnNewPromotion( this, new NewPromotionEventArgs( PromotionType.Message, "Test message", "This is a test message" ) );
                OnNewPromotion( this, new NewPromotionEventArgs( PromotionType.Offer, "Test offer", "Connect to Renrimex's website.", new Uri( "http://www.vendor.example/" ) ) );
                OnNewPromotion( this, new NewPromotionEventArgs( PromotionType.Promo, "Test promo", "Connect to Google.", new Uri( "http://www.google.com/" ) ) );
            }
        }

        private void OnNewPromotion( object sender, NewPromotionEventArgs args )
        {
            // The short-circuit order matters: an already-seen promotion is added to the
            // collection without a dialog, while an unseen one is recorded as seen and then shown,
            // and is kept only if the user chose to keep it.
            if ( SawPromotion( args ) || OfferPromotion( args ) )
                Promotions.Add( args );
        }

        private bool OfferPromotion( IPromotion promotion )
        {
            // Returns false without showing anything when no view is available or the view model
            // reports the promotion as invalid.
            var view = ApplicationServices.GetView<IPromotionView>();
            if (view == null)
                return false;

            var viewModel = new PromotionViewModel( ApplicationServices, promotion );
            if ( !viewModel.IsValid )
                return false;

            view.SetViewModel( viewModel );
            view.ShowDialog();

            // The result tells the caller whether the user asked to keep the offer for later.
            return viewModel.PreserveOffer;
        }

        private void OfferPromotionsExecute()
        {
            // Each kept promotion is shown again; ToList runs all the dialogs first, so the
            // collection is not changed while it is being enumerated, and only those the user did
            // not keep again are removed.
            var offered = Promotions.Where( promo => !OfferPromotion( promo ) ).ToList();

            foreach ( var promo in offered )
                Promotions.Remove( promo );
        }

        private bool SawPromotion( IPromotion promo )
        {
            // The identity is the type, title, url and body joined by newlines, so a promotion
            // that differs in any of these counts as new; for example, changing only the body text
            // gives a different id.
            var id = string.Join( "\n", promo.PromotionType, promo.Title, promo.Url, promo.Body );
            if ( ApplicationSettings.PromotionsOffered.Contains( id ) )
                return true;

            // Recording happens here, before the dialog is shown, so a promotion is treated as
            // seen even if the dialog is closed without any choice.
            ApplicationSettings.PromotionOffered( id );
            return false;
        }

        private void CheckShowAdvertisement()
        {
            using ( Logger.Performance( "CheckShowAdvertisement" ) )
            {
                var lastDisplay = ApplicationSettings.LastPopUnderDisplayTime;
                Logger.Debug( "lastDisplay {0}", lastDisplay );
                // Shows at most once per day: a last display 23 hours ago returns early, 25 hours
                // ago goes on; the stored time is converted to UTC before the comparison.
                if ( DateTime.UtcNow - lastDisplay.ToUniversalTime() < TimeSpan.FromDays( 1 ) )
                    return;

                try
                {
                    // The returned view is not kept; resolving it is the whole action, and a
                    // composition failure is only logged.
                    ApplicationServices.GetView<IAdvertisementView>();
                    Logger.Debug( "Created advertisement window" );
                }
                catch ( CompositionException ex )
                {
                    Logger.InfoException( "Unable to display advertisement", ex );
                }
            }
        }

        public void OnStartup( bool interactive )
        {
            using ( Logger.Performance( "OnStartup" ) )
            {
                // Only an unlicensed application shows license errors and, when interactive, the
                // daily advertisement.
                if ( !License.IsLicensed )
                {
                    Logger.Debug( "Not Licensed" );
                    using ( Logger.Performance( "License.ShowErrors" ) )
                        License.ShowErrors();

                    if ( interactive )
                        CheckShowAdvertisement();
                }

                // Promotions and the memory check can open dialogs, so they run only in
                // interactive starts.
                if ( interactive )
                {
                    CheckPromos();
                    CheckAmdMemory();
                }

                // When the largest allowed disk is not above the smallest, physical memory is too
                // small after the reserve for the operating system; the message is shown but
                // volume startup still runs.
                if ( Volume.MaxDiskMegabytes <= Volume.MinDiskMegabytes )
                {
                    using ( Logger.Performance( "ShowMessage" ) )
                    {
                        ApplicationServices.ShowMessage(
                            "Insufficient physical memory!",
                            string.Format(
                                CultureInfo.InvariantCulture,
                                "Insufficient physical memory!\n\n{0} requires at least {1} MB reserved for the operating system.",
                                Branding.BrandedAppName,
                                Volume.OSReservedMemoryMegabytes ) );
                    }
                }

                using ( Logger.Performance( "Volume.OnStartup" ) )
                    Volume.OnStartup();
            }
        }

        private void CheckAmdMemory()
        {
            using ( Logger.Performance( "CheckAmdMemory" ) )
            {
                // Applies only to unlicensed copies whose branding vendor id equals the exact
                // string tested here.
                if ( License.IsLicensed || Branding.VendorId != "AMD" )
                    return;

                string title, message;
                if ( ApplicationServices.Platform.HaveAmdMemory )
                {
                    if ( ApplicationSettings.HideAmdMemoryDetectedMessage )
                        return;

                    // Each of the two messages is shown at most once: its hide flag is set before
                    // the dialog opens, whatever the user does in it.
                    ApplicationSettings.HideAmdMemoryDetectedMessage = true;
                    title = "AMD memory found";
                    message = "AMD branded memory detected. The maximum RAMDisk will be limited to 6GB instead of 4GB.";
                }
                else
                {
                    if ( ApplicationSettings.HideAmdMemoryNotDetectedMessage )
                        return;

                    ApplicationSettings.HideAmdMemoryNotDetectedMessage = true;
                    title = "AMD memory not found";
                    message = "AMD branded memory not detected. The maximum RAMDisk will be limited to less than 4GB.";
                }

                message += "\n\nFor larger disks, please purchase a full license.";
                // The result of OfferPromotion is ignored, so this message is never added to the
                // promotions collection.
                OfferPromotion(
                    new NewPromotionEventArgs(
                        PromotionType.BuyNow,
                        title,
                        message,
                        Branding.PurchaseUrl ) );
            }
        }

        public ImageSource AppIcon
        {
            get { return Branding.AppIcon; }
        }

        [DependsOn( "License.IsLicensed", "License.IsCommercial", "License.PurchaseCode" )]
        public string AppTitle
        {
            get
            {
                if ( License.IsLicensed && License.IsCommercial )
                    return string.Format( CultureInfo.InvariantCulture, "{0} (licensed to {1})", Branding.AppTitle, License.PurchaseCode );

                return Branding.AppTitle;
            }
        }

        public ICommand BuyNow
        {
            get { return CommandFor( s => s.BuyNow, c => c.WithAction( () => ApplicationServices.OpenWebpage( Branding.PurchaseUrl ) ) ); }
        }

        public ICommand EnterLicenseKey
        {
            get { return CommandFor( s => s.EnterLicenseKey, c => c.WithAction( EnterLicenseKeyExecute ).CanExecute( () => EnterLicenseKeyCanExecute ) ); }
        }

        public override bool HasErrors
        {
            // Errors come from this object or from the volume, but the error list itself is taken
            // from the volume only.
            get { return base.HasErrors || Volume.HasErrors; }
        }

        public override IOrderedEnumerable<ErrorInfo> Errors
        {
            get { return Volume.Errors; }
        }

        public IHWInfoViewModel HWInfoViewModel { get; private set; }
        private bool EnterLicenseKeyCanExecute
        {
            get { return _enterLicenseKeyCanExecute; }
            set
            {
                if ( value.Equals( _enterLicenseKeyCanExecute ) )
                    return;

                _enterLicenseKeyCanExecute = value;
                OnPropertyChanged( () => EnterLicenseKeyCanExecute );
            }
        }

        private void EnterLicenseKeyExecute()
        {
            // Disabled before the window opens and re-enabled by the ViewClosed handler below.
            EnterLicenseKeyCanExecute = false;

            var view = ApplicationServices.GetView<IRedeemKeyView>();
            // The handler is subscribed on each execution and not removed here.
            view.ViewModel.ViewClosed += RedeemKeyViewClosed;
            view.Show();
        }

        private void RedeemKeyViewClosed( object sender, EventArgs e )
        {
            EnterLicenseKeyCanExecute = true;
        }

        public bool IsLicensed
        {
            get { return License.IsLicensed; }
        }

        public ICommand OfferPromotions
        {
            get { return CommandFor( s => s.OfferPromotions, c => c.WithAction( OfferPromotionsExecute ).CanExecute( () => ShowPromotions ) ); }
        }

        public PromotionCollection Promotions
        {
            get { return _promotions; }
        }

        public ICommand OpenSupportCenter
        {
            get { return CommandFor( s => s.OpenSupportCenter, c => c.WithAction( () => ApplicationServices.OpenWebpage( Branding.SupportCenterUrl ) ) ); }
        }

        public string UpSellName
        {
            get { return Branding.UpSellName; }
        }

        public ICommand OpenAppWebsite
        {
            get { return CommandFor( s => s.OpenAppWebsite, c => c.WithAction( () => ApplicationServices.OpenWebpage( Branding.AppUrl ) ) ); }
        }

        public ICommand ShowAbout
        {
            get { return CommandFor( s => ShowAbout, c => c.WithAction( ShowAboutExecute ) ); }
        }

        public bool ShowHardwareTab
        {
            get { return ApplicationSettings.ShowHardwareTab; }
        }

        public bool ShowPromotions
        {
            // Promotions are hidden whenever there are errors, even if the collection is not
            // empty.
            get { return !HasErrors && Promotions.Count > 0; }
        }

        public bool StatusIsIndeterminate
        {
            // These three status values fall back to false, zero and an empty string when no
            // volume is attached.
            get { return Volume != null && Volume.StatusIsIndeterminate; }
        }

        public double StatusProgress
        {
            get { return Volume == null ? 0 : Volume.StatusProgress; }
        }

        public string StatusText
        {
            get { return Volume == null ? String.Empty : Volume.StatusText; }
        }

        public ICommand ShowUsersManual
        {
            get { return CommandFor( s => ShowUsersManual, c => c.WithAction( ShowUsersManualExecute ) ); }
        }

        private void ShowUsersManualExecute()
        {
            try
            {
                ApplicationServices.ShowDocument( Branding.UsersManualPath );
            }
            catch ( Win32Exception ex )
            {
                Logger.Warn( "Unable to show user's manual {0}", Branding.UsersManualPath );
                Logger.WarnException( "The exception was", ex );

                if ( ApplicationServices.AskQuestion(
                    "Unable to open user's manual",
                    string.Format( CultureInfo.InvariantCulture, "Windows was unable to open the user's manual. A PDF reader is required.\n\nInstall {0}?", Branding.DefaultPdfReaderName ) ) )
                {
                    ApplicationServices.OpenWebpage( Branding.DefaultPdfReaderDownloadUrl );
                }
            }
        }

        public ICommand ShowReleaseNotes
        {
            get { return CommandFor( s => ShowReleaseNotes, c => c.WithAction( ShowReleaseNotesExecute ) ); }
        }

        private void ShowReleaseNotesExecute()
        {
            try
            {
                ApplicationServices.ShowDocument( Branding.ReleaseNotesPath );
            }
            catch ( Win32Exception ex )
            {
                Logger.Warn( "Unable to show release notes {0}", Branding.ReleaseNotesPath );
                Logger.WarnException( "The exception was", ex );

                if ( ApplicationServices.AskQuestion(
                    "Unable to open release notes",
                    string.Format( CultureInfo.InvariantCulture, "Windows was unable to open the release notes. A PDF reader is required.\n\nInstall {0}?", Branding.DefaultPdfReaderName ) ) )
                {
                    ApplicationServices.OpenWebpage( Branding.DefaultPdfReaderDownloadUrl );
                }
            }
        }

        public ImageSource SidebarImage
        {
            get { return Branding.SidebarImage; }
        }

        public Brush ThemeUpSellBackground
        {
            get { return Branding.ThemeUpSellBackground; }
        }

        public Brush ThemeUpSellForeground
        {
            get { return Branding.ThemeUpSellForeground; }
        }

        public string VendorWebsiteTitle
        {
            get { return Branding.VendorName + " Website"; }
        }

        [Reexported]
        public IVolumeViewModel Volume
        {
            get { return _volume; }
            // Private setter with the same listener hand-over as License; re-assigning the same
            // instance does nothing.
            private set
            {
                if ( ReferenceEquals( value, _volume ) )
                    return;

                RemoveListener( _volume, () => Volume );
                _volume = value;
                AddListener( _volume, () => Volume );
                OnPropertyChanged( () => Volume );
            }
        }

        [DependsOn( "License.IsLicensed", "License.HasRestrictions" )]
        public bool CanUpgrade
        {
            // True only for a licensed, non-commercial copy that still has restrictions.
            get { return License.IsLicensed && !License.IsCommercial && License.HasRestrictions; }
        }

        public ICommand UpgradeNow
        {
            get { return CommandFor( s => s.UpgradeNow, c => c.WithAction( OpenWebPage ).CanExecute( () => CanUpgrade ) ); }
        }

        private void OpenWebPage()
        {
            string upgrade = null;
            // The restriction in megabytes chooses the upgrade page: 12288 selects the 12GB page,
            // 24576 the 24GB page, and null or any other value the 32GB page.
            if ( License.RestrictDiskMegabytes == 12288u && License.RestrictDiskMegabytes.HasValue )
            {
                upgrade = "12GB_to_64GB_upgrade.php?license_key=";
            }
            else if ( License.RestrictDiskMegabytes == 24576u && License.RestrictDiskMegabytes.HasValue )
            {
                upgrade = "24GB_to_64GB_upgrade.php?license_key=";
            }
            else
            {
                upgrade = "32GB_to_64GB_upgrade.php?license_key=";
            }

            // The purchase code is appended as is to the branding base url and page name, so the
            // base url must end where the page name begins.
            var url = Branding.UpgradeUrlBase + upgrade + License.PurchaseCode;
            ApplicationServices.OpenWebpage( new Uri( url ) );
        }

        [DependsOn( "License.IsLicensed", "License.IsRegistered" )]
        public bool NeedRegistration
        {
            // True for a licensed copy that has not been registered yet.
            get { return License.IsLicensed && !License.IsRegistered; }
        }

        public ICommand RegisterNow
        {
            get { return CommandFor( s => s.RegisterNow, c => c.WithAction( RegisterNowExecute ).CanExecute( () => RegisterNowCanExecute ) ); }
        }

        private bool RegisterNowCanExecute
        {
            get { return _registerNowCanExecute; }
            set
            {
                if ( value.Equals( _registerNowCanExecute ) )
                    return;

                _registerNowCanExecute = value;
                OnPropertyChanged( () => RegisterNowCanExecute );
            }
        }

        private void RegisterNowExecute()
        {
            // Same guard as the license key command, so only one register window is open at a
            // time.
            RegisterNowCanExecute = false;

            var view = ApplicationServices.GetView<IRegisterKeyView>();
            view.ViewModel.ViewClosed += RegisterKeyViewClosed;
            view.Show();
        }

        private void RegisterKeyViewClosed( object sender, EventArgs e )
        {
            RegisterNowCanExecute = true;
        }

        /// <summary>
        /// Column validation is taken from the volume; with no volume attached every column reports
        /// no error.
        /// </summary>
        public string this[string columnName] { get { return Volume == null ? null : Volume[columnName]; } }
        public string Error { get { return Volume == null ? null : Volume.Error; } }

        /// <summary>
        /// The explicit implementation returns the base class messages, not the volume's.
        /// </summary>
        IEnumerable<string> IExtendedErrorInfo.DistinctErrorMessages
        {
            get { return base.DistinctErrorMessages; }
        }
        private void OnPromotionsCollectionChanged( object sender, NotifyCollectionChangedEventArgs args )
        {
            // Raised on every add or remove, so any control bound to ShowPromotions updates as
            // promotions are added and removed.
            OnPropertyChanged( () => ShowPromotions );
        }
    }
}
