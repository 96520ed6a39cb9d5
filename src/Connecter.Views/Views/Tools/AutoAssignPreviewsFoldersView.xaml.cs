/*
 * User control whose two handlers react to any IsVisible change by finding the named
 * WatermarkTextBox in its visual tree and focusing it, skipping the call when no box with that
 * name exists.
 */
using System.Windows;
using System.Windows.Controls;
using Connecter.Controls;
using sybelio.Presentation.WPF;

namespace Connecter.Views.Tools
{
	public partial class AutoAssignPreviewsFoldersView : UserControl
	{
		public AutoAssignPreviewsFoldersView()
		{
			InitializeComponent();
		}
			
		private void OnExactStringIgnoreIsVisibleChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
		{
			var box = VisualTreeUtil.FindChild<WatermarkTextBox>(this, "exactStringIgnore");
			box?.Focus();
		}

		private void OnExactStringIsVisibleChangedEventhandler(object sender, DependencyPropertyChangedEventArgs e)
		{
			var box = VisualTreeUtil.FindChild<WatermarkTextBox>(this, "exactString");
			box?.Focus();		
		}
	}
}
