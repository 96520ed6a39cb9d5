/*
 * Abstract implementation of IItemPreviewImagesDataProvider whose members do no work. Each returns
 * the default of its return type: null for the string and the Task-returning methods, and the
 * default enum value from GetStorageType. Awaiting one of these null tasks would throw
 * NullReferenceException.
 */
using Connecter.Cryptography;
using Connecter.Model.BusinessObjects;
using Connecter.Model;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter.DataAccess
{
	internal abstract class IItemPreviewImagesDataProviderContract : IItemPreviewImagesDataProvider
	{
		public ImageStorageType GetStorageType (ICustomImagePreview preview)
		{
			return default (ImageStorageType);
		}

		public string GetStorageLocation (ICustomImagePreview preview)
		{
			return null;
		}

		public Task<BitmapSource> GetFullSizeImageAsync (ICustomImagePreview preview, ImageGenerationOptions imageGenerationOptions, CancellationToken cancellation)
		{
			return null;
		}

		public Task<BitmapSource> GetThumbnailAsync (ICustomImagePreview preview, CancellationToken cancellation)
		{
			return null;
		}

		public Task<IEnumerable<MD5Hash>> GetStoredImagesHashesForItemAsync (IBaseItem item)
		{
			return null;
		}
	}
}
