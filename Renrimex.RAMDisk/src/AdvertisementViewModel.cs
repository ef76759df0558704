/*
 * Shows an advertisement image and a buy-now command, both taken from the branding supplied by the
 * injected application services. The constructor reads the image URI once, the command opens the
 * branding's click URL, and Displayed records the current UTC time as the last pop-under display
 * time in the application settings.
 */
using System;
using System.Windows.Input;
using Renrimex.ObjectModel;
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.ViewModels;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk
{
	[Export(typeof(IAdvertisementViewModel))]
	internal sealed class AdvertisementViewModel : ViewModelBase<AdvertisementViewModel>, IAdvertisementViewModel
	{
		private readonly IApplicationServices _applicationServices;
		/// <summary>
		/// Set once in the constructor; the private setter skips change notification when the new
		/// URI equals the current one.
		/// </summary>
		private Uri _advertisementImageUri;

		public Uri AdvertisementImage
		{
			get { return _advertisementImageUri; }
			private set
			{
				if (Equals(value, _advertisementImageUri))
				{
					return;
				}

				_advertisementImageUri = value;
				OnPropertyChanged(() => AdvertisementImage);
			}
		}

		public ICommand BuyNow
		{
			get
			{
				// The click URL is read from Branding each time the command runs, not cached at
				// construction.
				return CommandFor(s => s.BuyNow, c =>
					c.WithAction(() => ApplicationServices.OpenWebpage(Branding.AdvertisementClickUrl)));
			}
		}

		public void Displayed()
		{
			// Stored in UTC, so comparisons against this timestamp do not depend on the machine's
			// time zone.
			ApplicationServices.ApplicationSettings.LastPopUnderDisplayTime = DateTime.UtcNow;
		}

		private IApplicationServices ApplicationServices
		{
			get { return _applicationServices; }
		}

		private IBranding Branding
		{
			get { return ApplicationServices.Branding; }
		}

		[ImportingConstructor]
		public AdvertisementViewModel(IApplicationServices applicationServices)
		{
			_applicationServices = applicationServices;
			// Logger is set before AdvertisementImage so a logger already exists when the property
			// setter raises change notification.
			Logger = ApplicationServices.LogManager.GetLogger(GetType());
			AdvertisementImage = Branding.AdvertisementImageUrl;
		}
	}
}
