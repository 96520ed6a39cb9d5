#region Using Directives


using Connecter.Components.Lightbox;
using Connecter.Model.BusinessObjects.WebProducts;

#endregion

namespace Connecter.ViewModels
{
	/// <summary>
	/// Represents a gallery within the details page of a web product.
	/// </summary>
	internal class DCWebProductDetailsGalleryViewModel : WebProductDetailsGalleryViewModelBase
	{

		#region Constructor

		/// <summary>
		/// Creates a new instance of the <see cref="DCWebProductDetailsGalleryViewModel"/> class.
		/// </summary>
		/// <param name="webproduct">Web product being acted upon.</param>
		public DCWebProductDetailsGalleryViewModel(IDCWebProduct webproduct, WebProductDetailsViewModel containingVM, ILightboxPresenterService lightboxPresenterService)
			: base(webproduct, containingVM, lightboxPresenterService)
		{
		}

		#endregion

	}
}
