namespace Renrimex.RAMDisk.App.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Renrimex.RAMDisk.App.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AdvertisementClickUrl {
            get {
                return ResourceManager.GetString("AdvertisementClickUrl", resourceCulture);
            }
        }
        
        internal static string AdvertisementImageUrl {
            get {
                return ResourceManager.GetString("AdvertisementImageUrl", resourceCulture);
            }
        }
        
        internal static string AppTitle {
            get {
                return ResourceManager.GetString("AppTitle", resourceCulture);
            }
        }
        
        internal static string AppUrl {
            get {
                return ResourceManager.GetString("AppUrl", resourceCulture);
            }
        }
        
        internal static string BrandedAppName {
            get {
                return ResourceManager.GetString("BrandedAppName", resourceCulture);
            }
        }
        
        internal static string LicenseStatement {
            get {
                return ResourceManager.GetString("LicenseStatement", resourceCulture);
            }
        }
        
        internal static string PurchaseUrl {
            get {
                return ResourceManager.GetString("PurchaseUrl", resourceCulture);
            }
        }
        
        internal static string ReleaseNotesPath {
            get {
                return ResourceManager.GetString("ReleaseNotesPath", resourceCulture);
            }
        }
        
        internal static string SupportCenterUrl {
            get {
                return ResourceManager.GetString("SupportCenterUrl", resourceCulture);
            }
        }
        
        internal static string UpgradeUrl {
            get {
                return ResourceManager.GetString("UpgradeUrl", resourceCulture);
            }
        }
        
        internal static string UpSellName {
            get {
                return ResourceManager.GetString("UpSellName", resourceCulture);
            }
        }
        
        internal static string UsersManualPath {
            get {
                return ResourceManager.GetString("UsersManualPath", resourceCulture);
            }
        }
        
        internal static string VendorId {
            get {
                return ResourceManager.GetString("VendorId", resourceCulture);
            }
        }
        
        internal static string VendorLegalName {
            get {
                return ResourceManager.GetString("VendorLegalName", resourceCulture);
            }
        }
        
        internal static string VendorName {
            get {
                return ResourceManager.GetString("VendorName", resourceCulture);
            }
        }
        
        internal static string VendorUrl {
            get {
                return ResourceManager.GetString("VendorUrl", resourceCulture);
            }
        }
    }
}
