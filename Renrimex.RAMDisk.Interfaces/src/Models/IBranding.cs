/*
 * Declares a brand's names, web addresses, file paths, WPF images and brushes, version, and
 * feature flags. The rest of the program reads all of these through IApplicationServices.Branding.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System;
    using System.Windows.Media;
    using Renrimex.RAMDisk.Interfaces.Annotations;

    /// <summary>
    ///     Represents the names, addresses, images and feature gates of one brand of the product.
    /// </summary>
    [PublicAPI]
    public interface IBranding
    {
        /// <summary>
        /// The UpSell name goes with the ThemeUpSell background and foreground brushes below.
        /// </summary>
        string UpSellName { get; }

        Uri AdvertisementImageUrl { get; }

        Uri AdvertisementClickUrl { get; }

        Uri AppUrl { get; }

        string AppTitle { get; }

        ImageSource AppIcon { get; }

        string AppName { get; }

        /// <summary>
        /// Exposed both as a Version and as a ready-made string; the About box shows the string.
        /// </summary>
        Version AppVersion { get; }

        string AppVersionString { get; }

        string BrandedAppName { get; }

        string Copyright { get; }

        string DefaultPdfReaderName { get; }

        Uri DefaultPdfReaderDownloadUrl { get; }

        /// <summary>
        /// AboutViewModel shows the developer link only when this name differs from VendorName.
        /// </summary>
        string DeveloperName { get; }

        Uri DeveloperUrl { get; }

        string ExecutableName { get; }

        string InstallDirectory { get; }

        /// <summary>
        /// May be null; AboutViewModel shows an empty string and hides the statement in that case.
        /// </summary>
        string LicenseStatement { get; }

        Uri LicenseUrl { get; }

        ImageSource Logo { get; }

        Uri PurchaseUrl { get; }

        Uri RegistrationUrl { get; }

        ImageSource SidebarImage { get; }

        Uri SupportCenterUrl { get; }

        Brush ThemeUpSellBackground { get; }

        Brush ThemeUpSellForeground { get; }

        Uri UpgradeUrlBase { get; }

        string UsersManualPath { get; }

        string ReleaseNotesPath { get; }

        /// <summary>
        /// License shows each versioned feature set when it is licensed or when the brand's flag is
        /// set, so these flags turn the features on even without a license.
        /// </summary>
        bool V41FeaturesAlwaysVisible { get; }

        bool V42FeaturesAlwaysVisible { get; }

        bool V44FeaturesAlwaysVisible { get; }

        string VendorId { get; }

        string VendorLegalName { get; }

        string VendorName { get; }

        Uri VendorUrl { get; }
    }
}
