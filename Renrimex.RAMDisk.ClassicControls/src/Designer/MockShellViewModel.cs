/*
 * Assembles mock data for the shell view from a branding mock, a volume mock and the hardware-info
 * mock. It adds shell commands and flags to the promotion and status-bar members it inherits.
 * Every command property returns the inherited DummyCommand. The flags describe an unlicensed,
 * upgradeable install that still needs registration, with the hardware tab shown.
 */
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.ViewModels;
using System.Windows.Input;
using System.Windows.Media;

namespace Renrimex.RAMDisk.ClassicControls.Designer
{
	[UsedImplicitly]
	internal sealed class MockShellViewModel : MockPromotionsStatusBarViewModel, IShellViewModel
	{
		/// <summary>
		/// Supplies icon, title, sidebar image, up-sell name and colours, plus the vendor name used
		/// in VendorWebsiteTitle.
		/// </summary>
		private readonly MockBranding _branding = new MockBranding();
		private readonly MockVolumeViewModel _volume = new MockVolumeViewModel();
		/// <summary>
		/// Created once, so HWInfoViewModel returns the same instance on every read.
		/// </summary>
		private readonly MockHWInfoViewModel _hwInfoViewModel = new MockHWInfoViewModel();

		public MockShellViewModel() {}

		/// <summary>
		/// Has no startup work, whatever the value of interactive.
		/// </summary>
		public void OnStartup(bool interactive) {}

		#region IShellViewModel Members

		public ImageSource AppIcon
		{
			get { return _branding.AppIcon; }
		}

		public string AppTitle
		{
			get { return _branding.AppTitle; }
		}

		public ICommand BuyNow
		{
			get { return DummyCommand; }
		}

		public bool CanUpgrade
		{
			get { return true; }
		}

		public ICommand EnterLicenseKey
		{
			get { return DummyCommand; }
		}

		public IHWInfoViewModel HWInfoViewModel
		{
			get { return _hwInfoViewModel; }
		}

		/// <summary>
		/// Combined with CanUpgrade and NeedRegistration being true, the view shows the unlicensed
		/// state.
		/// </summary>
		public bool IsLicensed
		{
			get { return false; }
		}

		public ICommand OpenAppWebsite
		{
			get { return DummyCommand; }
		}

		public ICommand OpenSupportCenter
		{
			get { return DummyCommand; }
		}

		public string UpSellName
		{
			get { return _branding.UpSellName; }
		}

		public ICommand ShowAbout
		{
			get { return DummyCommand; }
		}

		public bool ShowHardwareTab
		{
			get { return true; }
		}

		public ICommand ShowUsersManual
		{
			get { return DummyCommand; }
		}

		public ICommand ShowReleaseNotes
		{
			get { return DummyCommand; }
		}

		public ImageSource SidebarImage
		{
			get { return _branding.SidebarImage; }
		}

		public Brush ThemeUpSellBackground
		{
			get { return _branding.ThemeUpSellBackground; }
		}

		public Brush ThemeUpSellForeground
		{
			get { return _branding.ThemeUpSellForeground; }
		}

		public ICommand UpgradeNow
		{
			get { return DummyCommand; }
		}

		public bool NeedRegistration
		{
			get { return true; }
		}

		public ICommand RegisterNow
		{
			get { return DummyCommand; }
		}

		public string VendorWebsiteTitle
		{
			// Concatenated on each read; a vendor name of "X" gives "X Website".
			get { return _branding.VendorName + " Website"; }
		}

		public IVolumeViewModel Volume
		{
			get { return _volume; }
		}
		#endregion
	}
}
