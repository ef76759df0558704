/*
 * Stands in for the purchase-code redemption view, with fixed status values, one dummy command for
 * both actions and no validation errors. The four code parts and the full code are plain
 * auto-properties. They keep whatever is written but raise no change notification, because
 * PropertyChanged drops subscribers. The close events ignore handlers too, so nothing reacts to
 * them.
 */
using System;
using System.Windows.Input;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Utility;
using Renrimex.RAMDisk.Interfaces.ViewModels;
using System.ComponentModel;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;

namespace Renrimex.RAMDisk.ClassicControls.Designer
{
	[UsedImplicitly]
	public class MockRedeemKeyViewModel : IRedeemKeyViewModel
	{
		private readonly ICommand _dummyCommand = MockCommandSource.DummyCommand();
		/// <summary>
		/// Ordering an empty array gives the empty IOrderedEnumerable that Errors must return; the
		/// key lambda never runs because there are no elements.
		/// </summary>
		private readonly IOrderedEnumerable<ErrorInfo> _errorList = new ErrorInfo[0].OrderBy(e => e);
		/// <summary>
		/// Source of the icon returned by AppIcon.
		/// </summary>
		private readonly MockBranding _branding = new MockBranding();

		public MockRedeemKeyViewModel() {}

		public ImageSource AppIcon
		{
			get { return _branding.AppIcon; }
		}

		public string StatusText
		{
			get { return "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua."; }
		}

		public bool StatusIsIndeterminate
		{
			get { return false; }
		}

		public double StatusProgress
		{
			get { return 0.42; }
		}

		public string PurchaseCodePart1 { get; set; }

		public string PurchaseCodePart2 { get; set; }

		public string PurchaseCodePart3 { get; set; }

		public string PurchaseCodePart4 { get; set; }

		public string PurchaseCode { get; set; }

		public bool CanEditPurchaseCode
		{
			get { return true; }
		}

		public ICommand Redeem
		{
			get { return _dummyCommand; }
		}

		/// <summary>
		/// Redeem and Cancel share the same command instance.
		/// </summary>
		public ICommand Cancel
		{
			get { return _dummyCommand; }
		}

		/// <summary>
		/// Does nothing, so no cleanup follows a close.
		/// </summary>
		public void OnViewClosed() {}

		/// <summary>
		/// Empty accessors discard every handler, so subscribing works but the event never fires.
		/// </summary>
		public event EventHandler CloseView
		{
			add { }
			remove { }
		}
		
		public event EventHandler ViewClosed
		{
			add { }
			remove { }
		}

		/// <summary>
		/// Returns an empty string for every column name, which IDataErrorInfo consumers read as no
		/// error.
		/// </summary>
		public string this[string columnName]
		{
			get { return string.Empty; }
		}

		public string Error
		{
			get { return string.Empty; }
		}

		public bool HasErrors
		{
			get { return false; }
		}

		public IOrderedEnumerable<ErrorInfo> Errors
		{
			get { return _errorList; }
		}

		public IEnumerable<string> DistinctErrorMessages
		{
			get { return Enumerable.Empty<string>(); }
		}

		public event PropertyChangedEventHandler PropertyChanged
		{
			add {  }
			remove { }
		}
	}
}
