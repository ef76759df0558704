/*
 * Supplies the application's branding values to the BrandingBase contract by reading most of them
 * from the Resources class. URI properties parse their resource string into a new Uri on every
 * read, and the theme brushes are fixed colours. All three version feature-visibility flags are
 * forced to true. No state is cached, so each property read does its work afresh.
 */
using System;
using System.Windows.Media;
using Renrimex.RAMDisk.App.Properties;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk.App
{
    public abstract class AppBrandingBase : BrandingBase
    {
        /// <summary>
        /// Passes the settings straight to the base class; this class adds no state of its own.
        /// </summary>
        protected AppBrandingBase(IApplicationSettings applicationSettings) : 
            base(applicationSettings)
        {
        }

        #region Implementation of IBranding
        /// <summary>
        /// Each read builds a new Uri from the resource string, so a relative or malformed value
        /// throws UriFormatException here rather than at startup, and a null resource throws
        /// ArgumentNullException.
        /// </summary>
        public override Uri AdvertisementImageUrl
        {
            get { return new Uri(Resources.AdvertisementImageUrl); }
        }
        public override Uri AdvertisementClickUrl
        {
            get { return new Uri(Resources.AdvertisementClickUrl); }
        }
        public override Uri AppUrl
        {
            get { return new Uri(Resources.AppUrl); }
        }
        public override string AppTitle
        {
            get { return Resources.AppTitle; }
        }
        public override string BrandedAppName
        {
            get
            {
                return Resources.BrandedAppName;
            }
        }
        public override string LicenseStatement
        {
            get { return Resources.LicenseStatement; }
        }
        public override string UpSellName
        {
            get { return Resources.UpSellName; }
        }
        public override Uri PurchaseUrl
        {
            get { return new Uri(Resources.PurchaseUrl); }
        }
        public override Uri SupportCenterUrl
        {
            get { return new Uri(Resources.SupportCenterUrl); }
        }
        /// <summary>
        /// A new SolidColorBrush is created on each read, so callers comparing brushes by reference
        /// will never see the same instance twice.
        /// </summary>
        public override Brush ThemeUpSellBackground
        {
            get
            {
                return new SolidColorBrush(
                    Colors.DarkRed);
            }
        }
        public override Brush ThemeUpSellForeground
        {
            get
            {
                return new SolidColorBrush(
                    Colors.WhiteSmoke);
            }
        }
        public override string UsersManualPath
        {
            get { return Resources.UsersManualPath; }
        }

        public override string ReleaseNotesPath
        {
            get { return Resources.ReleaseNotesPath; }
        }
        /// <summary>
        /// Returning true for this and the following two flags makes the V41, V42 and V44 features
        /// visible regardless of anything the base class might otherwise decide.
        /// </summary>
        public override bool V41FeaturesAlwaysVisible
        {
            get { return true;} 
        }
        public override bool V42FeaturesAlwaysVisible
        {
            get { return true; }
        }
        public override bool V44FeaturesAlwaysVisible
        {
            get { return true; }
        } 
        public override string VendorId
        {
            get { return Resources.VendorId; }
        }        
        public override string VendorLegalName
        {
            get { return Resources.VendorLegalName; }
        }
        public override string VendorName
        {
            get { return Resources.VendorName; }
        }
        public override Uri VendorUrl
        {
            get { return new Uri(Resources.VendorUrl); }
        }
        /// <summary>
        /// The base URL is parsed from the resource named UpgradeUrl, not UpgradeUrlBase.
        /// </summary>
        public override Uri UpgradeUrlBase
        {
            get { return new Uri(Resources.UpgradeUrl); }
        }  
        #endregion        
    }
}
