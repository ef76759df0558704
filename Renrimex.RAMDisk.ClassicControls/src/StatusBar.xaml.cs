/*
 * Code-behind for a WPF user control whose constructor only loads its markup-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Renrimex.RAMDisk.ClassicControls {
	/// <summary>
	/// StatusBar
	/// </summary>
	public partial class StatusBar : UserControl {
		#region Constructor(s)
		public StatusBar() {
			// Builds the child elements from the XAML; the control shows nothing without this
			// call.
			InitializeComponent();
		}
		#endregion Constructor(s)
	}
}
