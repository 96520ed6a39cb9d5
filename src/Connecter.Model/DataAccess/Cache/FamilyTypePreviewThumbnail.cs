/*
 * Plain entity for one cached family type preview: a row key, the item it belongs to, the type
 * name and the image bytes.
 */
namespace Connecter.DataAccess.Cache
{
    internal class FamilyTypePreviewThumbnail
    {
        public long ID
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the item ID.
        /// </summary>
        public long ItemID
        {
            get; set;
        }

        public string FamilyTypeName
        {
            get; set;
        }

        public byte[] Data
        {
            get; set;
        }
    }
}
