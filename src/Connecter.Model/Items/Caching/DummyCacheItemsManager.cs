/*
 * Implements four cache provider interfaces without storing anything, and every member returns an
 * already completed task. Writes discard their arguments, and reads return null, an empty array,
 * false, or result objects built with false and NotCached or default values. Every member is an
 * explicit interface implementation, so it is reachable only through those interfaces.
 * Cancellation tokens are never examined.
 */
using System;
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;
using Connecter.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using sybelio.IO;
using Connecter.Cryptography;
using System.Drawing;

namespace Connecter.Items.Caching
{
	internal class DummyCacheItemsManager : ICachedFileInfoDataProvider, ICachedPreviewsDataProvider, ICachedMaterialsDataProvider, ICachedRevitFileInfoDataProvider
	{
		/// <summary>
		/// Completes at once; the preview bytes are discarded.
		/// </summary>
		Task ICachedPreviewsDataProvider.AddPreviewToCacheItemAsync(ICacheItem cacheItem, Size previewSize, byte[] previewBytes)
		{
			return Task.FromResult(true);;
		}

		/// <summary>
		/// Creates nothing, so callers get a null item instead of a new ICacheItem.
		/// </summary>
		Task<ICacheItem> ICachedPreviewsDataProvider.CreateCacheItemAsync(FilePath filePath, FileIdentity fileIdentity, Size previewSize, byte[] previewData)
		{
			return Task.FromResult<ICacheItem>(null);
		}

		/// <summary>
		/// Nothing is stored, so deleting by extension is a completed no-op.
		/// </summary>
		Task ICachedPreviewsDataProvider.DeleteCachedThumbnailsForExtensionsAsync(IEnumerable<FileExtension> extensions)
		{
			return Task.FromResult(true);
		}

		Task<C4dCachedFileInfo> ICachedFileInfoDataProvider.GetC4dFileInfoAsync(FilePath filePath, CancellationToken cancellation)
		{
			// Returns a new object on each call, with false flags, an empty string and an identity
			// of size 0, DateTime.MinValue and an empty hash.
			return Task.FromResult(new C4dCachedFileInfo(false, new FileIdentity(0, DateTime.MinValue, string.Empty), false, string.Empty));
		}

		Task<RevitCachedFileInfo<CachedFileFormatData>> ICachedRevitFileInfoDataProvider.GetCachedFileFormatDataAsync(FilePath filePath, CancellationToken cancellation)
		{
			// Pairs false with CachedFileFormatData.NotCached, the same shape every Revit read
			// below uses.
			return Task.FromResult(new RevitCachedFileInfo<CachedFileFormatData>(false, CachedFileFormatData.NotCached));
		}
		
		Task<ICacheItem> ICachedPreviewsDataProvider.GetCacheItemByFilePathAsync(FilePath filePath, CancellationToken cancellation)
		{
			// Always null, so no file ever has a cached item here.
			return Task.FromResult<ICacheItem>(null);
		}

		Task<byte[]> ICachedPreviewsDataProvider.GetImagePreviewThumbnailAsync(IImagePreview preview, CancellationToken cancellation)
		{
			// Returns a new empty array rather than null, so callers get zero bytes instead of a
			// missing result.
			return Task.FromResult(new byte[0]);
		}

		Task<MaxCachedFileInfo> ICachedFileInfoDataProvider.GetMaxFileInfoAsync(FilePath filePath, CancellationToken cancellation)
		{
			// Same default shape as the C4d read above, with one extra false flag and one extra
			// empty string.
			return Task.FromResult(new MaxCachedFileInfo(false, new FileIdentity(0, DateTime.MinValue, String.Empty), false, false, String.Empty, string.Empty));
		}

		Task<bool> ICachedPreviewsDataProvider.HasCachePreviewForFileWithPath(FilePath filePath, CancellationToken cancellation)
		{
			// Always false, which matches the null item lookup above.
			return Task.FromResult(false);
		}

		/// <summary>
		/// This and every other Update member accept their arguments and store nothing, so later
		/// reads still return the defaults.
		/// </summary>
		Task ICachedFileInfoDataProvider.UpdateC4dFileInfoAsync(FilePath filePath, FileIdentity identity, string initials)
		{
			return Task.FromResult(true);
		}

		Task ICachedRevitFileInfoDataProvider.UpdateCachedFileFormatDataAsync(FilePath filePath, CachedFileFormatData cachedRevitFileInfo)
		{
			return Task.FromResult(true);
		}

		Task ICachedFileInfoDataProvider.UpdateCacheItemFullPathAsync(FilePath itemPath, FilePath newItemPath)
		{
			return Task.FromResult(true);
		}

		Task ICachedFileInfoDataProvider.UpdateCacheItemsDirectoryAsync(DirectoryPath directoryPath, DirectoryPath newDirectoryPath)
		{
			return Task.FromResult(true);
		}
		
		Task ICachedPreviewsDataProvider.UpdateImagePreviewThumbnailAsync(IImagePreview preview, FileIdentity fileIdentity, Size previewSize, byte[] previewData)
		{
			return Task.FromResult(true);
		}

		Task ICachedFileInfoDataProvider.UpdateMaxFileInfoAsync(FilePath filePath, FileIdentity identity, string maxVersion, string renderer)
		{
			return Task.FromResult(true);
		}

		Task<ContentHashFileInfo> ICachedFileInfoDataProvider.GetContentHashFileInfoAsync(FilePath filePath, CancellationToken cancellation)
		{
			// Returns null, unlike the C4d and Max reads, which return objects filled with
			// defaults.
			return Task.FromResult<ContentHashFileInfo>(null);
		}

		Task ICachedFileInfoDataProvider.UpdateContentHashFileInfoAsync(FilePath filePath, FileIdentity identity, SHA256Hash hash)
		{
			return Task.FromResult(true);
		}

		#region ICachedMaterialsDataProvider

		Task<CachedMatFileInfo> ICachedMaterialsDataProvider.GetMatFileInfoAsync(FilePath filePath, CancellationToken cancellation)
		{
			// Null, like the item lookups; the Update and Delete members below store and remove
			// nothing.
			return Task.FromResult<CachedMatFileInfo>(null);
		}

		Task ICachedMaterialsDataProvider.UpdateMatFileInfoAsync(CachedMatFileInfo matFileInfoS)
		{
			return Task.FromResult(true);
		}

		Task ICachedMaterialsDataProvider.DeleteMatFileInfoAsync(FilePath filePath)
		{
			return Task.FromResult(true);
		}	

		#endregion

		#region ICachedRevitFileInfoDataProvider

		Task<RevitCachedFileInfo<RevitCachedFamilyTypesData>> ICachedRevitFileInfoDataProvider.GetRevitCachedFamilyTypesDataAsync(FilePath filePath, CancellationToken cancellation)
		{
			// Each Get in this region pairs false with the matching NotCached value, and each
			// Update completes without storing anything.
			return Task.FromResult(new RevitCachedFileInfo<RevitCachedFamilyTypesData>(false, RevitCachedFamilyTypesData.NotCached));
		}

		Task ICachedRevitFileInfoDataProvider.UpdateRevitCachedFamilyTypesDataAsync(FilePath filePath, RevitCachedFamilyTypesData data)
		{
			return Task.FromResult(true);
		}

		Task<RevitCachedFileInfo<RevitCachedFamilyDetails>> ICachedRevitFileInfoDataProvider.GetRevitCachedFamilyDetailsAsync(FilePath mFilePath, CancellationToken cancellation)
		{
			return Task.FromResult(new RevitCachedFileInfo<RevitCachedFamilyDetails>(false, RevitCachedFamilyDetails.NotCached));
		}

		Task ICachedRevitFileInfoDataProvider.UpdateRevitCachedFamilyDetailsAsync(FilePath mFilePath, RevitCachedFamilyDetails details)
		{
			return Task.FromResult(true);
		}

		Task ICachedRevitFileInfoDataProvider.UpdateRevitFamilyTypesThumbnailsAsync(FilePath filePath, RevitCachedFamilyTypesThumbnailsData data)
		{
			return Task.FromResult(true);
		}

		Task<RevitCachedFileInfo<RevitCachedFamilyTypesThumbnailsData>> ICachedRevitFileInfoDataProvider.GetCachedFamilyTypesThumbnailsAsync(FilePath filePath, CancellationToken cancellation)
		{
			return Task.FromResult(new RevitCachedFileInfo<RevitCachedFamilyTypesThumbnailsData>(false, RevitCachedFamilyTypesThumbnailsData.NotCached));
		}

		#endregion
	}
}
