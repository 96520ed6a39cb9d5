/*
 * Loads a model source into an MVScene in two measured steps. The first is the Assimp import,
 * which also builds a camera and a light from the scene's bounding box. The second builds the node
 * trees with AssimpNodesLoader. Run and RunAsync follow the same order, and the node step is
 * skipped when the import produced no scene. On any exception, a scene already built is disposed
 * and the exception is rethrown.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using sybelio.IO;
using Connecter.Components.ModelsVisualizer.Assimp;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
	internal class AssimpSceneLoader
	{
		public MVScene Scene { get; private set; }
		public bool HasScene => Scene != null;

		readonly IFileSystem mFileSystem;
		readonly IActivityLogger mActivityLogger;
		readonly Sybelio.Graphics.Viewport mViewport;
		readonly AssimpSceneLoadOptions mLoadOptions;
		readonly CancellationToken mCancellation;
		readonly AssimpSceneSource mSource;

		public AssimpSceneLoader(IFileSystem fileSystem, AssimpSceneSource source, Sybelio.Graphics.Viewport viewport, AssimpSceneLoadOptions loadOptions, CancellationToken cancellation)
			: this(fileSystem, NullActivityLodder.Instance, source, viewport, loadOptions, cancellation)
		{
		}

		public AssimpSceneLoader(IFileSystem fileSystem, IActivityLogger activityLogger, AssimpSceneSource source, Sybelio.Graphics.Viewport viewport, AssimpSceneLoadOptions loadOptions, CancellationToken cancellation)
		{
			mFileSystem = fileSystem;
			mActivityLogger = activityLogger;
			mSource = source;
			mViewport = viewport;
			mLoadOptions = loadOptions;
			mCancellation = cancellation;
		}

		public void Run()
		{
			try
			{
				mActivityLogger.Measure("Load scene", LoadScene);
				if (HasScene)
					mActivityLogger.Measure("Load nodes", LoadNodes);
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
				await mActivityLogger.MeasureAsync("Load scene", LoadSceneAsync);

				if (HasScene)
					await mActivityLogger.MeasureAsync("Load nodes", LoadNodesAsync);
			}
			catch (Exception)
			{
				Scene?.Dispose();
				throw;
			}
		}

		void LoadScene()
		{
			var loadSceneResult = LoadAssimpScene();
			// Checked after the import and before the camera and MVScene are built, so a load
			// cancelled during import creates no scene.
			mCancellation.ThrowIfCancellationRequested();
			FinalizeSceneLoad(loadSceneResult);
		}

		async Task LoadSceneAsync()
		{
			var loadSceneResult = await LoadAssimpSceneAsync();
			mCancellation.ThrowIfCancellationRequested();
			FinalizeSceneLoad(loadSceneResult);
		}

		LoadAssimpSceneResult LoadAssimpScene()
		{
			var loadSceneAction = new LoadAssimpSceneAction(mFileSystem, new LoadAssimpSceneActionParams(mSource, mCancellation));
			return loadSceneAction.Execute();
		}

		async Task<LoadAssimpSceneResult> LoadAssimpSceneAsync()
		{
			var loadSceneAction = new LoadAssimpSceneAction(mFileSystem, new LoadAssimpSceneActionParams(mSource, mCancellation));
			return await loadSceneAction.ExecuteAsync();
		}

		void LoadNodes()
		{
			var nodesLoader = new AssimpNodesLoader(Scene.AssimpScene, mLoadOptions, mCancellation);
			nodesLoader.Run();
			// The roots are copied onto the scene only after the loader has finished.
			// RootSkeletalNode is null here when LoadSkeleton is not set.
			Scene.RootSkeletalNode = nodesLoader.RootSkeletalNode;
			Scene.RootGeometryNode = nodesLoader.RootGeometryNode;
		}

		async Task LoadNodesAsync()
		{
			var nodesLoader = new AssimpNodesLoader(Scene.AssimpScene, mLoadOptions, mCancellation);
			await nodesLoader.RunAsync();
			Scene.RootSkeletalNode = nodesLoader.RootSkeletalNode;
			Scene.RootGeometryNode = nodesLoader.RootGeometryNode;
		}

		void FinalizeSceneLoad(LoadAssimpSceneResult loadSceneResult)
		{
			// When the import returns no Assimp scene, Scene stays null and HasScene is false, so
			// Run and RunAsync skip node loading.
			if (loadSceneResult.Scene != null)
			{
				var assimpScene = loadSceneResult.Scene;
				var setup = loadSceneResult.Setup;
				var boundingBox = assimpScene.GetSceneBoundingBox();
				// Camera and light are both derived from the same scene bounding box, and the
				// camera also from the viewport.
				var camera = setup.CreateCamera(boundingBox, mViewport, 45f);
				var light = setup.CreateLight(boundingBox, new OpenTK.Graphics.Color4());
				Scene = new MVScene(mSource.FilePath, assimpScene, camera, light);
			}
		}
	}
}
