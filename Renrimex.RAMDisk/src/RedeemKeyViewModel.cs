/*
 * Lets a user enter a purchase code of four numeric groups, checks it, and sends it as the
 * "license_key" query parameter when downloading a license file. The four groups are kept in one
 * array. PurchaseCode joins the non-blank groups with hyphens when read. When set, it splits the
 * first NNNN-NNNN-NNNN-NNNN pattern it finds back into the groups, or clears all four. Errors for
 * each group and for the whole code are reported through IDataErrorInfo. After a download,
 * LicenseUpdated either runs the host's Register command or shows a success message, then calls
 * the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;
using Renrimex.RAMDisk.Interfaces.ViewModels;

namespace Renrimex.RAMDisk
{
    [Export(typeof (IRedeemKeyViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class RedeemKeyViewModel : LicenseDownloadViewModelBase<RedeemKeyViewModel>,
                                             IRedeemKeyViewModel,
                                             IExtendedErrorInfo
    {
        /// <summary>
        /// Holds the four code groups; index i holds PurchaseCodePart(i+1). Entries may be null.
        /// </summary>
        private readonly string[] _purchaseCodeParts = new string[4];
        /// <summary>
        /// The \b anchors let a code be picked out of surrounding text; "key: 1234-5678-9012-3456."
        /// gives the four groups.
        /// </summary>
        private static readonly Regex EmbeddedPurchaseCodeRegex = new Regex(@"\b(\d{4})-(\d{4})-(\d{4})-(\d{4})\b");
        private static readonly Regex CompletePurchaseCodeRegex = new Regex(@"^(\d{4})-(\d{4})-(\d{4})-(\d{4})$");
        /// <summary>
        /// Matches an unfinished code: one to four digits, then up to three hyphenated groups of
        /// one to four digits. "1234-56" matches, but "12345" does not.
        /// </summary>
        private static readonly Regex PartialPurchaseCodeRegex = new Regex(@"^(\d{1,4})(-(\d{1,4})){0,3}$");
        /// <summary>
        /// The empty string matches, so a blank group is not an error here. The whole-code check
        /// reports a missing code instead.
        /// </summary>
        private static readonly Regex PurchaseCodePartRegex = new Regex(@"^(\d{4})?$");

        [ImportingConstructor]
        internal RedeemKeyViewModel(IApplicationServices applicationServices)
            : base(applicationServices)
        {
            // A code is filled in only for a licensed, non-commercial install. Otherwise the empty
            // string goes through the setter, which leaves all groups null.
            PurchaseCode = ApplicationServices.License.IsLicensed && !ApplicationServices.License.IsCommercial ? ApplicationServices.License.PurchaseCode : "";
        }

        string IDataErrorInfo.this[string columnName]
        {
            // Errors for each property come from ColumnError.
            get { return ColumnError(columnName); }
        }

        string IDataErrorInfo.Error
        {
            // The object-level error is always empty; all errors are reported for each property.
            get { return string.Empty; }
        }

        protected override void AddQueryParameters(IDownloader downloader)
        {
            // The joined form drops blank groups, so the groups "1234", null, "9012", "3456" send
            // "1234-9012-3456".
            downloader.AddQueryParameter("license_key", PurchaseCode);
            base.AddQueryParameters(downloader);
        }

        protected override void SetBaseUrl(IDownloader downloader)
        {
            downloader.BaseUrl = ApplicationServices.Branding.LicenseUrl;
        }

        protected override void LicenseUpdated()
        {
            var license = ApplicationServices.License;
            var appName = ApplicationServices.Branding.AppName;
            var title = appName + @" License Retrieved";
            // Registration runs only when the host allows it and the license is not yet
            // registered. In every other case the user gets the success message.
            if (HostCommands.Register.CanExecute(null)
                &&  !license.IsRegistered)
            {
                HostCommands.Register.Execute(null);
            }
            else
            {
                ApplicationServices.ShowMessage(
                    title,
                    appName + @" license file download successful!");
            }
            base.LicenseUpdated();
        }

        string ValidatePart(int i)
        {
            var str = _purchaseCodeParts[i];
            // A null group counts as empty, so a group that was never entered passes this check.
            if (!PurchaseCodePartRegex.IsMatch(str ?? ""))
            {
                return String.Format(CultureInfo.InvariantCulture, "4-digit number required (code part {0})", i + 1);
            }
            return "";
        }

        /// <summary>
        /// This property has no field of its own. It is derived from the four groups, which are
        /// listed as its dependencies.
        /// </summary>
        [DependsOn("PurchaseCodePart1", "PurchaseCodePart2", "PurchaseCodePart3", "PurchaseCodePart4")]
        public string PurchaseCode
        {
            get
            {
                // Blank groups are skipped, not kept as empty slots. The groups "1234", "",
                // "5678", null join to "1234-5678".
                return string.Join("-", _purchaseCodeParts.Where(s => !string.IsNullOrWhiteSpace(s)));
            }
            set
            {
                // Only the first match is used. If nothing matches, all groups are set to null, so
                // assigning text that can't be parsed erases what was entered.
                var m = EmbeddedPurchaseCodeRegex.Match(value ?? "");
                if (m.Success)
                {
                    PurchaseCodePart1 = m.Groups[1].Value;
                    PurchaseCodePart2 = m.Groups[2].Value;
                    PurchaseCodePart3 = m.Groups[3].Value;
                    PurchaseCodePart4 = m.Groups[4].Value;
                }
                else
                {
                    PurchaseCodePart1 = null;
                    PurchaseCodePart2 = null;
                    PurchaseCodePart3 = null;
                    PurchaseCodePart4 = null;
                }
            }
        }

        [UsedImplicitly]
        [Pure]
        string PurchaseCode_Validate()
        {
            // There are three outcomes. An empty code is missing, a full pattern gives null (no
            // error), and anything else is incomplete or invalid. "1234-567" is incomplete, while
            // "12ab" is invalid.
            if (!string.IsNullOrEmpty(PurchaseCode))
            {
                if (!CompletePurchaseCodeRegex.IsMatch(PurchaseCode))
                {
                    return PartialPurchaseCodeRegex.IsMatch(PurchaseCode) ? "Purchase code is incomplete" : "Purchase code is invalid";
                }
                return null;
            }
            return "Purchase code is missing";
        }

        [ValidationHelper("ValidatePart")]
        [Pure]
        string PurchaseCodePart1_Validate()
        {
            return ValidatePart(0);
        }

        [ValidationHelper("ValidatePart")]
        [Pure]
        string PurchaseCodePart2_Validate()
        {
            return ValidatePart(1);
        }

        [ValidationHelper("ValidatePart")]
        [Pure]
        string PurchaseCodePart3_Validate()
        {
            return ValidatePart(2);
        }

        [ValidationHelper("ValidatePart")]
        [Pure]
        string PurchaseCodePart4_Validate()
        {
            return ValidatePart(3);
        }

        public string PurchaseCodePart1
        {
            get { return _purchaseCodeParts[0]; }
            set
            {
                // Returning early leaves StatusText alone and raises no change notice when the
                // value is the same.
                if (value == _purchaseCodeParts[0])
                    return;

                // An edit clears the status left over from an earlier attempt.
                StatusText = "";
                _purchaseCodeParts[0] = value;
                OnPropertyChanged(() => PurchaseCodePart1);
            }
        }

        public string PurchaseCodePart2
        {
            get { return _purchaseCodeParts[1]; }
            set
            {
                if (value == _purchaseCodeParts[1])
                    return;

                StatusText = "";
                _purchaseCodeParts[1] = value;
                OnPropertyChanged(() => PurchaseCodePart2);
            }
        }

        public string PurchaseCodePart3
        {
            get { return _purchaseCodeParts[2]; }
            set
            {
                if (value == _purchaseCodeParts[2])
                    return;

                StatusText = "";
                _purchaseCodeParts[2] = value;
                OnPropertyChanged(() => PurchaseCodePart3);
            }
        }

        public string PurchaseCodePart4
        {
            get { return _purchaseCodeParts[3]; }
            set
            {
                if (value == _purchaseCodeParts[3])
                    return;

                StatusText = "";
                _purchaseCodeParts[3] = value;
                OnPropertyChanged(() => PurchaseCodePart4);
            }
        }
        
        [DependsOn("BackgroundTaskProgress")]
        public bool CanEditPurchaseCode
        {
            // Editing is locked while background task progress exists. The dependency makes this
            // value update when the progress changes.
            get { return BackgroundTaskProgress == null; }
        }

        IEnumerable<string> IExtendedErrorInfo.DistinctErrorMessages
        {
            // The explicit interface member forwards to the DistinctErrorMessages inherited from
            // the base class.
            get { return DistinctErrorMessages; }
        }
    }
}
