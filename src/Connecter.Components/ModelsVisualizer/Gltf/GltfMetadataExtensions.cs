/*
 * Deserialization targets for three glTF extension payloads, plus extension helpers for the shared
 * metadata base and the root. HasExtensions and HasExtension test an object's own Extensions
 * dictionary, checking for null before calling ContainsKey. RequiresExtension and IsExtensionUsed
 * search the root's ExtensionsRequired and ExtensionsUsed lists and return false when a list is
 * null. EnumerateMeshes and EnumeratePrimitives flatten the root into a lazy sequence of
 * primitives and skip absent collections, so callers can scan every primitive without their own
 * null checks.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    /// <summary>
    /// GlossinessFactor is nullable, so an omitted value reads null rather than 0. The arrays and
    /// texture references also stay null when the JSON leaves them out.
    /// </summary>
    class GltfMaterialPbrSpecularGlossinessExtension
    {
        [JsonProperty("diffuseFactor")]
        public float[] DiffuseFactor { get; set; }

        [JsonProperty("specularFactor")]
        public float[] SpecularFactor { get; set; }

        [JsonProperty("glossinessFactor")]
        public float? GlossinessFactor { get; set; }

        [JsonProperty("diffuseTexture")]
        public GltfTextureInfo DiffuseTexture { get; set; }

        [JsonProperty("specularGlossinessTexture")]
        public GltfTextureInfo SpecularGlossinessTexture { get; set; }
    }

    class GltfKhrMaterialsClearcoatExtension
    {
        /// <summary>
        /// These are plain floats, so an omitted clearcoatFactor or clearcoatRoughnessFactor reads
        /// as 0.
        /// </summary>
        [JsonProperty("clearcoatFactor")]
        public float ClearcoatFactor { get; set; }

        [JsonProperty("clearcoatRoughnessFactor")]
        public float ClearcoatRoughnessFactor { get; set; }

        [JsonProperty("clearcoatTexture")]
        public GltfTextureInfo ClearcoatTexture { get; set; }

        [JsonProperty("clearcoatRoughnessTexture")]
        public GltfTextureInfo ClearcoatRoughnessTexture { get; set; }

        [JsonProperty("clearcoatNormalTexture")]
        public GltfMaterialNormalTextureInfo ClearcoatNormalTexture { get; set; }
    }

    class GltfKhrTextureTransformExtension
    {
        /// <summary>
        /// Under Newtonsoft's default DefaultValueHandling this attribute sets nothing while
        /// reading, so an omitted offset leaves Offset null unless the serializer settings populate
        /// defaults.
        /// </summary>
        [JsonProperty("offset")]
        [DefaultValue(new float[] { 0, 0 })]
        public float[] Offset { get; set; }

        [JsonProperty("rotation")]
        public float? Rotation { get; set; }

        [JsonProperty("scale")]
        public float[] Scale { get; set; }

        [JsonProperty("texCoord")]
        public int? TexCoord { get; set; }
    }

    static class GltfMetadataExtensions
    {
        public static bool HasExtensions(this GltfMetadataBase gltfMetadataBase)
        {
            return gltfMetadataBase.Extensions != null && gltfMetadataBase.Extensions.Any();
        }

        public static bool HasExtension(this GltfMetadataBase gltfMetadataBase, string extensionName)
        {
            return gltfMetadataBase.HasExtensions() && gltfMetadataBase.Extensions.ContainsKey(extensionName);
        }

        public static bool RequiresExtension(this GltfMetadata gltfMetadata, string extensionName)
        {
            return gltfMetadata.ExtensionsRequired != null && gltfMetadata.ExtensionsRequired.Contains(extensionName);
        }

        public static bool IsExtensionUsed(this GltfMetadata gltfMetadata, string extensionName)
        {
            return gltfMetadata.ExtensionsUsed != null && gltfMetadata.ExtensionsUsed.Contains(extensionName);
        }

        /// <summary>
        /// This is an iterator, so the null check runs on the first MoveNext rather than at the
        /// call. A null or empty Meshes yields nothing.
        /// </summary>
        public static IEnumerable<GltfMeshMetadata> EnumerateMeshes(this GltfMetadata gltfMetadata)
        {
            if (gltfMetadata.Meshes == null || !gltfMetadata.Meshes.Any())
            {
                yield break;
            }

            foreach (var mesh in gltfMetadata.Meshes)
            {
                yield return mesh;
            }
        }

        /// <summary>
        /// Yields primitives in mesh order and skips meshes whose Primitives is null. For example,
        /// meshes holding 2 primitives, null and 1 primitive yield 3 in total.
        /// </summary>
        public static IEnumerable<GltfPrimitiveMetadata> EnumeratePrimitives(this GltfMetadata gltfMetadata)
        {
            foreach (var mesh in gltfMetadata.EnumerateMeshes())
            {
                if (mesh.Primitives == null)
                {
                    continue;
                }

                foreach (var primitive in mesh.Primitives)
                {
                    yield return primitive;
                }
            }
        }
    }
}
