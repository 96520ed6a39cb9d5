/*
 * Loads a model file into a preview generator on a worker thread and returns it with a camera and
 * a light. The first setup whose IsSetupFor accepts the file's extension supplies the importer
 * options. It also creates the camera and light from the scene's bounding box. A failed import
 * unloads the generator and yields the shared Failed result, whose members are all null; callers
 * test HasScene.
 */
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Assimp;
using Assimp.Configs;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.ModelsVisualizer;
using Sybelio.OpenGL;
using FilePreviewGeneratorLibrary;

namespace Connecter.Model.ModelsVisualizer
{
    internal class AssimpSceneLoader
    {
        private readonly AssimpSceneLoadSetup[] mSceneLoadSetups;

        public AssimpSceneLoader()
        {
            // Order matters: FirstOrDefault takes the first match, and the default setup accepts
            // every extension, so placing it last means a setup is always found.
            mSceneLoadSetups = new AssimpSceneLoadSetup[]
            {
                new BlendAssimpSceneLoadSetup(),
                new C4DAssimpSceneLoadSetup(),
                new DefaultAssimpSceneLoadSetup()
            };
        }

        public SceneLoadResult LoadScene(Connecter.IO.FilePath filePath)
        {
            var PreviewGenerator = new FilePreviewGenerator();
            var SceneLoadSetup = mSceneLoadSetups.FirstOrDefault(s => s.IsSetupFor(filePath.FileExtension));
            var PostProcessSteps = SceneLoadSetup.PostProcessSteps;
            var ImporterProperties = SceneLoadSetup.ImporterProperties;
            PreviewGenerator.LoadScene(filePath.FullPath, ImporterProperties, PostProcessSteps);
            if (PreviewGenerator.Scene == null)
            {
                // Releases the generator's resources before reporting failure.
                PreviewGenerator.UnloadScene();
                return SceneLoadResult.Failed;
            }
            AxisAlignedBoundingBox SceneBoundingBox = PreviewGenerator.Scene.GetSceneBoundingBox();
            var Camera = SceneLoadSetup.CreateCamera(SceneBoundingBox, 45.0f);
            // The ambient colour starts as default(Color4); the renderer overwrites it from its
            // settings after loading.
            var Light = SceneLoadSetup.CreateLight(SceneBoundingBox, default(OpenTK.Graphics.Color4));
            return SceneLoadResult.Successful(Light, Camera, PreviewGenerator);
        }

		public Task<SceneLoadResult> LoadSceneAsync(Connecter.IO.FilePath filePath, CancellationToken cancellation)
		{
			// The token only stops the task from starting if it is cancelled first; LoadScene
			// never checks it, so a running load is not interrupted.
			return System.Threading.Tasks.Task.Run(() => LoadScene(filePath), cancellation);
		}
	}

	internal class SceneLoadResult
    {
        public static readonly SceneLoadResult Failed = new SceneLoadResult();

        public static SceneLoadResult Successful(LightGL light, CameraGL camera, FilePreviewGenerator previewGenerator)
        {
            return new SceneLoadResult(light, camera, previewGenerator);
        }

        public LightGL Light { get; private set; }

        public CameraGL Camera { get; private set; }

        public FilePreviewGenerator PreviewGenerator { get; private set; }

        /// <summary>
        /// Failed carries no generator, so this is false only for a failed load.
        /// </summary>
        public bool HasScene { get { return PreviewGenerator != null; } }

        private SceneLoadResult() { }

        private SceneLoadResult(LightGL light, CameraGL camera, FilePreviewGenerator previewGenerator)
        {
            Light = light;
            Camera = camera;
            PreviewGenerator = previewGenerator;
        }
    }
}
