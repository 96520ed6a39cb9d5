using System;

using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public static class TextureUnitExtensions
    {
        /// <summary>
        /// Converts a Texture Unit to a Shader Texture Index starting at 0.
        /// e.g. TextureUnit.Texture0.ToShaderTextureIndex() -> 0
        /// Some graphics cards only allow a certain number of texture registers to be bound to a shader at a given time
        /// so this method can be used to create a generic texture index.
        /// </summary>
        /// <param name="textureUnit"></param>
        /// <returns></returns>
        public static int ToShaderTextureIndex(this TextureUnit textureUnit)
        {
            // 33984 is the GL enum value of TextureUnit.Texture0; the units Texture0 to Texture31
            // are consecutive, so subtracting it gives 0 for Texture0 and 3 for Texture3.
            const int glTextureIndexOffset = 33984;
            // No range check is done, so a value outside the texture-unit range yields a negative
            // or oversized index.
            return (int)textureUnit - glTextureIndexOffset;
        }


        /// <summary>
        /// Converts a shader texture index starting at 0 to the corresponding Texture Unit.
        /// e.g. 0.ShaderTextureIndexToTextureUnit() -> TextureUnit.Texture0
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static TextureUnit ShaderTextureIndexToTextureUnit(this int index)
        {
            // Inverse of ToShaderTextureIndex with the same offset: index 2 gives 33986, which is
            // TextureUnit.Texture2.
            const int glTextureIndexOffset = 33984;
            // The cast is unchecked, so any int becomes a TextureUnit value even when no such unit
            // exists.
            return (TextureUnit)(glTextureIndexOffset + index);
        }
    }
}
