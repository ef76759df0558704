/*
 * Supplies the About box. Most properties pass straight through to IBranding or ILicense, and each
 * get reads them again from the application services, so a replaced license or branding shows on
 * the next read. Two commands open the developer's and the vendor's web pages through the host. A
 * few properties are derived: who the license is for, and whether to show the developer link and
 * the license statement.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;
using Renrimex.RAMDisk.Interfaces.ViewModels;

namespace Renrimex.RAMDisk
{
	/// <summary>
	/// The About box: the product, its vendor and developer from the branding, and the license
	/// </summary>
	internal sealed class AboutViewModel : ViewModelBase<AboutViewModel>, IAboutViewModel
	{
		private readonly IApplicationServices _applicationServices;

		public AboutViewModel(IApplicationServices applicationServices)
		{
			_applicationServices = applicationServices;
			// The logger is named after the runtime type.
			Logger = ApplicationServices.LogManager.GetLogger(GetType());
		}

		private IApplicationServices ApplicationServices
		{
			get { return _applicationServices; }
		}

		private IBranding Branding
		{
			get { return ApplicationServices.Branding; }
		}

		private ILicense License
		{
			get { return ApplicationServices.License; }
		}

		public string BrandedAppName
		{
			get { return Branding.BrandedAppName; }
		}

		public string Copyright
		{
			get { return Branding.Copyright; }
		}

		public string DeveloperName
		{
			get { return Branding.DeveloperName; }
		}

		public Uri DeveloperUrl
		{
			get { return Branding.DeveloperUrl; }
		}

		public bool IsCommercial
		{
			get { return License.IsCommercial; }
		}

		public bool IsLicensed
		{
			get { return License.IsLicensed; }
		}

		public string LicenseStatement
		{
			// A null statement becomes an empty string, so bindings never see null.
			get { return Branding.LicenseStatement ?? string.Empty; }
		}

		public ImageSource Logo
		{
			get { return Branding.Logo; }
		}

		public ICommand OpenDeveloperUrl
		{
			// The action reads DeveloperUrl only when the command runs, not when the command is
			// created.
			get { return CommandFor(s => s.OpenDeveloperUrl, c => c.WithAction(() => ApplicationServices.OpenWebpage(DeveloperUrl))); }
		}

		public ICommand OpenVendorUrl
		{
			get { return CommandFor(s => s.OpenVendorUrl, c => c.WithAction(() => ApplicationServices.OpenWebpage(VendorUrl))); }
		}

		public string LicensedTo
		{
			get
			{
				// Without a license, the fixed text is shown, and neither the purchase code nor
				// the email address is read.
				if (!License.IsLicensed)
				{
					return "Unlicensed";
				}

				// A commercial license is identified by its purchase code, any other by its email
				// address.
				return License.IsCommercial ? License.PurchaseCode : License.EmailAddress;
			}
		}

		public bool ShowDeveloperUrl
		{
			// An ordinal string comparison: when the developer and the vendor share a name, the
			// developer link would repeat the vendor and is hidden.
			get { return DeveloperName != VendorName; }
		}

		public bool ShowLicenseStatement
		{
			// Uses the same null-or-empty test as the LicenseStatement fallback, so an empty
			// statement is never shown.
			get { return !string.IsNullOrEmpty(Branding.LicenseStatement); }
		}

		public string VendorLegalName
		{
			get { return Branding.VendorLegalName; }
		}

		public string VendorName
		{
			get { return Branding.VendorName; }
		}

		public Uri VendorUrl
		{
			get { return Branding.VendorUrl; }
		}

		public string Version
		{
			get { return Branding.AppVersionString; }
		}
	}
}
