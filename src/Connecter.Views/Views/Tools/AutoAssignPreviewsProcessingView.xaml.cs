/*
 * Code-behind for a user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace Connecter.Views.Tools
{
	public partial class AutoAssignPreviewsProcessingView : UserControl
	{
		public AutoAssignPreviewsProcessingView()
		{
			InitializeComponent();
		}
	}
}
