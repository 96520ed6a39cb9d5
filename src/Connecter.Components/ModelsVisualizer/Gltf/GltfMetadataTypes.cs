/*
 * Plain classes that Newtonsoft.Json fills from glTF JSON: mesh primitives, accessors and their
 * sparse parts, materials with PBR and texture references, buffer slices, and animations. A
 * property marked Required.Always makes deserialization throw when it is missing or null. Nullable
 * and reference properties read null when omitted, and plain value types read their zero value or
 * their initializer. Accessors derive element byte sizes from the element type and component type,
 * and ToBufferSlice passes the offset, count and both types to GltfBufferSlice, which repeats the
 * same size arithmetic.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    class GltfPrimitiveMetadata : GltfMetadataBase
    {
        /// <summary>
        /// Indices and Material are nullable, so null means the JSON omitted them; glTF allows
        /// non-indexed primitives and primitives without a material.
        /// </summary>
        [JsonProperty("indices")]
        public int? Indices { get; set; }

        [JsonProperty("material")]
        public int? Material { get; set; }

        /// <summary>
        /// Mode is not nullable, so an omitted mode reads as the enum's zero value.
        /// </summary>
        [JsonProperty("mode")]
        public GltfPrimitiveMode Mode { get; set; }

        /// <summary>
        /// Required.Always makes Newtonsoft throw when attributes is missing or null. Each key is
        /// an attribute name mapped to an accessor index.
        /// </summary>
        [JsonProperty("attributes", Required = Required.Always)]
        public Dictionary<string, int> Attributes { get; set; }

        /// <summary>
        /// Holds one dictionary per morph target, each mapping attribute names to accessor indices.
        /// It is null when targets is absent.
        /// </summary>
        [JsonProperty("targets")]
        public Dictionary<string, int>[] Targets { get; set; }
    }

    class GltfAccessorMetadata : GltfMetadataBase
    {
        /// <summary>
        /// ByteOffset is a plain int, so an omitted byteOffset reads 0. The attribute itself sets
        /// nothing under the default reading settings.
        /// </summary>
        [JsonProperty("byteOffset")]
        [DefaultValue(0)]
        public int ByteOffset { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("sparse")]
        public GltfAccessorSparse Sparse { get; set; }

        [JsonProperty("min")]
        public float[] Min { get; set; }

        [JsonProperty("max")]
        public float[] Max { get; set; }

        [JsonProperty("type", Required = Required.Always)]
        public GltfElementDataType Type { get; set; }

        [JsonProperty("count", Required = Required.Always)]
        public int Count { get; set; }

        /// <summary>
        /// BufferView is null when the accessor has no buffer view, and ToBufferSlice does not
        /// carry it.
        /// </summary>
        [JsonProperty("bufferView")]
        public int? BufferView { get; set; }

        [JsonProperty("normalized")]
        [DefaultValue(false)]
        public bool Normalized { get; set; }

        [JsonProperty("componentType", Required = Required.Always)]
        public GltfElementComponentDataType ComponentType { get; set; }

        /// <summary>
        /// Any component type outside the six listed cases gives 0, which makes
        /// GetSingleElementSizeInBytes return 0 as well.
        /// </summary>
        public int GetComponentTypeByteSize()
        {
            switch (ComponentType)
            {
                case GltfElementComponentDataType.BYTE:
                    return 1;
                case GltfElementComponentDataType.UNSIGNED_BYTE:
                    return 1;
                case GltfElementComponentDataType.SHORT:
                    return 2;
                case GltfElementComponentDataType.UNSIGNED_SHORT:
                    return 2;
                case GltfElementComponentDataType.UNSIGNED_INT:
                    return 4;
                case GltfElementComponentDataType.FLOAT:
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns the number of components per element. Matrices count every cell, so MAT2 gives 4
        /// and MAT4 gives 16, and an unknown type gives 0.
        /// </summary>
        public int GetElementsCount()
        {
            switch (Type)
            {
                case GltfElementDataType.SCALAR:
                    return 1;
                case GltfElementDataType.VEC2:
                    return 2;
                case GltfElementDataType.VEC3:
                    return 3;
                case GltfElementDataType.VEC4:
                    return 4;
                case GltfElementDataType.MAT2:
                    return 4;
                case GltfElementDataType.MAT3:
                    return 9;
                case GltfElementDataType.MAT4:
                    return 16;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// For example, VEC3 of FLOAT gives 3 × 4 = 12 bytes and MAT4 of UNSIGNED_SHORT gives 16 ×
        /// 2 = 32. If either helper returns 0, the result is 0.
        /// </summary>
        public int GetSingleElementSizeInBytes()
        {
            return GetElementsCount() * GetComponentTypeByteSize();
        }

        /// <summary>
        /// Copies only the offset, count, type and component type. BufferView, Normalized, Sparse,
        /// Min and Max are not carried, so the caller resolves the buffer view separately.
        /// </summary>
        public GltfBufferSlice ToBufferSlice()
        {
            return new GltfBufferSlice(ByteOffset, Count, Type, ComponentType);
        }
    }

    /// <summary>
    /// Count, indices and values are all Required.Always, so a sparse block missing any of them
    /// fails deserialization.
    /// </summary>
    class GltfAccessorSparse : GltfMetadataBase
    {
        [JsonProperty("count", Required = Required.Always)]
        public int Count { get; set; }

        [JsonProperty("indices", Required = Required.Always)]
        public GltfAccessorSparseIndices Indices { get; set; }

        [JsonProperty("values", Required = Required.Always)]
        public GltfAccessorSparseValues Values { get; set; }
    }

    class GltfAccessorSparseValues : GltfMetadataBase
    {
        [JsonProperty("bufferView", Required = Required.Always)]
        public int BufferView { get; set; }

        [JsonProperty("byteOffset")]
        [DefaultValue(0)]
        public int ByteOffset { get; set; }
    }

    class GltfAccessorSparseIndices : GltfMetadataBase
    {
        [JsonProperty("bufferView", Required = Required.Always)]
        public int BufferView { get; set; }

        [JsonProperty("byteOffset")]
        [DefaultValue(0)]
        public int ByteOffset { get; set; }

        /// <summary>
        /// The enum values are the glTF component-type codes, so a numeric JSON value maps directly
        /// onto a member. Only unsigned integer types are listed.
        /// </summary>
        [JsonProperty("componentType", Required = Required.Always)]
        public ComponentTypeEnum ComponentType { get; set; }

        public enum ComponentTypeEnum
        {
            UNSIGNED_BYTE = 5121,
            UNSIGNED_SHORT = 5123,
            UNSIGNED_INT = 5125,
        }
    }

    class GltfMaterialMetadata : GltfMetadataBase
    {
        [JsonProperty("normalTexture")]
        public GltfMaterialNormalTextureInfo NormalTexture { get; set; }

        [JsonProperty("pbrMetallicRoughness")]
        public GltfMaterialPbrMetallicRoughness PbrMetallicRoughness { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("doubleSided")]
        [DefaultValue(false)]
        public bool DoubleSided { get; set; }

        [JsonProperty("occlusionTexture")]
        public GltfMaterialOcclusionTextureInfo OcclusionTexture { get; set; }

        [JsonProperty("emissiveTexture")]
        public GltfTextureInfo EmissiveTexture { get; set; }

        [JsonProperty("emissiveFactor")]
        public float[] EmissiveFactor { get; set; }
        
        /// <summary>
        /// AlphaMode is nullable and reads null when alphaMode is omitted.
        /// </summary>
        [JsonProperty("alphaMode")]
        public GltfMaterialAlphaMode? AlphaMode { get; set; }

        /// <summary>
        /// AlphaCutoff is a plain float, so an omitted alphaCutoff reads 0, not the 0.5 held in
        /// GltfMaterialDefaultValues.DefaultAlphaCutoff.
        /// </summary>
        [JsonProperty("alphaCutoff")]
        public float AlphaCutoff { get; set; }
    }

    /// <summary>
    /// Holds 0.5, the alpha cutoff glTF uses when the property is omitted.
    /// </summary>
    class GltfMaterialDefaultValues
    {
        public const float DefaultAlphaCutoff = 0.5f;
    }

    class GltfMaterialPbrMetallicRoughness : GltfMetadataBase
    {
        [JsonProperty("baseColorFactor")]
        public float[] BaseColorFactor { get; set; }

        [JsonProperty("baseColorTexture")]
        public GltfTextureInfo BaseColorTexture { get; set; }

        /// <summary>
        /// The nullable factors and the arrays stay null when omitted, which leaves it to the
        /// caller to decide what an absent value means.
        /// </summary>
        [JsonProperty("metallicFactor")]
        public float? MetallicFactor { get; set; }

        [JsonProperty("roughnessFactor")]
        public float? RoughnessFactor { get; set; }

        [JsonProperty("metallicRoughnessTexture")]
        public GltfTextureInfo MetallicRoughnessTexture { get; set; }
    }

    class GltfTextureInfo : GltfMetadataBase
    {
        /// <summary>
        /// Index is Required.Always, so a texture reference without an index fails deserialization.
        /// </summary>
        [JsonProperty("index", Required = Required.Always)]
        public int Index { get; set; }

        /// <summary>
        /// TexCoord is a plain int, so an omitted texCoord reads 0, which selects TEXCOORD_0.
        /// </summary>
        [JsonProperty("texCoord")]
        [DefaultValue(0)]
        public int TexCoord { get; set; }
    }

    class GltfMaterialNormalTextureInfo : GltfTextureInfo
    {
        /// <summary>
        /// Plain float: reads 1 when absent.
        /// </summary>
        [JsonProperty("scale")]
        public float Scale { get; set; } = 1f;
    }

    class GltfMaterialOcclusionTextureInfo : GltfTextureInfo
    {
        /// <summary>
        /// The initializer keeps Strength at 1 when strength is omitted, because Newtonsoft sets
        /// only the properties present in the JSON.
        /// </summary>
        [JsonProperty("strength")]
        public float Strength { get; set; } = 1f;
    }

    /// <summary>
    /// Describes a run of elements by offset, element count and the same type pair an accessor
    /// holds. The setters are private, so the values are fixed by the constructor or by
    /// ForRawBytes.
    /// </summary>
    class GltfBufferSlice : GltfMetadataBase
    {

        /// <summary>
        /// Treats the bytes as SCALAR BYTE elements, so the element count equals the byte count.
        /// For example, ForRawBytes(16, 100) gives 100 one-byte elements starting at byte 16.
        /// </summary>
        public static GltfBufferSlice ForRawBytes(int byteOffset, int elementsCount)
        {
            return new GltfBufferSlice(byteOffset, elementsCount, GltfElementDataType.SCALAR, GltfElementComponentDataType.BYTE);
        }

        public int ElementsCount { get; private set; }

        public int ByteOffset { get; private set; }

        public GltfElementDataType ElementType { get; private set; }

        public GltfElementComponentDataType ElementComponentType { get; private set; }

        public GltfBufferSlice(int byteOffset, int elementsCount, GltfElementDataType elementType, GltfElementComponentDataType elementComponentType)
        {
            ByteOffset = byteOffset;
            ElementsCount = elementsCount;
            ElementType = elementType;
            ElementComponentType = elementComponentType;
        }

        /// <summary>
        /// Uses the same mapping as GltfAccessorMetadata, so a change to component sizes must be
        /// made in both classes.
        /// </summary>
        public int GetComponentTypeByteSize()
        {
            switch (ElementComponentType)
            {
                case GltfElementComponentDataType.BYTE:
                    return 1;
                case GltfElementComponentDataType.UNSIGNED_BYTE:
                    return 1;
                case GltfElementComponentDataType.SHORT:
                    return 2;
                case GltfElementComponentDataType.UNSIGNED_SHORT:
                    return 2;
                case GltfElementComponentDataType.UNSIGNED_INT:
                    return 4;
                case GltfElementComponentDataType.FLOAT:
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Also mirrors the accessor's table, including 0 for unknown element types.
        /// </summary>
        public int GetElementsCount()
        {
            switch (ElementType)
            {
                case GltfElementDataType.SCALAR:
                    return 1;
                case GltfElementDataType.VEC2:
                    return 2;
                case GltfElementDataType.VEC3:
                    return 3;
                case GltfElementDataType.VEC4:
                    return 4;
                case GltfElementDataType.MAT2:
                    return 4;
                case GltfElementDataType.MAT3:
                    return 9;
                case GltfElementDataType.MAT4:
                    return 16;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// For example, a slice of VEC2 FLOAT has 8-byte elements, so 10 elements span 80 bytes.
        /// </summary>
        public int GetSingleElementSizeInBytes()
        {
            return GetElementsCount() * GetComponentTypeByteSize();
        }
    }

    class GltfAnimationMetadata : GltfMetadataBase
    {
        /// <summary>
        /// Channels and samplers are both required, and each channel's Sampler is an index into
        /// Samplers.
        /// </summary>
        [JsonProperty("channels", Required = Required.Always)]
        public GltfAnimationChannelMetadata[] Channels { get; set; }

        [JsonProperty("samplers", Required = Required.Always)]
        public GltfAnimationSamplerMetadata[] Samplers { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    class GltfAnimationChannelMetadata : GltfMetadataBase
    {
        [JsonProperty("sampler", Required = Required.Always)]
        public int Sampler { get; set; }

        [JsonProperty("target", Required = Required.Always)]
        public GltfAnimationChannelTargetMetadata Target { get; set; }
    }

    class GltfAnimationChannelTargetMetadata : GltfMetadataBase
    {
        /// <summary>
        /// Node is nullable, so a target without a node reads null.
        /// </summary>
        [JsonProperty("node")]
        public int? Node { get; set; }

        /// <summary>
        /// Path is read from the JSON path string by enum name, so only these four names map to a
        /// member.
        /// </summary>
        [JsonProperty("path", Required = Required.Always)]
        public PathEnum Path { get; set; }

        public enum PathEnum
        {
            translation = 0,
            rotation = 1,
            scale = 2,
            weights = 3,
        }
    }

    class GltfAnimationSamplerMetadata : GltfMetadataBase
    {
        /// <summary>
        /// Input and Output are both required accessor indices; in glTF they point to the keyframe
        /// times and the output values.
        /// </summary>
        [JsonProperty("input", Required = Required.Always)]
        public int Input { get; set; }

        [JsonProperty("output", Required = Required.Always)]
        public int Output { get; set; }

        /// <summary>
        /// Required.Default leaves interpolation optional, so an omitted value reads as the enum's
        /// zero value.
        /// </summary>
        [JsonProperty("interpolation", Required = Required.Default)]
        public GltfInterpolation Interpolation { get; set; }
    }
}
