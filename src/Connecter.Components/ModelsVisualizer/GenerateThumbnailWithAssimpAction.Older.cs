/*
 * Renders a thumbnail for a model file loaded through Assimp. Execute creates an ObjectHolder that
 * owns the loaded scene and the GL renderer until it returns. A scene that can't be loaded yields
 * NotReadable. Otherwise GenerateThumbnail builds a SceneContext and an initialized renderer. It
 * then sets up the camera and light through their controllers and renders frame 0 into a frozen
 * bitmap. Cancellation is checked between steps and surfaces as OperationCanceledException.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Assimp;
using Connecter.IO;
using Connecter.Model;
using Sybelio.Graphics;
using OpenTK.Graphics;
using DrawingSize = System.Drawing.Size;

namespace Connecter.Components.ModelsVisualizer
{
	internal class GenerateThumbnailWithAssimpAction
	{
		private readonly FilePath mFilePath;
		private readonly Viewport mViewport;
		private readonly DrawingSize mOriginalImageSize;
		private readonly System.Threading.CancellationToken mCancellation;

		public GenerateThumbnailWithAssimpAction(GenerateAssimpSupportedFileImageActionParams prms)
		{
			mFilePath = prms.FilePath;
			mCancellation = prms.Cancellation;
			mOriginalImageSize = prms.OriginalImageSize;
			mViewport = new Viewport(prms.ThumbnailSize);
		}

		public ThumbnailData Execute()
		{
			ThumbnailData thumbnailData = null;
			// The thumbnail is built inside the using block, before the holder disposes the scene
			// and renderer.
			using (var objectHolder = new ObjectHolder(ObjectHolderDisposeSequenceMode.Normal))
			{
				var scene = TryLoadScene(objectHolder);
				if (scene == null)
				{
					thumbnailData = ThumbnailData.NotReadable;
				}
				else
				{
					var bitmapSource = GenerateThumbnail(objectHolder, scene);
					thumbnailData = ThumbnailData.ForImage(
						bitmapSource, new Size(mOriginalImageSize.Width, mOriginalImageSize.Height));
				}
			}

			return thumbnailData;
		}

		private MVScene TryLoadScene(ObjectHolder objectHolder)
		{
			MVScene scene = null;
			try
			{
				// The loader gets the thumbnail viewport, so the scene is set up for the thumbnail
				// size.
				var task = new AssimpSceneLoader(
					mFilePath, mViewport, ModelVisualizerMode.Normal, mCancellation);
				task.Run();
				if (task.HasScene)
				{
					scene = task.Scene;
					objectHolder.Add(scene);
				}
			}
			catch (AssimpException)
			{
			}

			return scene;
		}

		private BitmapSource GenerateThumbnail(ObjectHolder objectHolder, MVScene scene)
		{
			var sceneContext = CreateSceneContext(scene);
			var sceneRenderer = CreateSceneRenderer(objectHolder, scene);

			mCancellation.ThrowIfCancellationRequested();
			InitializeCamera(sceneContext, scene);
			InitializeLight(sceneContext, scene);

			mCancellation.ThrowIfCancellationRequested();
			return RenderThumbnail(sceneRenderer, sceneContext);
		}

		private SceneContext CreateSceneContext(MVScene scene)
		{
			// The two angles are -60° and 30°, given in radians.
			return new SceneContext(
				scene.Camera, scene.Light, scene.BoundingBox, -Math.PI / 3, Math.PI / 6);
		}

		private SceneRendererGL CreateSceneRenderer(ObjectHolder objectHolder, MVScene scene)
		{
			// Shading is turned off for thumbnails.
			var renderingSettings = new ModelRenderingSettings
			{
				ShadingMode = ShadingMode.None
			};

			// The renderer is registered with the holder, so it is disposed together with the
			// scene.
			var sceneRenderer = objectHolder.Add(
				() => new SceneRendererGL(renderingSettings, scene, ModelVisualizerMode.Normal));

			sceneRenderer.Initialize();
			return sceneRenderer;
		}

		private void InitializeCamera(SceneContext sceneContext, MVScene scene)
		{
			// The field of view is set before the controller is initialized with the context that
			// shares this camera.
			scene.Camera.FieldOfview = 45;
			var cameraController = new CameraController();
			cameraController.Initialize(sceneContext);
			cameraController.Start();
		}

		private void InitializeLight(SceneContext sceneContext, MVScene scene)
		{
			scene.Light.ColorAmbient = DefaultModelRenderingSettings.AmbientColor.ToOpenTKColor();

			var lightController = new LightController();
			lightController.Initialize(sceneContext);
			lightController.Start();
		}

		private System.Windows.Media.Imaging.BitmapSource RenderThumbnail(
			SceneRendererGL sceneRenderer, SceneContext sceneContext)
		{
			System.Windows.Media.Imaging.WriteableBitmap bitmap = null;

			// Frame time 0 renders a single still image.
			sceneRenderer.RenderFrame(sceneContext, 0, ref bitmap);
			mCancellation.ThrowIfCancellationRequested();

			// The bitmap is frozen so it can cross threads after the GL objects are disposed.
			if (!bitmap.IsFrozen)
			{
				bitmap.Freeze();
			}

			return bitmap;
		}
	}
}
