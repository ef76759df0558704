/*
 * Supplies the app's branding: text and links read from the project's string resources, fixed
 * upsell colours, and feature-visibility flags derived from the version held by the base class.
 * Each Uri property parses its resource string on every read, so a malformed value throws
 * UriFormatException when that property is read, not when the object is constructed.
 */
using Renrimex.RAMDisk.Interfaces.Models;
using System;
using System.Windows.Media;

namespace Renrimex.RAMDisk.App
{
  public abstract class AppBrandingBase : BrandingBase
  {
    protected AppBrandingBase(IApplicationSettings applicationSettings) : base(applicationSettings)
    {
    }

    public override Uri AdvertisementImageUrl => new Uri(Properties.Resources.AdvertisementImageUrl);

    public override Uri AdvertisementClickUrl => new Uri(Properties.Resources.AdvertisementClickUrl);

    public override Uri AppUrl => new Uri(Properties.Resources.AppUrl);

    public override string AppTitle => Properties.Resources.AppTitle;

    public override string BrandedAppName => Properties.Resources.BrandedAppName;

    public override string LicenseStatement => Properties.Resources.LicenseStatement;

    public override string UpSellName => Properties.Resources.UpSellName;

    public override Uri PurchaseUrl => new Uri(Properties.Resources.PurchaseUrl);

    public override Uri SupportCenterUrl => new Uri(Properties.Resources.SupportCenterUrl);

    public override string UsersManualPath => Properties.Resources.UsersManualPath;

    public override string ReleaseNotesPath => Properties.Resources.ReleaseNotesPath;

    /// <summary>
    /// Each read returns a new brush instance instead of a shared one.
    /// </summary>
    public override Brush ThemeUpSellBackground => new SolidColorBrush(Colors.Blue);
    public override Brush ThemeUpSellForeground => new SolidColorBrush(Colors.WhiteSmoke);

    public override bool V41FeaturesAlwaysVisible => AppVersion.CompareTo(new Version(4, 3)) >= 0;

    public override bool V42FeaturesAlwaysVisible => AppVersion.CompareTo(new Version(4, 4)) >= 0;

    public override bool V44FeaturesAlwaysVisible => AppVersion.CompareTo(new Version(4, 6)) >= 0;

    public override string VendorId => Properties.Resources.VendorId;

    public override string VendorLegalName => Properties.Resources.VendorLegalName;

    public override string VendorName => Properties.Resources.VendorName;

    public override Uri VendorUrl => new Uri(Properties.Resources.VendorUrl);

    public override Uri UpgradeUrlBase => new Uri(Properties.Resources.UpgradeUrl);
  }
}
