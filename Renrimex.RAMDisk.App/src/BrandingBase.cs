namespace Renrimex.RAMDisk.App
{
    // ----- Renrimex Usings ------------------------------------------------------
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Interfaces.Annotations;
    using Interfaces.Models;

    public abstract class BrandingBase:IBranding
    {
        private readonly IApplicationSettings _applicationSettings;

        protected BrandingBase(IApplicationSettings applicationSettings)
        {
            _applicationSettings = applicationSettings;
        }

        private ImageSource ResourceImageSource(string resourceName)
        {
            // The resource name is the namespace, "Images" and the file joined with dots, e.g.
            // "X.App" and "Logo.png" give "X.App.Images.Logo.png". A missing resource gives a null
            // stream and so a null image, not an exception.
            var stream = AppAssembly.GetManifestResourceStream(string.Join(".", AppNamespace, "Images", resourceName));
            return stream != null ? BitmapFrame.Create(stream) : null;
        }

        protected abstract Assembly AppAssembly { get; }

        protected abstract string AppNamespace { get;  }

        public abstract string UpSellName { get; }

        public abstract Uri AdvertisementImageUrl { get; }

        public abstract Uri AdvertisementClickUrl { get; }

        public abstract Uri AppUrl { get; }

        public abstract string AppTitle { get; }

        /// <summary>
        /// Nothing is cached: each read of AppIcon, Logo or SidebarImage opens and decodes the
        /// embedded resource again.
        /// </summary>
        public ImageSource AppIcon
        {
            get { return ResourceImageSource("RAMDisk.ico"); }
        }

        public string AppName
        {
            get { return "RAMDisk"; }
        }

        public Version AppVersion
        {
            // The version comes from the assembly name, so AppVersionString follows the assembly
            // version and no setting.
            get { return AppAssembly.GetName().Version; }
        }

        public string AppVersionString
        {
            get { return AppVersion.ToString(); }
        }

        public abstract string BrandedAppName { get; }

        public string Copyright
        {
            get
            {
                var copyright =
                    AppAssembly.GetCustomAttributes(typeof (AssemblyCopyrightAttribute), false);
                if (copyright.Length > 0)
                {
                    var aca = ((AssemblyCopyrightAttribute) copyright[0]).Copyright;
                    if (!string.IsNullOrWhiteSpace(aca))
                        return aca;
                }
                return "Copyright Renrimex 2008-2016";
            }
        }

        public Uri DefaultPdfReaderDownloadUrl
        {
            get { return new Uri("http://get.adobe.com/reader/"); }
        }

        public string DefaultPdfReaderName
        {
            get { return "Adobe Reader"; }
        }

        public string DeveloperName
        {
            get { return "Renrimex"; }
        }

        public Uri DeveloperUrl
        {
            get { return new Uri("http://www.vendor.example"); }
        }

        public string ExecutableName
        {
            // Both members come from the assembly's Location; InstallDirectory normalises it with
            // GetFullPath before taking the folder.
            get { return Path.GetFileName(AppAssembly.Location); }
        }

        public string InstallDirectory
        {
            get { return Path.GetDirectoryName(Path.GetFullPath(AppAssembly.Location)); }
        }

        public Uri LicenseUrl
        {
            get { return new Uri("https://license.vendor.example/gen_lic_file.aspx"); }
        }

        public abstract string LicenseStatement { get; }

        public ImageSource Logo
        {
            get { return ResourceImageSource("Logo.png"); }
        }

        public abstract Uri PurchaseUrl { get; }

        public Uri RegistrationUrl
        {
            get { return new Uri("https://license.vendor.example/re_gen_lic_file.aspx"); }
        }

        public abstract Uri SupportCenterUrl { get; }

        public ImageSource SidebarImage
        {
            get { return ResourceImageSource("Sidebar.png"); }
        }

        public abstract Brush ThemeUpSellBackground { get; }

        public abstract Brush ThemeUpSellForeground { get; }

        /// <summary>
        /// PublicAPI marks this getter as meant for subclasses, since nothing in this class reads
        /// it.
        /// </summary>
        [PublicAPI]
        protected IApplicationSettings ApplicationSettings
        {
            get { return _applicationSettings; }
        }

        public abstract string UsersManualPath { get; }

        public abstract string ReleaseNotesPath { get; }

        public abstract bool V41FeaturesAlwaysVisible { get; }

        public abstract bool V42FeaturesAlwaysVisible { get; }

        public abstract bool V44FeaturesAlwaysVisible { get; }

        public abstract string VendorId { get; }

        public abstract string VendorLegalName { get; }

        public abstract string VendorName { get; }

        public abstract Uri VendorUrl { get; }

        public abstract Uri UpgradeUrlBase { get; }

    }
}
