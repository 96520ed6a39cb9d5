/*
 * Turns the materials and textures of an Assimp scene into OpenGL materials and textures and
 * attaches them to the meshes under a root geometry node. Loading runs in a fixed order. Textures
 * are resolved and created first. Then one material is built per scene material index and filled
 * from the textures already loaded. Finally each mesh receives the material matching its index.
 * Textures are cached by the path written in the texture slot, so a file shared by several
 * materials is created once. Loading failures go into the returned result instead of being thrown,
 * and Dispose releases the materials and textures that were created.
 */
using Assimp;

using Sybelio.OpenGL;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer
{
    internal class MaterialManager : IDisposable
    {
        #region fields

        private readonly Scene mScene;
        private readonly GeometryNode mRootGeometryNode;
        /// <summary>
        /// Keyed by the texture slot's path as stored in the scene, not by the resolved path;
        /// LoadMaterial looks textures up by that same key.
        /// </summary>
        private readonly Dictionary<String, GlTexture2D> mTexturePathGLTextureMap = new Dictionary<String, GlTexture2D>();
        /// <summary>
        /// Keyed by position in the scene's material list, which is what each mesh's MaterialIndex
        /// refers to.
        /// </summary>
        private readonly Dictionary<Int32, GLMaterial> mMaterialIndexGlMaterialMap = new Dictionary<Int32, GLMaterial>();

        #endregion fields

        #region properties

        /// <summary>
        /// True once at least one texture has been created, whether it was loaded from a file or
        /// from embedded data.
        /// </summary>
        public Boolean HasTextures
        {
            get
            {
                return mTexturePathGLTextureMap.Count > 0;
            }
        }

        #endregion properties

        #region constructor

        public MaterialManager(GeometryNode rootGeometryNode)
        {
            mRootGeometryNode = rootGeometryNode;
            mScene = mRootGeometryNode.Scene;
        }

        #endregion constructor

        #region public methods

        /// <summary>
        /// A scene without materials returns the shared not-available result before anything is
        /// loaded. Otherwise the result reports textures as available even if every texture failed,
        /// and those failures are in its exception list. The steps must stay in this order because
        /// materials read the texture cache and meshes read the material map.
        /// </summary>
        public async Task<TexturesLoadResult> LoadMaterialsAsync(IO.FilePath sceneFilePath)
        {
            if (mScene.MaterialCount == 0)
            {
                return TexturesLoadResult.TexturesNotAvailable;
            }

            List<Exception> exceptions = new List<Exception>();
            await LoadGLTexturesAsync(sceneFilePath, exceptions);
            LoadGlMaterialsFromAssimpMaterials(sceneFilePath);
            AssignGLMaterials();

            return new TexturesLoadResult(true, exceptions);
        }

        /// <summary>
        /// Synchronous twin of LoadMaterialsAsync, with the same order of steps and the same
        /// result.
        /// </summary>
        public TexturesLoadResult LoadMaterials(IO.FilePath sceneFilePath)
        {
            if (mScene.MaterialCount == 0)
            {
                return TexturesLoadResult.TexturesNotAvailable;
            }

            List<Exception> exceptions = new List<Exception>();
            LoadGLTextures(sceneFilePath, exceptions);
            LoadGlMaterialsFromAssimpMaterials(sceneFilePath);
            AssignGLMaterials();

            return new TexturesLoadResult(true, exceptions);
        }

        public void Dispose()
        {
            // Releases the materials first, then every cached texture, including textures that no
            // material references.
            foreach (var glMaterial in mMaterialIndexGlMaterialMap.Values)
            {
                glMaterial.Dispose();
            }

            foreach (var glTexture in mTexturePathGLTextureMap.Values)
            {
                glTexture.Dispose();
            }
        }

        #endregion public methods

        #region private methods for loading
        
        private void LoadGLTextures(IO.FilePath sceneFilePath, List<Exception> exceptions)
        {
            // Where is evaluated lazily as the loop runs, so a path that loaded earlier in this
            // loop is skipped when a later slot repeats it. A path that failed is tried again.
            foreach (var textureSlot in mScene.EnumerateTextureSlots().Where(s => !ContainsTextureFor(s.FilePath)))
            {
                TryLoadTextureForSlot(sceneFilePath, textureSlot, exceptions);
            }
        }

        private async Task LoadGLTexturesAsync(IO.FilePath sceneFilePath, List<Exception> exceptions)
        {
            // Textures load one after another. Each await finishes before the next slot is
            // checked, so the cache check sees the earlier results.
            foreach (var textureSlot in mScene.EnumerateTextureSlots().Where(s => !ContainsTextureFor(s.FilePath)))
            {
                await TryLoadTextureForSlotAsync(sceneFilePath, textureSlot, exceptions);
            }
        }

        private void LoadGlMaterialsFromAssimpMaterials(IO.FilePath sceneFilePath)
        {
            for (Int32 materialIndex = 0; materialIndex < mScene.Materials.Count; materialIndex++)
            {
                Material material = mScene.Materials[materialIndex];

                LoadMaterial(sceneFilePath, material, materialIndex);
            }
        }

        private void LoadMaterial(IO.FilePath sceneFilePath, Material assimpMaterial, Int32 materialIndex)
        {
            GLMaterial glMaterial = CreateGLMaterialFromAssimpMaterial(assimpMaterial);

            // Dictionary.Add throws ArgumentException if this index is already present, which
            // happens when loading runs a second time on the same manager.
            mMaterialIndexGlMaterialMap.Add(materialIndex, glMaterial);

            foreach (var textureSlot in assimpMaterial.GetAllMaterialTextures())
            {
                GlTexture2D glTexture = null;

                // A texture whose load failed is absent from the cache, so its slot stays
                // unfilled.
                if (mTexturePathGLTextureMap.TryGetValue(textureSlot.FilePath, out glTexture))
                {
                    glMaterial.FillTextureSlot(GetGlMaterialTextureSlotType(textureSlot.TextureType), glTexture, false);
                }
            }
        }

        private void AssignGLMaterials()
        {
            foreach (var actorMesh in mRootGeometryNode.EnumerateMeshes())
            {
                GLMaterial glMaterial = null;

                // Meshes whose material index has no entry are left unchanged.
                if (mMaterialIndexGlMaterialMap.TryGetValue(actorMesh.MaterialIndex, out glMaterial))
                {
                    actorMesh.AssignMaterial(glMaterial);
                }
            }
        }

        #endregion private methods for loading

        #region private methods

        private Boolean ContainsTextureFor(String path)
        {
            return mTexturePathGLTextureMap.ContainsKey(path);
        }

        /// <summary>
        /// Maps each Assimp texture type to the slot type of the same name, with Normals going to
        /// Normal; any value not listed falls through to Unknown.
        /// </summary>
        private GLMaterialTextureSlotType GetGlMaterialTextureSlotType(TextureType textureType)
        {
            switch (textureType)
            {
                case TextureType.None:
                    return GLMaterialTextureSlotType.None;
                case TextureType.Diffuse:
                    return GLMaterialTextureSlotType.Diffuse;
                case TextureType.Specular:
                    return GLMaterialTextureSlotType.Specular;
                case TextureType.Ambient:
                    return GLMaterialTextureSlotType.Ambient;
                case TextureType.Emissive:
                    return GLMaterialTextureSlotType.Emissive;
                case TextureType.Height:
                    return GLMaterialTextureSlotType.Height;
                case TextureType.Normals:
                    return GLMaterialTextureSlotType.Normal;
                case TextureType.Shininess:
                    return GLMaterialTextureSlotType.Shininess;
                case TextureType.Opacity:
                    return GLMaterialTextureSlotType.Opacity;
                case TextureType.Displacement:
                    return GLMaterialTextureSlotType.Displacement;
                case TextureType.Lightmap:
                    return GLMaterialTextureSlotType.Lightmap;
                case TextureType.Reflection:
                    return GLMaterialTextureSlotType.Reflection;
                case TextureType.Unknown:
                    return GLMaterialTextureSlotType.Unknown;
            }
            
            return GLMaterialTextureSlotType.Unknown;
        }

        private GLMaterial CreateGLMaterialFromAssimpMaterial(Material assimpMaterial)
        {
            // The builder is disposed when this block ends, after Build has produced the material.
            using (var glMaterialBuilder = new MaterialBuilder())
            {
                if (assimpMaterial.HasColorDiffuse)
                {
                    glMaterialBuilder.SetColorForTexture(GLMaterialTextureSlotType.Diffuse, assimpMaterial.ColorDiffuse.ToOpenTKColor());
                }

                if (assimpMaterial.HasColorSpecular)
                {
                    glMaterialBuilder.SetColorForTexture(GLMaterialTextureSlotType.Specular, assimpMaterial.ColorSpecular.ToOpenTKColor());
                }

                // Ambient is set only when all three channels are nonzero, so a declared ambient
                // of (0.2, 0, 0.2), for example, is ignored.
                if (assimpMaterial.HasColorAmbient && assimpMaterial.ColorAmbient.R != 0 && assimpMaterial.ColorAmbient.G != 0 && assimpMaterial.ColorAmbient.B != 0)
                {
                    glMaterialBuilder.SetColorForTexture(GLMaterialTextureSlotType.Ambient, assimpMaterial.ColorAmbient.ToOpenTKColor());
                }

                if (assimpMaterial.HasColorEmissive)
                {
                    glMaterialBuilder.SetColorForTexture(GLMaterialTextureSlotType.Emissive, assimpMaterial.ColorEmissive.ToOpenTKColor());
                }

                // These defaults of 1 stay in effect for whichever of the two values the material
                // does not declare.
                Single shininess = 1f;
                Single shininessStrength = 1f;

                if (assimpMaterial.HasShininess)
                {
                    shininess = assimpMaterial.Shininess;
                }

                if (assimpMaterial.HasShininessStrength)
                {
                    shininessStrength = assimpMaterial.ShininessStrength;
                }

                glMaterialBuilder.SetShininess(new GLMaterialShininess(shininess, shininessStrength));

                return glMaterialBuilder.Build();
            }
        }

        private GlTexture2D TryLoadTextureForSlot(IO.FilePath sceneFileFullPath, TextureSlot textureSlot, List<Exception> exceptions)
        {
            GlTexture2D glTexture = null;
            String textureFileFullPath = null;

            try
            {
                // The texture path is resolved against the scene file's directory. A null or empty
                // result creates nothing and records no error.
                textureFileFullPath = TexturePathResolver.TryResolvePath(textureSlot.FilePath, sceneFileFullPath.DirectoryPath, 0);

                if(textureFileFullPath.IsNotNullOrEmpty())
                {
                    glTexture = LoadTextureForSlotFromPath(textureFileFullPath, textureSlot);
                }
            }
            catch (FileNotFoundException ex)
            {
                // textureFileFullPath is still null here if the resolver itself threw, so the
                // wrapped exception may carry no path.
                exceptions.Add(new TextureFileNotFoundException(textureFileFullPath, "Texture not found", ex));
            }
            catch (Exception ex)
            {
                // Any other failure is recorded unchanged; the callers ignore the returned texture
                // and rely on the cache instead.
                exceptions.Add(ex);
            }

            return glTexture;
        }

        private async Task<GlTexture2D> TryLoadTextureForSlotAsync(IO.FilePath sceneFileFullPath, TextureSlot textureSlot, List<Exception> exceptions)
        {
            GlTexture2D glTexture = null;
            String textureFileFullPath = null;

            try
            {
                // Same handling as TryLoadTextureForSlot, except that path resolution is awaited.
                textureFileFullPath = await TexturePathResolver.TryResolvePathAsync(textureSlot.FilePath, sceneFileFullPath.DirectoryPath, 0);

                if (textureFileFullPath.IsNotNullOrEmpty())
                {
                    glTexture = LoadTextureForSlotFromPath(textureFileFullPath, textureSlot);
                }
            }
            catch (FileNotFoundException ex)
            {
                exceptions.Add(new TextureFileNotFoundException(textureFileFullPath, "Texture not found", ex));
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }

            return glTexture;
        }

        private GlTexture2D LoadTextureForSlotFromPath(String textureFilePath, TextureSlot textureSlot)
        {
            GlTexture2D glTexture;

            if (ContainsTextureFor(textureFilePath))
            {
                glTexture = mTexturePathGLTextureMap[textureFilePath];
            }
            else
            {
                // A leading asterisk marks an index into the scene's embedded texture list; "*2",
                // for example, refers to the third entry.
                Boolean isEmbedded = textureFilePath.StartsWith("*");

                if (isEmbedded)
                {
                    glTexture = TryLoadEmbeddedTexture(textureSlot, textureFilePath);
                }
                else
                {
                    glTexture = TryLoadTextureFromFile(textureSlot, textureFilePath);
                }
            }

            return glTexture;
        }

        private GlTexture2D TryLoadEmbeddedTexture(TextureSlot textureSlot, String textureFilePath)
        {
            Int32 index;

            // Returns null without recording an error when the scene has no embedded textures,
            // when the text after the asterisk is not an integer, or when the index is not below
            // TextureCount.
            if (mScene.HasTextures && Int32.TryParse(textureFilePath.Substring(1), out index))
            {
                if (index < mScene.TextureCount)
                {
                    EmbeddedTexture embeddedTexture = mScene.Textures[index];
                    GlTexture2D glTexture = CreateGlTextureFromEmbeddedTexture(embeddedTexture);

                    // Cached under the slot's own path so that LoadMaterial can find it.
                    mTexturePathGLTextureMap.Add(textureSlot.FilePath, glTexture);

                    return glTexture;
                }
            }

            return null;
        }

        private GlTexture2D TryLoadTextureFromFile(TextureSlot textureSlot, String textureFilePath)
        {
            // File textures repeat in both directions, use nearest filtering and are flipped
            // vertically on upload.
            var glTexture = GLTexture2DFactory.FromFile(textureFilePath, new GLTexture2DParameters(OpenTK.Graphics.OpenGL.TextureWrapMode.Repeat, OpenTK.Graphics.OpenGL.TextureWrapMode.Repeat, TextureMinFilter.Nearest, TextureMagFilter.Nearest, false), GLTextureUploadOptions.FlipVertically);

            mTexturePathGLTextureMap.Add(textureSlot.FilePath, glTexture);

            return glTexture;
        }

        private GlTexture2D CreateGlTextureFromEmbeddedTexture(EmbeddedTexture texture)
        {
            // Embedded textures with a compressed format hint clamp at the edges, and raw texel
            // data repeats; both use linear filtering.
            OpenTK.Graphics.OpenGL.TextureWrapMode wrap = String.IsNullOrEmpty(texture.CompressedFormatHint) ? OpenTK.Graphics.OpenGL.TextureWrapMode.Repeat : OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge;

            var gltexture = GLTexture2DFactory.Create(wrap, wrap, TextureMinFilter.Linear, TextureMagFilter.Linear);

            // Uploaded as four-channel BGRA unsigned bytes at the decoded image's width and
            // height, or the texel width and height for uncompressed data.
            Size size;
            Byte[] bgraData = GetEmbeddedTextureBgraData(texture, out size);
            gltexture.Upload(size, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelInternalFormat.Four, PixelType.UnsignedByte, bgraData);

            return gltexture;
        }

        /// <summary>
        /// Returns pixels as tightly packed B, G, R, A bytes, four per pixel and row after row, and
        /// reports the image size through the out parameter.
        /// </summary>
        private static Byte[] GetEmbeddedTextureBgraData(EmbeddedTexture texture, out Size size)
        {
            if (texture.HasCompressedData)
            {
                using (var stream = new MemoryStream(texture.CompressedData))
                using (var bitmap = new System.Drawing.Bitmap(stream))
                {
                    size = bitmap.Size;
                    // Format32bppArgb keeps each pixel in memory as B, G, R, A bytes, which
                    // matches the BGRA format used for the upload.
                    var bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, size.Width, size.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    try
                    {
                        // Rows are copied one at a time because the bitmap's stride can differ
                        // from the packed row length. Example: width 3 gives 12-byte rows, so row
                        // 1 is read from Scan0 + Stride and written at data[12].
                        Int32 rowLength = size.Width * 4;
                        Byte[] data = new Byte[rowLength * size.Height];
                        for (Int32 row = 0; row < size.Height; row++)
                        {
                            System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0 + row * bitmapData.Stride, data, row * rowLength, rowLength);
                        }
                        return data;
                    }
                    finally
                    {
                        // Unlocking in finally releases the locked bits even if copying throws,
                        // before the using blocks dispose the bitmap and the stream.
                        bitmap.UnlockBits(bitmapData);
                    }
                }
            }

            // Uncompressed data takes the texture's own width and height, and each texel is
            // rewritten in B, G, R, A order; texel 1, for example, fills bytes 4 to 7.
            size = new Size(texture.Width, texture.Height);
            Texel[] texels = texture.NonCompressedData;
            Byte[] bytes = new Byte[texels.Length * 4];
            for (Int32 i = 0; i < texels.Length; i++)
            {
                bytes[i * 4] = texels[i].B;
                bytes[i * 4 + 1] = texels[i].G;
                bytes[i * 4 + 2] = texels[i].R;
                bytes[i * 4 + 3] = texels[i].A;
            }
            return bytes;
        }
        #endregion private methods
    }
}
