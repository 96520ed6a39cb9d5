/*
 * Metadata of type AssetMetadataType.Max, holding the version and renderer as text, a
 * SceneInfoMetadata snapshot and external file details. AssetMetadataExtensions filters records by
 * this type.
 */
namespace Connecter.Model.Items
{
    using System;

    public class MaxAssetMetadata : AssetMetadata
    {

        #region Public Properties

        public override AssetMetadataType Type => AssetMetadataType.Max;

        public string MaxVersion { get; set; }

        public string Renderer { get; set; }

        public SceneInfoMetadata SceneInfo { get; set; }

        public MaxAssetMetadataDetails[] ExternalFiles { get; set; }

        #endregion Public Properties
    }
}
