/*
 * Imports a model file with Assimp and wraps it, together with a camera and a light, in an
 * MVScene. It then builds the scene's skeletal and geometry trees through AssimpNodesLoader.
 * Importer settings come from the first load setup that accepts the file extension, and that same
 * setup builds the camera and light from the scene's bounding box. Run and RunAsync follow the
 * same two steps. If any step throws, a scene already created is disposed before the exception is
 * rethrown, so Scene may then hold a disposed object.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Assimp;
using Assimp.Configs;
using Connecter.IO;
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
    internal class AssimpSceneLoader
    {
        /// <summary>
        /// Searched in array order, and the earliest setup that accepts the extension wins.
        /// </summary>
        private readonly AssimpSceneLoadSetup[] mSceneLoadSetups;
        private readonly FilePath mFilePath;
        private readonly Viewport mViewport;
        private readonly ModelVisualizerMode mMode;
        private readonly CancellationToken mCancellation;

        public MVScene Scene { get; private set; }

        public bool HasScene => Scene != null;

        public AssimpSceneLoader(FilePath filePath, Viewport viewport, ModelVisualizerMode mode, CancellationToken cancellation)
        {
            mFilePath = filePath;
            mViewport = viewport;
            mMode = mode;
            mCancellation = cancellation;

            mSceneLoadSetups = new AssimpSceneLoadSetup[]
            {
                new BlendAssimpSceneLoadSetup(),
                new C4DAssimpSceneLoadSetup(),
                new DefaultAssimpSceneLoadSetup()
            };
        }

        public void Run()
        {
            try
            {
                LoadScene(mFilePath, mViewport);

                // False when the importer returned null; in that case no nodes are loaded and
                // Scene stays null.
                if (HasScene)
                {
                    LoadNodes();
                }
            }
            catch (Exception)
            {
                Scene?.Dispose();
                throw;
            }
        }

        public async Task RunAsync()
        {
            try
            {
                // LoadScene runs on a pool thread. The token only keeps it from starting; inside,
                // the token is checked after the import finishes.
                await Task.Run(() => LoadScene(mFilePath, mViewport), mCancellation);

                if (HasScene)
                {
                    await LoadNodesAsync();
                }
            }
            catch (Exception)
            {
                Scene?.Dispose();
                throw;
            }
        }

        private void LoadScene(FilePath filePath, Viewport viewport)
        {
            var loadSetup = mSceneLoadSetups.FirstOrDefault(s => s.IsSetupFor(filePath.FileExtension));
            var assimpScene = LoadSceneWithSetup(filePath, loadSetup);

            // Checked after the possibly long import and before the camera, light and MVScene are
            // built, so a cancelled load creates no scene object.
            mCancellation.ThrowIfCancellationRequested();

            if (assimpScene != null)
            {
                var sceneBoundingBox = assimpScene.GetSceneBoundingBox();
                var camera = loadSetup.CreateCamera(sceneBoundingBox, viewport, 45);
                var light = loadSetup.CreateLight(sceneBoundingBox, default(OpenTK.Graphics.Color4));

                Scene = new MVScene(mFilePath, assimpScene, camera, light);
            }
        }

        private Scene LoadSceneWithSetup(FilePath filePath, AssimpSceneLoadSetup setup)
        {
            var postProcessingSteps = setup.PostProcessSteps;
            var propertyConfigs = setup.ImporterProperties;

            // Configs are applied to the context before the import call, and a null config list
            // skips that step; the context is disposed once ImportFile returns.
            using (var assimpContext = new AssimpContext())
            {
                if (propertyConfigs != null)
                {
                    foreach (PropertyConfig propertyConfig in propertyConfigs)
                    {
                        assimpContext.SetConfig(propertyConfig);
                    }
                }

                return assimpContext.ImportFile(filePath.FullPath, postProcessingSteps);
            }
        }

        private void LoadNodes()
        {
            var nodesLoader = new AssimpNodesLoader(Scene.AssimpScene, mMode, mCancellation);
            nodesLoader.Run();

            // Assigned after the loader finishes; RootSkeletalNode is null unless the mode loads
            // skeleton animations.
            Scene.RootSkeletalNode = nodesLoader.RootSkeletalNode;
            Scene.RootGeometryNode = nodesLoader.RootGeometryNode;
        }

        private async Task LoadNodesAsync()
        {
            var nodesLoader = new AssimpNodesLoader(Scene.AssimpScene, mMode, mCancellation);
            await nodesLoader.RunAsync();

            Scene.RootSkeletalNode = nodesLoader.RootSkeletalNode;
            Scene.RootGeometryNode = nodesLoader.RootGeometryNode;
        }
    }
}
