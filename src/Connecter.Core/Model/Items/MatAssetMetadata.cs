/*
 * Metadata of type AssetMetadataType.Mat, listing materials as MatMaterialDTO entries. Its
 * external files use the same MaxAssetMetadataDetails type as MaxAssetMetadata.
 */
namespace Connecter.Model.Items
{
    using Connecter.Cryptography;

    using Newtonsoft.Json;

    using System;

    public class MatAssetMetadata : AssetMetadata
    {
        #region Public Properties

        public override AssetMetadataType Type => AssetMetadataType.Mat;

        public MatMaterialDTO[] Materials { get; set; }

        public MaxAssetMetadataDetails[] ExternalFiles { get; set; }

        #endregion Public Properties
    }
}
