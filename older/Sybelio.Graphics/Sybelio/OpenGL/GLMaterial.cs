/*
 * Holds the colours, shininess and texture list of a fixed-function OpenGL material and pushes
 * them into GL state. Callers set the properties and register textures with AddTexture, then call
 * Activate before drawing. Activate sends the four colours and the shininess through GL.Material,
 * then activates each texture in list order. Textures stay the caller's responsibility until
 * DisposeTextures is called.
 */
using System.Collections.Generic;
using OpenTK.Graphics;
using System.Linq;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public class GLMaterial
    {
        /// <summary>
        /// Keeps insertion order and allows duplicates; List.Remove in RemoveTexture drops only the
        /// first matching entry.
        /// </summary>
        readonly List<GlTexture2D> mTextures = new List<GlTexture2D>();

        public Color4 SpecularColor { get; set; }

        public Color4 DiffuseColor { get; set; }

        public Color4 AmbientColor { get; set; }

        public Color4 EmissiveColor { get; set; }

        public GLMaterialShininess Shininess { get; set; }

        public MaterialFace MaterialFace { get; set; }

        public int TexturesCount { get { return mTextures.Count; } }

        public bool HasTextures { get { return mTextures.Any(); } }

        public IEnumerable<GlTexture2D> Textures { get { return mTextures; } }

        public GLMaterial()
        {
            // These colour defaults equal the fixed-function OpenGL defaults: 0.8 grey diffuse,
            // 0.2 grey ambient, and black specular and emission, all opaque.
            DiffuseColor = new Color4(0.8f, 0.8f, 0.8f, 1f);
            SpecularColor = new Color4(0f, 0f, 0f, 1f);
            AmbientColor = new Color4(0.2f, 0.2f, 0.2f, 1f);
            EmissiveColor = new Color4(0f, 0f, 0f, 1f);
            MaterialFace = MaterialFace.FrontAndBack;
            // Value works out as 1 × 1 = 1.
            Shininess = new GLMaterialShininess(1f, 1f);

        }

        public void Activate()
        {
            // Colours and shininess are set before any texture is activated; textures go last, in
            // the order they were added.
            ApplyDiffureColor();
            ApplySpecularColor();
            ApplyAmbientColor();
            ApplyEmissiveColor();
            ApplyShininess();
            ApplyTextures();
        }

        public void AddTexture(GlTexture2D texture)
        {
            mTextures.Add(texture);
        }

        public void RemoveTexture(GlTexture2D texture)
        {
            mTextures.Remove(texture);
        }

        /// <summary>
        /// Disposes each registered texture but leaves every entry in the list.
        /// </summary>
        public void DisposeTextures()
        {
            foreach (var texture in mTextures) texture.Dispose();
        }
        
        void ApplyDiffureColor()
        {
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Diffuse, DiffuseColor);
            
        }

        void ApplySpecularColor()
        {
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Specular, SpecularColor);
        }


        void ApplyAmbientColor()
        {
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Ambient, AmbientColor);
        }


        void ApplyEmissiveColor()
        {
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Emission, EmissiveColor);
        }


        void ApplyShininess()
        {
            // Sends the product of Shininess and ShininessStrength; for example, 32 × 0.5 sends
            // 16.
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Shininess, Shininess.Value);
        }

        void ApplyTextures()
        {
            foreach (var texture in mTextures) texture.Activate();
        }
    }
}
