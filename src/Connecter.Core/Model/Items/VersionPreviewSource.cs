/*
 * Immutable description of where a version's preview comes from: nothing, a file path, an item
 * with thumbnail data, or raw image bytes. The private constructor forces creation through the
 * factory methods. Each factory sets Type and only the properties that type uses, leaving the rest
 * null.
 */
using System;
using Connecter.IO;

namespace Connecter.Model.Items
{
	public class VersionPreviewSource
	{
		/// <summary>
		/// Shared instance with a null file name and thumbnail; IsNullOrNone treats it like a null
		/// reference.
		/// </summary>
		public static VersionPreviewSource None = new VersionPreviewSource(null, null, VersionPreviewSourceType.None);

		public byte[] ImageData { get; private set; }
		public FileName PreviewFileName { get; private set; }
		public FilePath PreviewFilePath { get; private set; }
		public VersionPreviewThumbnailData ThumbnailData { get; private set; }
		public VersionPreviewSourceType Type { get; private set; }

		public static VersionPreviewSource FromFilePath(FilePath previewFilePath)
		{
			// The file name is taken from the path, and ThumbnailData stays null for this type.
			return new VersionPreviewSource(previewFilePath.FileName, null, VersionPreviewSourceType.FilePath)
			{
				PreviewFilePath = previewFilePath
			};
		}

		public static VersionPreviewSource FromItem(FileName previewFileName, VersionPreviewThumbnailData thumbnailData)
		{
			return new VersionPreviewSource(previewFileName, thumbnailData, VersionPreviewSourceType.Item);
		}

		public static VersionPreviewSource FromImageData(FileName previewFileName, byte[] imageData, VersionPreviewThumbnailData thumbnailData)
		{
			return new VersionPreviewSource(previewFileName, thumbnailData, VersionPreviewSourceType.ImageData)
			{
				ImageData = imageData
			};
		}
		

		private VersionPreviewSource(FileName previewFileName, VersionPreviewThumbnailData thumbnailData, VersionPreviewSourceType type)
		{
			PreviewFileName = previewFileName;
			ThumbnailData = thumbnailData;
			Type = type;
		}
	}

	public static class VersionPreviewSourceExtensions
	{
		/// <summary>
		/// Lets callers handle a missing source and the None type the same way.
		/// </summary>
		public static bool IsNullOrNone(this VersionPreviewSource source)
		{
			return source == null || source.Type == VersionPreviewSourceType.None;
		}

		public static bool IsNotNullOrNone(this VersionPreviewSource source)
		{
			return !IsNullOrNone(source);
		}
	}
}
