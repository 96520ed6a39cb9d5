/*
 * Loads the textures referenced by a scene, turns each scene material into a GL material and
 * attaches those materials to the meshes under a root node. Textures are keyed by file path, so a
 * file shared by several slots is loaded once, and failed loads are collected instead of stopping
 * the run. Textures must be loaded before materials, because materials are built from the
 * path-to-texture map. The manager owns every texture and material it creates and disposes them
 * together.
 */
using Assimp;
using Connecter.IO;
using Connecter.Model;
using sybelio.IO;
using Sybelio.OpenGL;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    internal class MaterialManager : IDisposable
    {
        /// <summary>
        /// True once at least one texture has loaded successfully.
        /// </summary>
        public bool HasTextures => _TexturePathGLTextureMap.Count > 0;
        
        public MaterialManager(IFileSystem fileSystem, IImagePreviewsGenerator imagePreviesGenerator, GeometryNode rootGeometryNode)
        {
            mFileSystem = fileSystem;
            mImagePreviesGenerator = imagePreviesGenerator;

            _RootGeometryNode = rootGeometryNode;
            _Scene = _RootGeometryNode.Scene;
        }

        #region Public methods

        /// <summary>
        /// Meant to run once per instance: a second run would add the same material indices again,
        /// and Dictionary.Add throws on a duplicate key. A scene with no materials returns early
        /// without loading anything.
        /// </summary>
        public MaterialsLoadResult LoadMaterials(FilePath sceneFilePath, MaterialLoadOptions materialLoadOptions)
        {
            if (_Scene.MaterialCount == 0)
            {
                return MaterialsLoadResult.MaterialsNotAvailable;
            }
            List<Exception> textureLoadErrors = new List<Exception>();
            LoadGLTextures(sceneFilePath, materialLoadOptions, textureLoadErrors);
            LoadGlMaterialsFromAssimpMaterials();
            AssignGLMaterials();
            return new MaterialsLoadResult(true, textureLoadErrors);
        }

        /// <summary>
        /// Same steps as LoadMaterials; only texture loading is awaited, one slot at a time.
        /// </summary>
        public async Task<MaterialsLoadResult> LoadMaterialsAsync(FilePath sceneFilePath, MaterialLoadOptions materialLoadOptions)
        {
            if (_Scene.MaterialCount == 0)
            {
                return MaterialsLoadResult.MaterialsNotAvailable;
            }
            var textureLoadErrors = new List<Exception>();
            await LoadGLTexturesAsync(sceneFilePath, materialLoadOptions, textureLoadErrors);
            LoadGlMaterialsFromAssimpMaterials();
            AssignGLMaterials();
            return new MaterialsLoadResult(true, textureLoadErrors);
        }
        #endregion
        #region LoadMaterials, Private methods

        private void LoadGLTextures(FilePath sceneFilePath, MaterialLoadOptions materialLoadOptions, List<Exception> textureLoadErrors)
        {
            foreach (var textureSlot in _Scene.EnumerateTextureSlots())
            {
                if (ShouldLoadTexture(textureSlot, materialLoadOptions))
                {
                    var result = TryLoadTextureForSlot(sceneFilePath, textureSlot);
                    ProcessTextureLoadResult(textureSlot, result, textureLoadErrors);
                }
            }
        }

        private async Task LoadGLTexturesAsync(FilePath sceneFilePath, MaterialLoadOptions materialLoadOptions, List<Exception> textureLoadErrors)
        {
            foreach (var textureSlot in _Scene.EnumerateTextureSlots())
            {
                if (ShouldLoadTexture(textureSlot, materialLoadOptions))
                {
                    var result = await TryLoadTextureForSlotAsync(sceneFilePath, textureSlot);
                    ProcessTextureLoadResult(textureSlot, result, textureLoadErrors);
                }
            }
        }

        private void LoadGlMaterialsFromAssimpMaterials()
        {
            // Entries are keyed by the position in _Scene.Materials, which is the value meshes
            // hold in MaterialIndex.
            for (var i = 0; i < _Scene.Materials.Count; i++)
            {
                var assimpMaterial = _Scene.Materials[i];
                var loadGLMaterialAction = new LoadGlMaterialsFromAssimpMaterialAction(assimpMaterial, _TexturePathGLTextureMap);
                var glMaterial = loadGLMaterialAction.Execute();
                _MaterialIndexGlMaterialMap.Add(i, glMaterial);
            }
        }

        private void AssignGLMaterials()
        {
            foreach (var mesh in _RootGeometryNode.EnumerateMeshes())
            {
                GLMaterial glMaterial = null;
                // A mesh whose MaterialIndex has no entry is left unchanged.
                if (_MaterialIndexGlMaterialMap.TryGetValue(mesh.MaterialIndex, out glMaterial))
                {
                    mesh.AssignMaterial(glMaterial);
                }
            }
        }

        private LoadTextureForSlotResult TryLoadTextureForSlot(FilePath sceneFileFullPath, TextureSlot textureSlot)
        {
            var action = new LoadTextureForSlotAction(mFileSystem, mImagePreviesGenerator, new LoadTextureForSlotActionParams(_Scene, sceneFileFullPath, textureSlot));
            return action.Execute();
        }

        private async Task<LoadTextureForSlotResult> TryLoadTextureForSlotAsync(FilePath sceneFileFullPath, TextureSlot textureSlot)
        {
            var action = new LoadTextureForSlotAction(mFileSystem, mImagePreviesGenerator, new LoadTextureForSlotActionParams(_Scene, sceneFileFullPath, textureSlot));
            return await action.ExecuteAsync();
        }

        /// <summary>
        /// Skips a slot whose file path is already cached or whose slot type the options exclude.
        /// </summary>
        private bool ShouldLoadTexture(TextureSlot textureSlot, MaterialLoadOptions materialLoadOptions)
        {
            var glMaterialTextureSlotType = textureSlot.TextureType.ToGlMaterialTextureSlotType();
            return !ContainsTextureFor(textureSlot) && materialLoadOptions.ShouldLoadSlot(glMaterialTextureSlotType);
        }

        private bool ContainsTextureFor(TextureSlot textureSlot)
        {
            return _TexturePathGLTextureMap.ContainsKey(textureSlot.FilePath);
        }

        /// <summary>
        /// A result that is neither successful nor failed adds nothing to either collection.
        /// </summary>
        private void ProcessTextureLoadResult(TextureSlot textureSlot, LoadTextureForSlotResult result, List<Exception> textureLoadErrors)
        {
            if (result.IsSuccessful)
            {
                _TexturePathGLTextureMap.Add(textureSlot.FilePath, result.Texture);
            }
            else if (result.HasFailed)
            {
                textureLoadErrors.Add(result.Exception);
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Materials are disposed before the textures they were built from.
        /// </summary>
        public void Dispose()
        {
            foreach (var material in _MaterialIndexGlMaterialMap.Values)
            {
                material.Dispose();
            }
            foreach (var texture in _TexturePathGLTextureMap.Values)
            {
                texture.Dispose();
            }
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Fields

        private readonly IFileSystem mFileSystem;
        private readonly IImagePreviewsGenerator mImagePreviesGenerator;
        /// <summary>
        /// Keyed by the file path stored in the scene's texture slot, exactly as given.
        /// </summary>
        private readonly Dictionary<string, GlTexture2D> _TexturePathGLTextureMap = new Dictionary<string, GlTexture2D>();
        private readonly Dictionary<int, GLMaterial> _MaterialIndexGlMaterialMap = new Dictionary<int, GLMaterial>();
        private readonly Scene _Scene;
        private readonly GeometryNode _RootGeometryNode;

        #endregion
    }
}
