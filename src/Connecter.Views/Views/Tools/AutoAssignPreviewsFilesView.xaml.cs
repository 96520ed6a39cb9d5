/*
 * User control whose view model is attached by ViewModelLocator using the name passed to the
 * constructor. Each handler focuses the named WatermarkTextBox on any visibility change and does
 * nothing when no such box is found.
 */
using System.Windows;
using System.Windows.Controls;
using Connecter.Composition;
using Connecter.Controls;
using sybelio.Presentation.WPF;

namespace Connecter.Views.Tools
{
	public partial class AutoAssignPreviewsFilesView : UserControl
	{
		public AutoAssignPreviewsFilesView(string viewmodel)
		{
			InitializeComponent();
			ViewModelLocator.SetViewModel(this, viewmodel);
		}

		private void OnExactStringIsVisibleChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
		{
			var box = VisualTreeUtil.FindChild<WatermarkTextBox>(this, "exactString");
			box?.Focus();
		}

		private void OnExactStringIgnoreIsVisibleChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
		{
			var box = VisualTreeUtil.FindChild<WatermarkTextBox>(this, "exactStringIgnore");
			box?.Focus();
		}
	}
}
