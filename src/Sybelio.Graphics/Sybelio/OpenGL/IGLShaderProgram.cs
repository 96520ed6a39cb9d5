/*
 * Contract for a disposable OpenGL shader program made from a vertex shader and a fragment shader.
 * Callers activate it, set uniforms by name, and set single elements of uniform arrays by name and
 * index. Texture slots are added, removed, and looked up by name through the indexer.
 */
using OpenTK;
using System;
using System.Collections;
using System.Collections.Generic;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public interface IGLShaderProgram : IDisposable
    {
        int ProgramID { get; }

        GLShader VertexShader { get; }

        GLShader FragmentShader { get; }

        IEnumerable<GLShaderTextureSlot> TextureSlots { get; }

        GLShaderTextureSlot this[string key] { get; }

        void Activate();

        void Deactivate();

        /// <summary>
        /// The overloads differ in whether a texture and a TextureUnit are given up front, and
        /// ownsTexture records whether the slot takes ownership of that texture.
        /// </summary>
        GLShaderTextureSlot AddTextureSlot(string textureName, bool ownsTexture = false);

        GLShaderTextureSlot AddTextureSlot(string textureName, IGLTexture texture, bool ownsTexture = false);

        GLShaderTextureSlot AddTextureSlot(string textureName, IGLTexture texture, TextureUnit textureUnit, bool ownsTexture = false);

        bool RemoveTextureSlot(GLShaderTextureSlot slot);

        void SetArrayElementBool(string arrayName, int index, bool v);

        void SetArrayElementColor4(string arrayName, int index, Color4 c);

        void SetArrayElementFloat(string arrayName, int index, float v);

        void SetArrayElementInt(string arrayName, int index, int v);

        void SetArrayElementMat4(string arrayName, int index, Matrix4 v);

        void SetArrayElementVec3(string arrayName, int index, Vector3 v);

        void SetBool(string name, bool value);

        void SetColor4(string name, Color4 c);

        void SetFloat(string name, float value);

        void SetInt(string name, int value);

        void SetMat4(string name, Matrix4 m);

        void SetMat3(string name, Matrix3 m);

        void SetMat2(string name, Matrix2 m);

        void SetVec3(string name, Vector3 v);

        void SetVec4(string name, Vector4 v);
    }
}
