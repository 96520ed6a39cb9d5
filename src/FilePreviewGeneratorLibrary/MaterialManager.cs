using System;
using System.Collections.Generic;
using System.IO;
using Assimp;
using OpenTK.Graphics.OpenGL;
using Sybelio.OpenGL;
using TextureWrapMode = OpenTK.Graphics.OpenGL.TextureWrapMode;

namespace FilePreviewGeneratorLibrary
{
    /// <summary>
    /// Loads the diffuse textures of a scene's materials and applies a mesh's material to the
    /// fixed-function pipeline; owns the textures until Dispose.
    /// </summary>
    internal class MaterialManager : IDisposable
    {
        private readonly Scene mScene;
        /// <summary>
        /// Keyed by the path as written in the material, so materials sharing a file share one
        /// texture.
        /// </summary>
        private readonly Dictionary<string, GlTexture2D> mTextures = new Dictionary<string, GlTexture2D>();

        public bool HasTextures { get { return mTextures.Count > 0; } }

        public MaterialManager(Scene scene)
        {
            mScene = scene;
        }

        /// <summary>
        /// Texture files are looked up beside the scene file; a texture that cannot be loaded is
        /// reported in the result and its material keeps only its colours.
        /// </summary>
        public TexturesLoadResult LoadMaterials(string sceneFileFullPath)
        {
            if (mScene.MaterialCount == 0)
            {
                return TexturesLoadResult.TexturesNotAvailable;
            }

            var exceptions = new List<Exception>();
            var sceneDirectory = Path.GetDirectoryName(sceneFileFullPath);

            foreach (var material in mScene.Materials)
            {
                TextureSlot slot;
                if (material.GetMaterialTexture(TextureType.Diffuse, 0, out slot) && !mTextures.ContainsKey(slot.FilePath))
                {
                    try
                    {
                        mTextures.Add(slot.FilePath, LoadTexture(slot.FilePath, sceneDirectory));
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add(ex);
                    }
                }
            }

            return new TexturesLoadResult(true, exceptions);
        }

        /// <summary>
        /// Sets the material colours and binds the diffuse texture, if the mesh's material has a
        /// loaded one.
        /// </summary>
        public LoadMaterialResult ActivateMeshMaterial(Mesh mesh)
        {
            if (mesh.MaterialIndex < 0 || mesh.MaterialIndex >= mScene.MaterialCount)
            {
                return LoadMaterialResult.NoTexturesLoaded;
            }

            var material = mScene.Materials[mesh.MaterialIndex];

            SetMaterialColor(MaterialParameter.Ambient, material.HasColorAmbient ? material.ColorAmbient : new Color4D(0.2f, 0.2f, 0.2f, 1.0f));
            SetMaterialColor(MaterialParameter.Diffuse, material.HasColorDiffuse ? material.ColorDiffuse : new Color4D(0.8f, 0.8f, 0.8f, 1.0f));
            SetMaterialColor(MaterialParameter.Specular, material.HasColorSpecular ? material.ColorSpecular : new Color4D(0, 0, 0, 1.0f));
            SetMaterialColor(MaterialParameter.Emission, material.HasColorEmissive ? material.ColorEmissive : new Color4D(0, 0, 0, 1.0f));
            // GL accepts shininess exponents from 0 to 128.
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Shininess,
                material.HasShininess ? Math.Min(Math.Max(material.Shininess * material.ShininessStrength, 0f), 128f) : 0f);

            TextureSlot slot;
            GlTexture2D texture;
            if (material.GetMaterialTexture(TextureType.Diffuse, 0, out slot) && mTextures.TryGetValue(slot.FilePath, out texture))
            {
                GL.Enable(EnableCap.Texture2D);
                texture.Activate(TextureUnit.Texture0);
                return LoadMaterialResult.TexturesLoaded;
            }

            GL.BindTexture(TextureTarget.Texture2D, 0);
            return LoadMaterialResult.NoTexturesLoaded;
        }

        public void Dispose()
        {
            foreach (var texture in mTextures.Values)
            {
                texture.Dispose();
            }
            mTextures.Clear();
        }

        /// <summary>
        /// "*N" names embedded texture N; any other path is a file, relative to the scene's folder
        /// unless rooted.
        /// </summary>
        private GlTexture2D LoadTexture(string texturePath, string sceneDirectory)
        {
            int embeddedIndex;
            if (texturePath.StartsWith("*") && int.TryParse(texturePath.Substring(1), out embeddedIndex))
            {
                if (embeddedIndex < 0 || embeddedIndex >= mScene.TextureCount)
                {
                    throw new FilePreviewGeneratorException("Embedded texture not found: " + texturePath);
                }
                return LoadEmbeddedTexture(mScene.Textures[embeddedIndex]);
            }

            var fullPath = Path.IsPathRooted(texturePath) ? texturePath : Path.Combine(sceneDirectory ?? string.Empty, texturePath);
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("Texture not found", fullPath);
            }

            return GLTexture2DFactory.FromFile(fullPath,
                new GLTexture2DParameters(TextureWrapMode.Repeat, TextureWrapMode.Repeat, TextureMinFilter.Linear, TextureMagFilter.Linear),
                GLTextureUploadOptions.None);
        }

        private static GlTexture2D LoadEmbeddedTexture(EmbeddedTexture texture)
        {
            if (texture.IsCompressed)
            {
                using (var stream = new MemoryStream(texture.CompressedData))
                {
                    return GLTexture2DFactory.FromStream(stream,
                        new GLTexture2DParameters(TextureWrapMode.Repeat, TextureWrapMode.Repeat, TextureMinFilter.Linear, TextureMagFilter.Linear),
                        GLTextureUploadOptions.None);
                }
            }

            var pixels = new byte[texture.Width * texture.Height * 4];
            for (var i = 0; i < texture.NonCompressedData.Length; i++)
            {
                var texel = texture.NonCompressedData[i];
                pixels[i * 4] = texel.B;
                pixels[i * 4 + 1] = texel.G;
                pixels[i * 4 + 2] = texel.R;
                pixels[i * 4 + 3] = texel.A;
            }

            var glTexture = GLTexture2DFactory.Create(TextureWrapMode.Repeat, TextureWrapMode.Repeat, TextureMinFilter.Linear, TextureMagFilter.Linear);
            glTexture.Upload(new System.Drawing.Size(texture.Width, texture.Height), PixelFormat.Bgra, PixelInternalFormat.Rgba, PixelType.UnsignedByte, pixels);
            return glTexture;
        }

        private static void SetMaterialColor(MaterialParameter parameter, Color4D color)
        {
            GL.Material(MaterialFace.FrontAndBack, parameter, new[] { color.R, color.G, color.B, color.A });
        }
    }
}
