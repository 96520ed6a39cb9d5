/*
 * Metadata of type AssetMetadataType.Image, pairing image info with an array of file metadata
 * entries.
 */
namespace Connecter.Model.Items
{
    public class ImageAssetMetadata : AssetMetadata
    {
        #region Public Properties

        public override AssetMetadataType Type => AssetMetadataType.Image;

        public ImageInfo ImageInfo { get; set; }

        public FileMetadata[] MetadataList { get; set; }

        #endregion Public Properties
    }
}
