/*
 * View model for registering the product with a user name and email address. The base class builds
 * a download request, and this class supplies the registration URL and the license_key, name and
 * email_address query parameters, then reports success or failure once the license has been
 * updated. User name and email live in a static dictionary keyed by property name, so every
 * instance, even though each is created non-shared, sees the same values. The Register command is
 * enabled only when the base redeem check passes and the email address parses with a dotted host.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Windows.Input;
using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.ViewModels;
using Renrimex.Utilities;

namespace Renrimex.RAMDisk
{
    [Export(typeof(IRegisterKeyViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class RegisterKeyViewModel : LicenseDownloadViewModelBase<RegisterKeyViewModel>, IRegisterKeyViewModel
    {
        /// <summary>
        /// Static and keyed only by property name, so values set through one view model instance
        /// are read by every later one.
        /// </summary>
        private static ConcurrentDictionary<string, string> _dataStore = new ConcurrentDictionary<string, string>();

        [ImportingConstructor]
        internal RegisterKeyViewModel(IApplicationServices applicationServices)
            : base(applicationServices)
        {
            // The purchase code is prefilled only for a licensed, non-commercial license;
            // otherwise it starts as an empty string.
            PurchaseCode = (ApplicationServices.License.IsLicensed && !ApplicationServices.License.IsCommercial) 
                            ? ApplicationServices.License.PurchaseCode 
                            : "";
        }

        /// <summary>
        /// Column validation is delegated to ColumnError from the base class, while the
        /// object-level Error below is always empty.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get { return ColumnError(columnName); }
        }

        string IDataErrorInfo.Error
        {
            get { return string.Empty; }
        }

        protected override void AddQueryParameters(IDownloader downloader)
        {
            downloader.AddQueryParameter("license_key", PurchaseCode);
            downloader.AddQueryParameter("name", UserName);
            downloader.AddQueryParameter("email_address", EmailAddress);
            // This class adds its three parameters before the base class adds its own.
            base.AddQueryParameters(downloader);
        }

        protected override void SetBaseUrl(IDownloader downloader)
        {
            downloader.BaseUrl = 
              ApplicationServices.Branding.RegistrationUrl;
        }

        protected override void LicenseUpdated()
        {
            var appName = ApplicationServices.Branding.AppName;

            // Success is judged by License.IsRegistered after the update, and the message is shown
            // before base.LicenseUpdated runs.
            if (!ApplicationServices.License.IsRegistered)
            {
                ApplicationServices.ShowMessage(appName + " Registration Error", "An error occurred during registration. Please try again in a few minutes. If the problem persists, contact support.");
            }

            else
            {
                ApplicationServices.ShowMessage(appName + " Registered", appName + " registration successful!");
            }

            base.LicenseUpdated();
        }



        #region SummaryData
        private static string GetValue(Expression<Func<string>> propertyExpression)
        {
            // GetOrAdd stores "" for a property never set, so UserName and EmailAddress read as ""
            // rather than null.
            return _dataStore.GetOrAdd(propertyExpression.ToPropertyName(), "");
        }
     
        private void SetValue(Expression<Func<string>> propertyExpression, string value)
        {
            // prevVal stays "" when the key is new, so a first set to "" raises no change
            // notification while a first set to "bob" does; on an update it receives the stored
            // value.
            var prevVal = "";

            _dataStore.AddOrUpdate(propertyExpression.ToPropertyName(), value, (key, oldVal) =>
                                                                                   {
                                                                                       prevVal = oldVal;
                                                                                       return value;
                                                                                   });

            if (value != prevVal)
            {
                OnPropertyChanged(propertyExpression);
            }
        }

        public string PurchaseCode { get; private set; }

        public string UserName
        {
            get { return GetValue(() => UserName); }
            set { SetValue(() => UserName, value); }
        }

        public string EmailAddress
        {
            get { return GetValue(() => EmailAddress); }
            set { SetValue(() => EmailAddress, value); }
        }
        #endregion
        #region ValidationRules
        /// <summary>
        /// Returns null with no checks; the email format is enforced through ValidEmailAddress on
        /// the Register command instead of as a field error.
        /// </summary>
        [Pure, UsedImplicitly]
        private string EmailAddress_Validate()
        {
            return null;
        }
        #endregion
        #region CommandProperties
        public ICommand Register
        {
            get
            {
                // Runs RedeemExecute from the base class, but is gated by RegisterCanExecute,
                // which adds the email check.
                return CommandFor(model => model.Register, builder => builder
                    .WithAction(RedeemExecute)
                    .CanExecute(() => RegisterCanExecute));
            }
        }
        #endregion
        #region CommandStates
        private bool ValidEmailAddress(string EmailAddress)
        {
            if (string.IsNullOrEmpty(EmailAddress))
            {
                return false;
            }

            try
            {
                var addr = new MailAddress(EmailAddress);

                if (!addr.Host.Contains("."))
                {
                    // Thrown only to reach the catch block's false return.
                    throw new FormatException();
                }
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// DependsOn names the two inputs that the getter reads.
        /// </summary>
        [DependsOn("RedeemCanExecute", "EmailAddress")]
        private bool RegisterCanExecute
        {
            get { return RedeemCanExecute && ValidEmailAddress(EmailAddress); }
        }
        #endregion
        #region ExplicitInterfaceImplementation
        /// <summary>
        /// Explicit implementation that forwards to the base class's list.
        /// </summary>
        IEnumerable<string> IExtendedErrorInfo.DistinctErrorMessages
        {
            get { return base.DistinctErrorMessages; }
        }
        #endregion
    }
}
