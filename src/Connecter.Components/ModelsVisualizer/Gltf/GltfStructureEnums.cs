/*
 * Enums that mirror glTF structure values: GLB chunk types, accessor component and element types,
 * animation interpolation, primitive modes and material alpha modes.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal enum GlbChunkType : int
    {
        JSON = 0x4E4F534A,
        BIN = 0x004E4942
    }

    /// <summary>
    /// Values are the OpenGL type constants that glTF uses for componentType; 5124 has no member,
    /// so casting that integer gives an unnamed value.
    /// </summary>
    internal enum GltfElementComponentDataType
    {
        BYTE = 5120,
        UNSIGNED_BYTE = 5121,
        SHORT = 5122,
        UNSIGNED_SHORT = 5123,
        UNSIGNED_INT = 5125,
        FLOAT = 5126
    }

    internal enum GltfElementDataType
    {
        SCALAR = 0,
        VEC2 = 1,
        VEC3 = 2,
        VEC4 = 3,
        MAT2 = 4,
        MAT3 = 5,
        MAT4 = 6
    }

    internal enum GltfInterpolation
    {
        LINEAR = 0,
        STEP = 1,
        CATMULLROMSPLINE = 2,
        CUBICSPLINE = 3
    }

    internal enum GltfPrimitiveMode
    {
        POINTS = 0,
        LINES = 1,
        LINE_LOOP = 2,
        LINE_STRIP = 3,
        TRIANGLES = 4,
        TRIANGLE_STRIP = 5,
        TRIANGLE_FAN = 6
    }

    internal enum GltfMaterialAlphaMode
    {
        OPAQUE = 0,
        MASK = 1,
        BLEND = 2,
    }
}
