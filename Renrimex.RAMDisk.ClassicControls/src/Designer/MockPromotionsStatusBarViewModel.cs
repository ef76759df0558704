/*
 * Adds promotion members on top of the inherited mock status bar. Promotions are always shown, and
 * the offer command reuses the inherited dummy command.
 */
using System.Windows.Input;
using Renrimex.RAMDisk.Interfaces.Models;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.ViewModels;

namespace Renrimex.RAMDisk.ClassicControls.Designer
{
	[UsedImplicitly]
	internal class MockPromotionsStatusBarViewModel : MockStatusBarViewModel, IPromotionsViewModel
	{
		/// <summary>
		/// One collection instance, returned by every read of Promotions.
		/// </summary>
		private readonly PromotionCollection _promotions = new PromotionCollection();

		public MockPromotionsStatusBarViewModel() {}

		// IPromotionsViewModel Members
		public ICommand OfferPromotions
		{
			// DummyCommand is inherited from MockStatusBarViewModel.
			get { return DummyCommand; }
		}

		public PromotionCollection Promotions
		{
			get { return _promotions; }
		}

		public bool ShowPromotions
		{
			get { return true; }
		}
	}
}
