/*
 * Outcome of GLB header validation: a ReadGltfMetadataStatus value plus the version read from the
 * header. The constructor is private, so the three factories are the only way to create one.
 * GlbReader turns the two failure kinds into ReadGltfMetadataResult values.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class ValidateGlbfHeaderResult
    {
        public static ValidateGlbfHeaderResult UnsupportedVersion(int gltfVersion)
        {
            return new ValidateGlbfHeaderResult(gltfVersion, ReadGltfMetadataStatus.UnsupportedVersion);
        }

        /// <summary>
        /// The version defaults to 0 because a bad magic number leaves no usable version.
        /// </summary>
        public static ValidateGlbfHeaderResult InvalidFormat(int gltfVersion = 0)
        {
            return new ValidateGlbfHeaderResult(gltfVersion, ReadGltfMetadataStatus.InvalidFormat);
        }

        public static ValidateGlbfHeaderResult Successful(int gltfVersion)
        {
            return new ValidateGlbfHeaderResult(gltfVersion, ReadGltfMetadataStatus.Successul);
        }

        /// <summary>
        /// Only the Successul status counts as success, and every other status makes HasFailed
        /// true.
        /// </summary>
        public bool IsSuccessful => Status == ReadGltfMetadataStatus.Successul;

        public bool HasFailed => !IsSuccessful;

        public int GltfVersion { get; private set; }

        public ReadGltfMetadataStatus Status { get; private set; }

        private ValidateGlbfHeaderResult(int gltfVersion, ReadGltfMetadataStatus status)
        {
            this.GltfVersion = gltfVersion;
            this.Status = status;
        }
    }
}
