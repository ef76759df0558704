using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Security;

using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk
{
	/// <summary>
	/// The license held in a license file, or in the bytes the license server sent. A license counts only when its
	/// signature verifies against the vendor's key. No vendor key is built into this program, so no license verifies:
	/// the program runs unlicensed, and the unlicensed restrictions apply.
	/// </summary>
	public sealed class License : ILicense
	{
		/// <summary>
		/// The license file's name; without a path, the license file is this file in the program's folder.
		/// </summary>
		public const String DefaultFileName = "License.lic";

		/// <summary>
		/// Lengths are in bytes; data of 144 to 16384 bytes inclusive passes both length checks.
		/// </summary>
		const Int32 MinLength = 144;	// the minimum license length, as LicenseDownloadViewModelBase checks it
		const Int32 MaxLength = 16 * 1024;

		public License(IApplicationServices applicationServices)
			: this(applicationServices, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultFileName))
		{
		}

		public License(IApplicationServices applicationServices, String path)
		{
			_applicationServices = applicationServices;
			LicenseFilePath = path;
			Refresh();
		}

		public License(IApplicationServices applicationServices, Byte[] data)
		{
			_applicationServices = applicationServices;
			_data = data;
			Refresh();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public Boolean IsLicensed { get; private set; }

		public String LicenseFilePath { get; private set; }

		// What a verified license states; as no license verifies, none states anything.
		public String PurchaseCode { get { return String.Empty; } }

		public String EmailAddress { get { return String.Empty; } }

		public Boolean IsCommercial { get { return false; } }

		public Boolean IsRegistered { get { return false; } }

		public UInt32? RestrictDiskMegabytes { get { return null; } }

		public Boolean HasRestrictions
		{
			// IsLicensed is only ever set from Verify, which returns false, so this is always
			// true.
			get { return !IsLicensed || RestrictDiskMegabytes.HasValue; }
		}

		public Boolean V41FeaturesVisible
		{
			// Unlicensed, each feature set's visibility rests on its branding flag alone.
			get { return IsLicensed || _applicationServices.Branding.V41FeaturesAlwaysVisible; }
		}

		public Boolean V42FeaturesVisible
		{
			get { return IsLicensed || _applicationServices.Branding.V42FeaturesAlwaysVisible; }
		}

		public Boolean V44FeaturesVisible
		{
			get { return IsLicensed || _applicationServices.Branding.V44FeaturesAlwaysVisible; }
		}

		public Boolean IsLicenseUpdateInProgress { get; private set; }

		/// <summary>
		/// Reads the license again (the license file may have been replaced) and verifies it.
		/// </summary>
		public void Refresh()
		{
			IsLicenseUpdateInProgress = true;
			// Cleared first, so ShowErrors describes only the latest refresh.
			_error = null;
			// Bytes given to the constructor take precedence; the file is read only when there are
			// none.
			Byte[] data = _data ?? ReadLicenseFile();
			IsLicensed = data != null && Verify(data);
			// An empty name tells listeners that every property may have changed. It is raised
			// while IsLicenseUpdateInProgress is still true, and that flag is announced separately
			// once it is cleared.
			OnPropertyChanged(String.Empty);
			IsLicenseUpdateInProgress = false;
			OnPropertyChanged("IsLicenseUpdateInProgress");
		}

		/// <summary>
		/// Tells the user what is wrong with the license, if there is one; without a license file there is nothing to tell.
		/// </summary>
		public void ShowErrors()
		{
			if(_error == null)
			{
				return;
			}

			_applicationServices.ShowMessage(
				"License Error",
				String.Format(CultureInfo.InvariantCulture,
					"The license {0} is not valid: {1}.\n\n{2} runs unlicensed.",
					LicenseFilePath == null ? "downloaded" : "file " + LicenseFilePath,
					_error,
					_applicationServices.Branding.AppName));
		}

		Byte[] ReadLicenseFile()
		{
			// A missing file sets no error, so ShowErrors stays silent when no license file is
			// present.
			if(!File.Exists(LicenseFilePath))
			{
				return null;
			}

			try
			{
				return File.ReadAllBytes(LicenseFilePath);
			}
			catch(Exception e) when (e is IOException || e is UnauthorizedAccessException || e is SecurityException)
			{
				_error = "it could not be read (" + e.Message + ")";
				return null;
			}
		}

		/// <summary>
		/// Checks the license's signature against the vendor's key. This program holds no vendor key, so no signature
		/// can be checked and no license verifies.
		/// </summary>
		Boolean Verify(Byte[] data)
		{
			// Length is tested first, so the message names the most specific reason. Every branch
			// still returns false.
			if(data.Length < MinLength)
			{
				_error = "it is too short";
			}
			else if(data.Length > MaxLength)
			{
				_error = "it is too long";
			}
			else
			{
				_error = "its signature could not be verified";
			}
			return false;
		}

		void OnPropertyChanged(String propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if(handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		readonly IApplicationServices _applicationServices;
		readonly Byte[] _data;
		String _error;
	}
}
