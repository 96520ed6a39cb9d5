using Connecter.Controls;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels.ImageComparer;

namespace Connecter.Components.ImageComparer
{
	/// <summary>
	/// Shows two images side by side with their differences, through the view model exported as
	/// "ImageComparerViewModel".
	/// </summary>
	public partial class ImageComparerWindow : FullScreenWindowBase
	{
		public ImageComparerWindow()
		{
			InitializeComponent();
		}

		private IImageComparerViewModel ViewModel
		{
			get { return DataContext as IImageComparerViewModel; }
		}

		/// <summary>
		/// Hands the two items to the view model; the second may be null, when the user picks it
		/// in the window.
		/// </summary>
		internal void InitViewModel(IBaseItem firstItem, IBaseItem secondItem)
		{
			ViewModel.InitializeViewModel(firstItem, secondItem);
		}
	}
}
