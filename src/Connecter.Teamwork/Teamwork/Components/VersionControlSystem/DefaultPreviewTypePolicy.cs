/*
 * Picks an item's default version preview type from its main image preview. No preview, or a
 * preview that is neither native nor custom, gives None. A custom preview gives CustomPreview. A
 * native preview gives Item when the file's own extension is an image format, and NativePreview
 * otherwise.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class DefaultPreviewTypePolicy
	{
		public static DefaultVersionPreviewType Resolve(IBaseItem item)
		{
			var defaultVersionPreview = DefaultVersionPreviewType.None;

			var preview = item.MainImagePreview;

			if (preview != null)
			{
				defaultVersionPreview = ResolveForPreview(preview, item);
			}

			return defaultVersionPreview;
		}

		static DefaultVersionPreviewType ResolveForPreview(IImagePreview preview, IBaseItem item)
		{
			var defaultVersionPreview = DefaultVersionPreviewType.None;

			if (preview is INativeImagePreview)
			{
				defaultVersionPreview = ResolveForNativePreview(item);
			}
			else if (preview is ICustomImagePreview)
			{
				defaultVersionPreview = DefaultVersionPreviewType.CustomPreview;
			}

			return defaultVersionPreview;
		}

		static DefaultVersionPreviewType ResolveForNativePreview(IBaseItem item)
		{
			// Only the image subset qualifies here, so a JPG with a native preview resolves to
			// Item while an FBX or MP4 resolves to NativePreview.
			if (VersionPreviewPolicy.CanUseItemAsItsOwnPreview(item.FilePath.FileExtension))
			{
				return DefaultVersionPreviewType.Item;
			}
			else
			{
				return DefaultVersionPreviewType.NativePreview;
			}
		}
	}
}
