/*
 * Metadata for assets of type AssetMetadataType.C4d, adding only a free-text renderer name.
 */
namespace Connecter.Model.Items
{
    using Newtonsoft.Json;

    using System;

    public class C4dAssetMetadata : AssetMetadata
    {
        #region Public Properties

        public override AssetMetadataType Type => AssetMetadataType.C4d;

        public string Renderer { get; set; }

        #endregion Public Properties
    }
}
