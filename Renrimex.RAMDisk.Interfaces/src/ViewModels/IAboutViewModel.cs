namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    using System;
    using System.Windows.Input;
    using System.Windows.Media;
    using Renrimex.RAMDisk.Interfaces.Annotations;

    /// <summary>
    ///     Represents a view model for <see cref="IAboutView"/>
    /// </summary>
    [PublicAPI]
    public interface IAboutViewModel
    {
        [NotNull]
        string BrandedAppName { get; }

        [NotNull]
        string Copyright { get; }

        [NotNull]
        string DeveloperName { get; }

        [NotNull]
        Uri DeveloperUrl { get; }

        bool IsCommercial { get; }

        bool IsLicensed { get; }

        [NotNull]
        string LicenseStatement { get; }

        /// <summary>
        /// Unlike the NotNull text and link members, Logo can be missing, so the view must handle a
        /// missing image.
        /// </summary>
        ImageSource Logo { get; }

        ICommand OpenDeveloperUrl { get; }

        ICommand OpenVendorUrl { get; }

        [NotNull]
        string LicensedTo { get; }

        /// <summary>
        /// ShowDeveloperUrl and ShowLicenseStatement control display, while DeveloperUrl and
        /// LicenseStatement stay NotNull either way.
        /// </summary>
        bool ShowDeveloperUrl { get; }

        bool ShowLicenseStatement { get; }

        [NotNull]
        string VendorLegalName { get; }

        [NotNull]
        string VendorName { get; }

        [NotNull]
        Uri VendorUrl { get; }

        [NotNull]
        string Version { get; }
    }
}
