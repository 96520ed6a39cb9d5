/*
 * Decides how a stored preview should be updated by comparing the current image metadata with the
 * stored metadata, using the update time first and the hash second.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal static class PreviewImageUpdatePolicy
    {
        public static PreviewUpdateAction Evaluate(ImageMetadata currentMetadata, ImageMetadata storedMedatata)
        {
            var action = PreviewUpdateAction.None;
            
            if (HasPreviewBeenModifiedSinceLastUpload(currentMetadata, storedMedatata))
            {
                // A newer time with the same hash gives UpdatedAtAttributeOnly, and a different
                // hash gives FullUpdate; for example, stored 10:00 with hash A and current 10:05
                // with hash A gives UpdatedAtAttributeOnly.
                if (currentMetadata.Hash == storedMedatata.Hash)
                {
                    action = PreviewUpdateAction.UpdatedAtAttributeOnly;
                }
                else
                {
                    action = PreviewUpdateAction.FullUpdate;
                }
            }
            
            return action;
        }

        private static bool HasPreviewBeenModifiedSinceLastUpload(ImageMetadata currentMetadata, ImageMetadata storedMedatata)
        {
            return currentMetadata.UpdatedAt > storedMedatata.UpdatedAt;
        }
    }
}
