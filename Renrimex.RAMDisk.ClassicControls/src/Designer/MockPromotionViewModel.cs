/*
 * Supplies fixed promotion text, button labels and a single command, for previewing a promotion
 * view.
 */
using System.Windows.Input;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.ViewModels;

namespace Renrimex.RAMDisk.ClassicControls.Designer
{
	[UsedImplicitly]
	public class MockPromotionViewModel : IPromotionViewModel
	{
		/// <summary>
		/// Accept returns this one instance on every read.
		/// </summary>
		private readonly ICommand _dummyCommand = MockCommandSource.DummyCommand();

		public string Title
		{
			get { return "Promotion Title"; }
		}

		public string Body
		{
			get
			{
				// A long fixed paragraph, returned unchanged on every read.
				return
					"Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.";
			}
		}

		public string AcceptLabel
		{
			get { return "Accept"; }
		}

		/// <summary>
		/// This class exposes no decline command, only its label.
		/// </summary>
		public string DeclineLabel
		{
			get { return "No Thanks"; }
		}

		public ICommand Accept
		{
			get { return _dummyCommand; }
		}

		public bool PreserveOffer
		{
			// Constant false, so a bound view always sees the offer as not preserved.
			get { return false; }
		}
	}
}
