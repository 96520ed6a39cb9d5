/*
 * Immutable outcome of a metadata read. The private constructor forces callers through the three
 * factories, so a failure status always comes with null metadata. IsSuccessful is true only for
 * the Successul status, and HasFailed covers both UnsupportedVersion and InvalidFormat.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class ReadGltfMetadataResult
    {
        public static ReadGltfMetadataResult UnsupportedVersion(int gltfVersion)
        {
            return new ReadGltfMetadataResult(gltfVersion, null, ReadGltfMetadataStatus.UnsupportedVersion);
        }

        /// <summary>
        /// The version defaults to 0 for callers that cannot determine it before the format fails.
        /// </summary>
        public static ReadGltfMetadataResult InvalidFormat(int gltfVersion = 0)
        {
            return new ReadGltfMetadataResult(gltfVersion, null, ReadGltfMetadataStatus.InvalidFormat);
        }

        public static ReadGltfMetadataResult Successful(int gltfVersion, GltfMetadata gltfMetadata)
        {
            return new ReadGltfMetadataResult(gltfVersion, gltfMetadata, ReadGltfMetadataStatus.Successul);
        }

        public bool IsSuccessful
        {
            get
            {
                return Status == ReadGltfMetadataStatus.Successul;
            }
        }

        public bool HasFailed
        {
            get
            {
                return !IsSuccessful;
            }
        }

        public int GltfVersion { get; private set; }

        /// <summary>
        /// Non-null only for results built by Successful.
        /// </summary>
        public GltfMetadata GltfMetadata { get; private set; }

        public ReadGltfMetadataStatus Status { get; private set; }

        private ReadGltfMetadataResult(int gltfVersion, GltfMetadata gltfMetadata, ReadGltfMetadataStatus status)
        {
            GltfVersion = gltfVersion;
            GltfMetadata = gltfMetadata;
            Status = status;
        }
    }
}
