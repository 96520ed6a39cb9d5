/*
 * Window whose code only loads its XAML over the shared base.
 */
using System.Windows;

namespace Connecter.Views
{
	public partial class AutoAssignPreviewsMainWindow : AutoAssignPreviewsWindowBase
	{
		public AutoAssignPreviewsMainWindow()
		{
			InitializeComponent();
		}
	}
}
