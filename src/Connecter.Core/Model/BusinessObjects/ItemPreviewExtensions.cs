using System;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// extension methods for <see cref="IItemPreview"/>
    /// </summary>
    public static class ItemPreviewExtensions
    {
        /// <summary>
        /// Gets the <see cref="ItemPreviewDetails"/> for the given preview
        /// </summary>
        /// <param name="itemPreview">The preview</param>
        /// <returns>The details of the preview</returns>
        public static ItemPreviewDetails GetDetails(this IItemPreview itemPreview)
        {
            // Anything that is not Native is cast to ICustomImagePreview, so a non-native preview
            // of another kind throws InvalidCastException.
            if (itemPreview.Type == ItemPreviewType.Native)
            {
                return ItemPreviewDetails.NativePreview(itemPreview.FilePath);
            }
            return ItemPreviewDetails.CustomPreview(((ICustomImagePreview)itemPreview).Guid, itemPreview.FilePath);
        }
    }
}
