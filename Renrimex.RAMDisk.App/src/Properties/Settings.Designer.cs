namespace Renrimex.RAMDisk.App.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator",
        "16.6.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings) (global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CallUpgrade
        {
            get { return ((bool) (this["CallUpgrade"])); }
            set { this["CallUpgrade"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideAmdMemoryDetectedMessage
        {
            get { return ((bool) (this["HideAmdMemoryDetectedMessage"])); }
            set { this["HideAmdMemoryDetectedMessage"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideAmdMemoryNotDetectedMessage
        {
            get { return ((bool) (this["HideAmdMemoryNotDetectedMessage"])); }
            set { this["HideAmdMemoryNotDetectedMessage"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0001-01-01T00:00:00")]
        public global::System.DateTime LastPopUnderDisplayTime
        {
            get { return ((global::System.DateTime) (this["LastPopUnderDisplayTime"])); }
            set { this["LastPopUnderDisplayTime"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection PromotionsOffered
        {
            get { return ((global::System.Collections.Specialized.StringCollection) (this["PromotionsOffered"])); }
            set { this["PromotionsOffered"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AdvancedSettingsConfigured
        {
            get { return ((bool) (this["AdvancedSettingsConfigured"])); }
            set { this["AdvancedSettingsConfigured"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AdvancedSettingsEnabled
        {
            get { return ((bool) (this["AdvancedSettingsEnabled"])); }
            set { this["AdvancedSettingsEnabled"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ManuallySetTimeout
        {
            get { return ((bool) (this["ManuallySetTimeout"])); }
            set { this["ManuallySetTimeout"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SaveImageNowPath
        {
            get { return ((string) (this["SaveImageNowPath"])); }
            set { this["SaveImageNowPath"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public uint TimeoutSeconds
        {
            get { return ((uint) (this["TimeoutSeconds"])); }
            set { this["TimeoutSeconds"] = value; }
        }
    }
}
