/*
 * Describes a preview of a version variant. It is stored in the same location as its variant, and
 * each instance gets a new Guid when created.
 */
using Connecter.Cryptography;
using Connecter.Model.Items;

namespace Connecter.Model.BusinessObjects
{
    public class VersionVariantPreviewEntity : RevisionPreviewEntityBase
    {
        #region - Properties -

        public VersionVariantEntity Variant { get; private set; }

        public long VariantID { get; private set; }

        /// <summary>
        /// Delegates to the variant's subfolder, so Variant must be set or this property throws.
        /// </summary>
        public override StorageLocation StorageLocation => Variant.StorageLocation;

        #endregion

        #region - Initialization -

        private VersionVariantPreviewEntity()
        {
        }

        /// <summary>
        /// VariantID and ID are not set here and keep their default values.
        /// </summary>
        public VersionVariantPreviewEntity(VersionVariantEntity variant, string fileName, string previewFormat, SHA256Hash hash, string thumbnailHash, string thumbnailFormat)
        {
            Variant         = variant;
            Hash            = hash;
            FileName        = fileName;
            PreviewFormat   = previewFormat;
            ThumbnailHash   = thumbnailHash;
            ThumbnailFormat = thumbnailFormat;
            Guid            = Connecter.GuidGenerator.NewGuid();
        }

        #endregion
    }
}
