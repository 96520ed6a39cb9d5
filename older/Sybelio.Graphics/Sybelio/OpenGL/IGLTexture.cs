/*
 * Contract for a disposable GL texture: its ID, its target, an optional bound unit, and activation
 * on a unit.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL {
    public interface IGLTexture : IDisposable {
        int TextureID { get; }
        TextureUnit? TextureUnit { get; }
        TextureTarget TextureTarget { get; }
        void Activate();
        void Activate(TextureUnit unit);
    }
}
