using Connecter.Model;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal static class FileTypeConverter
    {
        /// <summary>
        /// Converts the local <paramref name="itemType"/> to the corresponding string with which the item type is sent to
        /// the API server.
        /// </summary>
        public static string ConvertToApiType(ItemType itemType)
        {
            // Every branch below assigns a value, so the null initial value is never returned.
            string apiType = null;

            switch (itemType.TypeID)
            {
                case ItemTypeID.Model:
                    apiType = "3d";
                    break;

                case ItemTypeID.Material:
                    apiType = "material";
                    break;

                case ItemTypeID.Image:
                    apiType = "image";
                    break;

                case ItemTypeID.Video:
                    apiType = "video";
                    break;

                // Common files share the "other" label with unknown types; the service gets no
                // separate label for them.
                case ItemTypeID.Other:
                    apiType = "other";
                    break;

                // Default to the type "ItemType.Other"
                case ItemTypeID.Unknown:
                // Any TypeID without a case, including values added later, maps to "other" instead
                // of throwing.
                default:
                    apiType = "other";
                    break;
            }

            return apiType;
        }
    }
}
