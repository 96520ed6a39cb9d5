/*
 * Feeds asset metadata into MetadataRegistry, the shared store that the filters in this folder
 * read from. Calls follow a fixed order: StartProcessingAsync clears the registry, ProcessAsync
 * records each batch, and EndProcessingAsync calls RaiseEvents once all batches are in. Every
 * entry records its modified date. At most one kind-specific branch then adds either the face
 * count, the image size and aspect ratio, or the video duration and size.
 */
using Connecter;
using Connecter.Model.Items;

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;

namespace Connecter.Model.ItemsFilters.ByMetadataFilters
{
	/// <summary>
	/// NonShared makes the container create a new processor for each import rather than reuse one.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IAssetMetadataProcessor))]
	internal class MetadataFiltersAssetMetadataProcessor : IAssetMetadataProcessor
	{
		public async Task StartProcessingAsync()
		{
			MetadataRegistry.ClearRegistry();
		}

		public async Task ProcessAsync(IEnumerable<AssetMetadataData> metadataBatch)
		{
			foreach (var metadataEntry in metadataBatch)
			{
				MetadataRegistry.AddDateModified(metadataEntry.FilePath, metadataEntry.Timestamp.DateModified);

				// The branches are tried in this order, so an entry flagged as more than one kind
				// is handled only by the first branch that matches.
				if (metadataEntry.IsMaxAssetMetadata)
				{
					ProcessMaxAsset(metadataEntry, metadataEntry.MaxAssetMetadata);
				}
				else if (metadataEntry.IsImageMetadata)
				{
					ProcessImage(metadataEntry, metadataEntry.ImageAssetMetadata);
				}
				else if (metadataEntry.IsVideoMetadata)
				{
					ProcessVideo(metadataEntry, metadataEntry.VideoAssetMetadata);
				}
			}
		}

		public async Task EndProcessingAsync()
		{
			MetadataRegistry.RaiseEvents();
		}

		private static void ProcessMaxAsset(AssetMetadataData metadataEntry, MaxAssetMetadata maxAssetMetadata)
		{
			MetadataRegistry.AddNumberOfFaces(metadataEntry.FilePath, maxAssetMetadata.SceneInfo.FacesCount);
		}

		private static void ProcessImage(AssetMetadataData metadataEntry, ImageAssetMetadata imageMetadata)
		{
			// Images without ImageInfo record nothing beyond the modified date.
			if (imageMetadata.ImageInfo != null)
			{
				MetadataRegistry.AddImageOrVideoSize(metadataEntry.FilePath, new Size(imageMetadata.ImageInfo.Width, imageMetadata.ImageInfo.Height));
				MetadataRegistry.AddAspectRatio(metadataEntry.FilePath, imageMetadata.ImageInfo.GetAspectRatio());
			}
		}

		private static void ProcessVideo(AssetMetadataData metadataEntry, VideoAssetMetadata videoMetadata)
		{
			var duration = videoMetadata.MetadataList.FindDurationAttribute();
			if (duration != null)
			{
				MetadataRegistry.AddVideoDuration(metadataEntry.FilePath, duration.ValueAsTimeSpan());
			}

			Size videoSize;
			if (videoMetadata.MetadataList.TryGetSize(out videoSize))
			{
				MetadataRegistry.AddImageOrVideoSize(metadataEntry.FilePath, videoSize);
				MetadataRegistry.AddAspectRatio(metadataEntry.FilePath, videoSize.ToAspectRatio());
			}
		}
	}
}
