/*
 * Overload of GetFullSizeImageAsync that passes ImageGenerationOptions.None. All work is done by
 * the provider's own three-argument method.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Model;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter.DataAccess
{
	public static class IItemPreviewImagesDataProviderExtensions
	{
		public static Task<BitmapSource> GetFullSizeImageAsync (this IItemPreviewImagesDataProvider provider, ICustomImagePreview preview, CancellationToken cancellation)
		{
			return provider.GetFullSizeImageAsync (preview, ImageGenerationOptions.None, cancellation);
		}
	}
}
