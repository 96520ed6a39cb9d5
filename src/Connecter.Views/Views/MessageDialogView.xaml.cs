using Connecter.Controls;

namespace Connecter.Views
{
	/// <summary>
	/// Interaction logic for MessageDialogView.xaml
	/// </summary>
	public partial class MessageDialogView : MessageDialog
    {
		/// <summary>
		/// InitializeComponent loads the XAML; named elements are null before it runs.
		/// </summary>
		public MessageDialogView()
		{
			this.InitializeComponent();
		}
	}
}
