/*
 * Parses glTF JSON bytes into metadata and sorts the outcome into success as version 2,
 * unsupported version 1, or invalid format. The bytes are decoded as UTF-8 and tried against the
 * version 2 model first. Only when that throws a JsonException is the version 1 model tried, to
 * tell an old asset apart from broken input; exceptions other than JsonException are not caught.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Connecter.Components.ModelsVisualizer.Gltf
{

    internal static class GltfMetadataReader
    {

        public static ReadGltfMetadataResult Read(byte[] data)
        {
            ReadGltfMetadataResult readResult = null;
            var jsonString = Encoding.UTF8.GetString(data, 0, data.Length);
            try
            {
                var metadata = JSONSerializer.Instance.DeserializeFromString<GltfMetadata>(jsonString);
                readResult = ReadGltfMetadataResult.Successful(GltfMetadataVersion.v2, metadata);
            }
            catch (JsonException)
            {
                // check if user is trying to open unsupported glTF version 1.x
                // need to parse again to avoid exceptions
                GltfMetadata_v1 versionCheck;
                try
                {
                    versionCheck = JSONSerializer.Instance.DeserializeFromString<GltfMetadata_v1>(jsonString);
                }
                catch (JsonException)
                {
                    return ReadGltfMetadataResult.InvalidFormat(GltfMetadataVersion.Unknown);
                }

                // This is a substring test. Asset version "1.0" yields UnsupportedVersion(v1),
                // while "2.0" means the v2 parse failed for some other reason and yields
                // InvalidFormat.
                if (!versionCheck.Asset.Version.Contains("2"))
                {
                    // asset.version didn't contain "2". This is probably version 1.x
                    readResult = ReadGltfMetadataResult.UnsupportedVersion(GltfMetadataVersion.v1);
                }
                else
                {
                    readResult = ReadGltfMetadataResult.InvalidFormat(GltfMetadataVersion.Unknown);
                }
            }
            return readResult;
        }

    }
}
