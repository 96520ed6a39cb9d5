/*
 * Loads an external model file into a scene, choosing the loader from the file extension: glTF/GLB
 * files go to the glTF loader, 3MF files go to the 3MF loader, and every other extension goes to
 * the Assimp loader. Each private loader method turns its loader's own status into a
 * LoadSceneResult. glTF and Assimp scenes then pass a check that rejects them when no mesh has
 * texture coordinates. Execute applies the optional material from the parameters to every node of
 * a successful scene and turns any thrown exception into an unexpected-error result, so callers
 * get a result object rather than an exception.
 */
using sybelio.IO;
using Sybelio.OpenGL.PBR;
using System;
using Connecter.Components.ModelsVisualizer._3MF;
using Connecter.IO;
using Connecter.Model;
using Connecter.Components.ModelsVisualizer.Assimp;
using Connecter.Components.ModelsVisualizer.Gltf;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    /// <summary>
    /// Provides an action to load a model file (not a PN+ scene) and set the current scene
    /// </summary>
    internal class LoadSceneFromExternalGeometryAction
    {
        #region Instance fields
        /// <summary>
        /// The file system and previews generator are only handed on to the loaders, and the
        /// previews generator is used only by the 3MF path.
        /// </summary>
        private readonly IFileSystem mFileSystem;
        private readonly IImagePreviewsGenerator mImagePreviewsGenerator;
        private readonly LoadSceneFromExternalGeometryActionParms mParams;
        #endregion //Instance fields

        #region Constructors public
        public LoadSceneFromExternalGeometryAction(
            IFileSystem fileSystem,
            IImagePreviewsGenerator imagePreviewsGenerator,
            LoadSceneFromExternalGeometryActionParms prms)
        {
            this.mFileSystem = fileSystem;
            this.mImagePreviewsGenerator = imagePreviewsGenerator;
            this.mParams = prms;
        }
        #endregion //Constructors public 
        #region Instance methods public
        public LoadSceneResult Execute()
        {
            var ret = default(LoadSceneResult);
            try
            {
                if (this.mParams.GeometryFilePath.FileExtension.IsGLTForGLB())
                {
                    ret = this.LoadGltfScene();
                }
                else if (this.mParams.GeometryFilePath.FileExtension.Is3mf())
                {
                    ret = this.Load3mfScene();
                }
                else
                {
                    ret = this.LoadAssimpScene();
                }
               

                // The material is applied only on success, because failed results carry no scene.
                // With a null material the scene keeps whatever materials its loader produced, and
                // the glTF loader is told to skip them.
                if (ret.IsSuccessful && this.mParams.Material != null)
                {
                    ret.Scene.AssignMaterialToAllNodes(this.mParams.Material);
                }
            }
            catch (Exception ex)
            {
                ret = LoadSceneResult.FromUnexpectedError(ex);
            }
            return ret;
        }
        #endregion //Instance methods public

        #region Instance methods private
        private LoadSceneResult LoadAssimpScene()
        {
            var ret = default(LoadSceneResult);
            var loader = new AssimpSceneLoader(
                   this.mFileSystem,
                   new AssimpSceneSource(filePath: this.mParams.GeometryFilePath),
                   viewport: this.mParams.Viewport,
                   loadOptions: AssimpSceneLoadOptions.None,
                   System.Threading.CancellationToken.None
                   );
            // The Assimp loader exposes its outcome through HasScene and Scene, which are read
            // after Run.
            loader.Run();
            if (loader.HasScene)
            {
                ret = this.ValidateAssimpScene(loader.Scene);
                if(ret.IsSuccessful) {
                    // Only Assimp scenes get a new main light here, sized from the scene's
                    // bounding box, and only after validation has passed.
                    ret.Scene.ChangeMainLight(LightInitializer.CreateLight(ret.Scene.BoundingBox));
                }
            }
            else
            {
                // A missing Assimp scene maps to the shared SceneNotAvailable instance, not to an
                // unsupported-scene error.
                ret = LoadSceneResult.SceneNotAvailable;
            }
            return ret;
        }

        private LoadSceneResult LoadGltfScene()
        {
            var ret = default(LoadSceneResult);
            // Materials in the glTF file are skipped, and the vertex-buffer slots configuration
            // from the parameters is passed only on this path.
            var loader = new GltfSceneLoader(
                fileSystem: this.mFileSystem,
                prms: new GltfSceneLoadParams(
                    filePath: this.mParams.GeometryFilePath,
                    viewport: this.mParams.Viewport,
                    loadOptions: GltfSceneLoadOptions.SkipMaterial,
                    slotsConfiguration: this.mParams.SlotsConfiguration,
                    cancellation: System.Threading.CancellationToken.None)
                );

            var loaderResult = loader.Run();
            switch (loaderResult.Status)
            {
                case GltfSceneLoadStatus.Successful:
                    ret = this.ValidateGltfScene(loaderResult.Scene);
                    break;

                // Format, version and extension problems all become an unsupported-scene result
                // that carries the loader's own message.
                case GltfSceneLoadStatus.InvalidFormat:
                case GltfSceneLoadStatus.UnsupportedVersion:
                case GltfSceneLoadStatus.UnsupportedExtension:
                    ret = LoadSceneResult.UnsupportedScene(loaderResult.ErrorMessage);
                    break;

                // Any status not listed above becomes an unexpected-error result instead of an
                // exception.
                default:
                    ret = LoadSceneResult.FromUnexpectedError(
                       new NotSupportedException("GltfSceneLoadStatus not supported"));
                    break;
            }
            return ret;
        }

        private LoadSceneResult Load3mfScene()
        {
            var ret = default(LoadSceneResult);
            var loader = new _3mfSceneLoader(
                this.mFileSystem,
                this.mImagePreviewsGenerator,
                new Load3mfParams(
                    filePath: this.mParams.GeometryFilePath,
                    viewport: this.mParams.Viewport,
                    cancellation: System.Threading.CancellationToken.None)
                );

            var loaderResult = loader.Run();

            switch (loaderResult.Status)
            {
                // 3MF scenes skip the texture-coordinate check and keep the loader's warnings in
                // the result.
                case Load3mfSceneStatus.Successful:
                    ret = LoadSceneResult.WithScene(
                        loaderResult.Scene,
                        loaderResult.Warnings);
                    break;

                case Load3mfSceneStatus.SceneNotAvailable:
                    ret = LoadSceneResult.SceneNotAvailable;
                    break;

                case Load3mfSceneStatus.Invalid3mfFile:
                    ret = LoadSceneResult.UnsupportedScene(loaderResult.ErrorMessage);
                    break;

                default:
                    ret = LoadSceneResult.FromUnexpectedError(
                       new NotSupportedException("Load3mfSceneStatus not supported"));
                    break;
            }

            return ret;
        }

        private LoadSceneResult ValidateAssimpScene(MVScene scene)
        {
            var ret = default(LoadSceneResult);
            // The scene is rejected only when every mesh lacks texture coordinates, so one mesh
            // that has them is enough to pass.
            if (scene.AreAllMeshesWithoutTexCoords())
            {
                ret = LoadSceneResult.UnsupportedScene(
                       ErrorMessages.InteractiveViewer.SceneWithoutTexCoords);
            }
            else
            {
                ret = LoadSceneResult.WithScene(scene);
            }

            return ret;
        }

        /// <summary>
        /// Applies the same rule as the Assimp check, here to glTF scenes.
        /// </summary>
        private LoadSceneResult ValidateGltfScene(GltfScene scene)
        {
            var ret = default(LoadSceneResult);
            if (scene.AreAllMeshesWithoutTexCoords())
            {
                ret = LoadSceneResult.UnsupportedScene(
                       ErrorMessages.InteractiveViewer.SceneWithoutTexCoords);
            }
            else
            {
                ret = LoadSceneResult.WithScene(scene);
            }

            return ret;
        }

        #endregion //Instance methods private
    }
}
