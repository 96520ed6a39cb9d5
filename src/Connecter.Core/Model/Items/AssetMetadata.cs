/*
 * Base for asset metadata: each subclass fixes Type to its own format, and the thumbnail location
 * is common to all.
 */
namespace Connecter.Model.Items
{
    using System;

    public abstract class AssetMetadata
    {
        #region Public Properties

        public abstract AssetMetadataType Type { get; }

        public string ThumbnailLocation { get; set; }

        #endregion
    }
}
