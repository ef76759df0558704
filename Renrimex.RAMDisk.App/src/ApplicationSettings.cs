/*
 * Wraps the generated user-scoped Properties.Settings.Default store behind the exported
 * IApplicationSettings contract, alongside a few read-only values fetched through
 * AppSettings.GetAppSetting. While the stored CallUpgrade flag is true, the constructor migrates
 * settings from a previous version, resets the hide-message flags and pop-under time, optionally
 * empties the offered-promotions list, and saves. Each writable property writes, saves and
 * notifies only when the value actually changes. All instances share the same static settings
 * object, so a change made through one is seen by every other.
 */
namespace Renrimex.RAMDisk.App
{
    // ----- Renrimex Usings ------------------------------------------------------
    using System;
    using System.ComponentModel.Composition;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Linq.Expressions;
    using Interfaces.Models;
    using ObjectModel;
    using Utilities;

    // ----- Framework Usings ----------------------------------------------------
    using MessageBox = System.Windows.MessageBox;
    using MessageBoxButton = System.Windows.MessageBoxButton;
    using MessageBoxImage = System.Windows.MessageBoxImage;
    using MessageBoxResult = System.Windows.MessageBoxResult;

    /// <summary>
    /// Exported for MEF under the interface type, so consumers import IApplicationSettings rather
    /// than this class.
    /// </summary>
    [Export(typeof (IApplicationSettings))]
    public class ApplicationSettings : DataModelBase<ApplicationSettings>, IApplicationSettings
    {
        public ApplicationSettings()
        {
            // Reading CallUpgrade is the first touch of the user settings here, so a corrupt user
            // settings file surfaces at this point as ConfigurationErrorsException.
            try
            {
                // CallUpgrade defaults to true, so it reads true only in a fresh settings file,
                // such as the first run after a version change; once the steps below store false,
                // later constructions return here.
                if (!Properties.Settings.Default.CallUpgrade)
                    return;
            }
            catch (ConfigurationErrorsException ex)
            {
                // The inner exception supplies the path of the bad file; when there is none,
                // execution falls through to the upgrade steps.
                if (ex.InnerException != null)
                {
                    var filename = ((ConfigurationErrorsException) ex.InnerException).Filename;

                    if (MessageBox.Show("RAMDisk Utilty has detected that your user settings file has become corrupted. This may be due to a crash or improper exiting of the program. RAMDisk Utilty must reset your user settings in order to continue.\n\nClick Yes to reset your user settings. Please restart application after reset.\n\nClick No if you wish to attempt manual repair or to rescue information before proceeding.","Corrupt user settings", MessageBoxButton.YesNo, MessageBoxImage.Hand)==MessageBoxResult.Yes)
                        File.Delete(filename);

                    // The process is ended whichever button was pressed, so nothing runs against
                    // the broken file and the user must restart.
                    Process.GetCurrentProcess().Kill();
                }
            }

            // Upgrade copies values saved by a previous version into the current settings before
            // the flag is cleared, so migration happens once per version.
            Properties.Settings.Default.Upgrade();
            Properties.Settings.Default.CallUpgrade = false;

            // These values are reset on every upgrade even if carried over, so hidden memory
            // messages show again and the pop-under timer restarts from DateTime.MinValue.
            Properties.Settings.Default.HideAmdMemoryDetectedMessage = false;
            Properties.Settings.Default.HideAmdMemoryNotDetectedMessage = false;
            Properties.Settings.Default.LastPopUnderDisplayTime = DateTime.MinValue;

            // When the app setting is true, the list is replaced with an empty collection, so
            // every promotion counts as not yet offered.
            if (ResetPromotions)
                Properties.Settings.Default.PromotionsOffered = new System.Collections.Specialized.StringCollection();

            Properties.Settings.Default.Save();
        }

        #region Persisted Settings

        public bool AdvancedSettingsConfigured
        {
            get { return Properties.Settings.Default.AdvancedSettingsConfigured; }
            set
            {
                // An equal value returns early, skipping both the disk write and the notification;
                // the other setters follow the same order of assign, save, notify.
                if (value.Equals(Properties.Settings.Default.AdvancedSettingsConfigured)) return;

                Properties.Settings.Default.AdvancedSettingsConfigured = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => AdvancedSettingsConfigured);
            }
        }

        public bool AdvancedSettingsEnabled
        {
            get { return Properties.Settings.Default.AdvancedSettingsEnabled; }
            set
            {
                if (value.Equals(Properties.Settings.Default.AdvancedSettingsEnabled)) return;

                Properties.Settings.Default.AdvancedSettingsEnabled = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => AdvancedSettingsEnabled);
            }
        }

        private static bool ResetPromotions
        {
            get { return AppSettings.GetAppSetting(()=>ResetPromotions); }
        }

        /// <summary>
        /// Read-only: fetched through AppSettings.GetAppSetting with an expression naming this
        /// property, with no setter and no change notification.
        /// </summary>
        public bool ShowHardwareTab
        {
            get { return AppSettings.GetAppSetting(() => ShowHardwareTab); }
        }

        public bool TestPromotions
        {
            get { return AppSettings.GetAppSetting(() => TestPromotions); }
        }

        public bool HideAmdMemoryDetectedMessage
        {
            get { return Properties.Settings.Default.HideAmdMemoryDetectedMessage; }
            set
            {
                if (value.Equals(Properties.Settings.Default.HideAmdMemoryDetectedMessage)) return;

                Properties.Settings.Default.HideAmdMemoryDetectedMessage = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => HideAmdMemoryDetectedMessage);
            }
        }

        public bool HideAmdMemoryNotDetectedMessage
        {
            get { return Properties.Settings.Default.HideAmdMemoryNotDetectedMessage; }
            set
            {
                if (value.Equals(Properties.Settings.Default.HideAmdMemoryNotDetectedMessage)) return;

                Properties.Settings.Default.HideAmdMemoryNotDetectedMessage = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => HideAmdMemoryNotDetectedMessage);
            }
        }

        public DateTime LastPopUnderDisplayTime
        {
            get { return Properties.Settings.Default.LastPopUnderDisplayTime; }
            set
            {
                if (value.Equals(Properties.Settings.Default.LastPopUnderDisplayTime)) return;

                Properties.Settings.Default.LastPopUnderDisplayTime = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => LastPopUnderDisplayTime);
            }
        }

        public string LicenseServerTestId
        {
            get { return AppSettings.GetAppSetting(()=>LicenseServerTestId); }
        }

        public bool ManuallySetTimeout
        {
            get { return Properties.Settings.Default.ManuallySetTimeout; }
            set
            {
                if (value == Properties.Settings.Default.ManuallySetTimeout) return;

                Properties.Settings.Default.ManuallySetTimeout = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => ManuallySetTimeout);
            }
        }

        public System.Collections.Specialized.StringCollection PromotionsOffered
        {
            // This setting has no default value, so it can be null; a null is replaced on first
            // read with an empty collection assigned back into the settings, which is not saved
            // until some later Save call.
            get { return Properties.Settings.Default.PromotionsOffered ?? (Properties.Settings.Default.PromotionsOffered = new System.Collections.Specialized.StringCollection()); }
        }

        public void PromotionOffered(string signature)
        {
            // Appends without a duplicate check, so the same signature offered twice is stored
            // twice. The notification names the property because StringCollection raises no change
            // events of its own.
            PromotionsOffered.Add(signature);
            Properties.Settings.Default.Save();
            OnPropertyChanged(() => PromotionsOffered);
        }

        public string SaveImageNowPath
        {
            get { return Properties.Settings.Default.SaveImageNowPath; }
            set
            {
                if (value.Equals(Properties.Settings.Default.SaveImageNowPath)) return;

                Properties.Settings.Default.SaveImageNowPath = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => SaveImageNowPath);
            }
        }

        public uint TimeoutSeconds
        {
            get { return Properties.Settings.Default.TimeoutSeconds; }
            set
            {
                if (value.Equals(Properties.Settings.Default.TimeoutSeconds)) return;

                Properties.Settings.Default.TimeoutSeconds = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => TimeoutSeconds);
            }
        }

        #endregion
    }
}
