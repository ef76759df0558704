/*
 * Settings model that raises PropertyChanged. Most values can be read and written.
 * ShowHardwareTab, TestPromotions, LicenseServerTestId and PromotionsOffered can only be read.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using Renrimex.RAMDisk.Interfaces.Annotations;

    /// <summary>
    ///     Represents the user's settings and the application's configuration.
    /// </summary>
    [PublicAPI]
    public interface IApplicationSettings : INotifyPropertyChanged
    {
        bool AdvancedSettingsConfigured { get; set; }

        bool AdvancedSettingsEnabled { get; set; }

        bool ShowHardwareTab { get; }

        bool TestPromotions { get; }

        bool HideAmdMemoryDetectedMessage { get; set; }

        bool HideAmdMemoryNotDetectedMessage { get; set; }

        DateTime LastPopUnderDisplayTime { get; set; }

        string LicenseServerTestId { get; }

        bool ManuallySetTimeout { get; set; }

        /// <summary>
        /// Only the reference cannot be replaced; the StringCollection itself can still be changed.
        /// </summary>
        StringCollection PromotionsOffered { get; }

        string SaveImageNowPath { get; set; }

        /// <summary>
        /// A uint, so a negative timeout cannot be stored.
        /// </summary>
        uint TimeoutSeconds { get; set; }

        void PromotionOffered(string signature);
    }
}
