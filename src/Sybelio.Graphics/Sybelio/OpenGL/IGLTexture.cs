/*
 * Declares cube-map face and upload-option enums, plus a disposable texture contract. The contract
 * exposes the texture's GL ID, its target, and an optional assigned texture unit, and it can be
 * activated on the stored unit or on a given one.
 */
using OpenTK;
using System;

using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public enum GLTextureCubeMapFace
    {
        Right = 34069,
        Left = 34070,
        Top = 34071,
        Bottom = 34072,
        Back = 34073,
        Front = 34074,
    }

    public enum GLTextureUploadOptions
    {
        None = 0,
        FlipY = 1,
    }

    public interface IGLTexture : IDisposable
    {
        int TextureID { get; }

        TextureUnit? TextureUnit { get; set; }

        TextureTarget TextureTarget { get; }

        void Activate();

        void Activate(TextureUnit unit);
    }
}
