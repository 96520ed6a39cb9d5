/*
 * Extension helpers that classify an item by its file extension and inspect its main image
 * preview. The item-based checks compare Extension with Equals or ==, while the string overload of
 * IsMaxFile compares ordinally and ignores case. The preview helpers treat native and custom
 * previews alike, judging each by its file path's extension.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    public static class IBaseItemExtensions
    {
        /// <summary>
        /// The result depends on how the Extension type's Equals handles a string argument, so case
        /// handling may differ from the string overload below.
        /// </summary>
        public static bool IsMaxFile(this IBaseItem item)
        {
            return item.Extension.Equals(".max");
        }


        public static bool IsMatFile(this IBaseItem item)
        {
            return item.Extension.Equals(".mat");
        }

        public static bool IsC4DFile(this IBaseItem item)
        {
            return item.Extension.Equals(".c4d");
        }

        public static bool IsBlendFile(this IBaseItem item)
        {
            return item.Extension.Equals(".blend");
        }

        /// <summary>
        /// Not an extension method. A null ext returns false, and ".MAX" counts as a match.
        /// </summary>
        public static bool IsMaxFile(string ext)
        {
            return string.Equals(ext, ".max", StringComparison.OrdinalIgnoreCase);
        }


        public static bool HasSameExtensionAs(this IBaseItem item, IBaseItem other)
        {
            return item.Extension == other.Extension;
        }

        public static bool HasExtension(this IBaseItem item, string ext)
        {
            return item.Extension.Equals(ext);
        }


        /// <summary>
        /// ToArray takes a snapshot, so previews added to the item afterwards are not included in
        /// the returned collection.
        /// </summary>
        public static IEnumerable<ICustomImagePreview> GetCustomImagePreviews(this IBaseItem item)
        {
            return item.GetImagePreviews().OfType<ICustomImagePreview>().ToArray();
        }

        /// <summary>
        /// A main preview that is neither native nor custom, including a null one, gives false.
        /// </summary>
        public static bool IsMainPreviewGif(this IBaseItem item)
        {
            var mainPreview = item.MainImagePreview;

            if (mainPreview is INativeImagePreview native)
            {
                return native.FilePath.FileExtension.IsGIF();
            }

            if (mainPreview is ICustomImagePreview custom)
            {
                return custom.FilePath.FileExtension.IsGIF();
            }

            return false;
        }

        /// <summary>
        /// Builds the Uri from the preview's full path only when it is a GIF. Every other case,
        /// including a missing preview, returns null.
        /// </summary>
        public static Uri TryGetMainPreviewGifUri(this IBaseItem item)
        {
            var mainPreview = item.MainImagePreview;

            if (mainPreview is INativeImagePreview native)
            {
                if (native.FilePath.FileExtension.IsGIF())
                {
                    return new Uri(native.FilePath.FullPath);
                }
            }

            else if (mainPreview is ICustomImagePreview custom)
            {
                if (custom.FilePath.FileExtension.IsGIF())
                {
                    return new Uri(custom.FilePath.FullPath);
                }
            }

            return null;
        }
    }
}
