/*
 * Loads a 3D model or material, from a file whose extension picks the scene renderer or from a
 * directory, and turns the renderer's output into WriteableBitmap frames raised through
 * CurrentFrameChanged. Initialize must run before any load, because ViewportSize and the first
 * frame bitmap come from it. Each load unloads the previous scene, wires the renderer's events,
 * prepares and loads it, then initializes and starts the light, environment and camera
 * manipulators before IsSceneLoaded turns true. In WaitingForUserAction mode frames are rendered
 * at time 0 whenever input, rendering settings or the renderer ask for a refresh; in Playback mode
 * Start runs an AnimationController that calls RenderFrame for each time value. A failed load
 * tears the renderer down and rethrows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Connecter.Input;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.IO;
using Sybelio.Graphics;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace Connecter.Components.ModelsVisualizer
{
	/// <summary>
	/// NonShared makes MEF create a separate instance for every import, so each consumer has its
	/// own renderer and camera state.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IModelVisualizer))]
	internal class ModelVisualizer : IModelVisualizer, IDisposable, IInputHandler
	{
		private ISceneRenderer mSceneRenderer;

		private readonly IFileSystem mFileSystem;
		private readonly IModelVisualizerSettingsProvider mSettingsProvider;

		private readonly ModelRenderingSettings mModelRenderingSettings;

		private readonly CameraController mCameraController;
		/// <summary>
		/// Input events, Initialize and Start reach the manipulators in this order: light,
		/// environment, camera. The camera controller is also kept in its own field for camera
		/// modes, reset and the FlipYZAxes setting.
		/// </summary>
		private readonly ISceneManipulator[] mSceneManipulators;

		private AnimationInfo mAnimationInfo;
		private AnimationController mAnimationController;
		private CancellationTokenSource mPlayAnimationCancellation;

		private ModelVisualizerFrameGenerationMode mFrameGenerationMode;
		private ModelVisualizerMode mMode;
		private WriteableBitmap mCurrentFrame;

		#region IModelVisualizer

		public bool IsSceneLoaded { get; private set; }
		public Size ViewportSize { get; private set; }
		public WriteableBitmap CurrentFrame => mCurrentFrame;
		public IEnumerable<ICameraMode> CameraModes => mCameraController.CameraModes;
		public IModelRenderingSettings RenderingSettings => mModelRenderingSettings;
		/// <summary>
		/// Stays 0 until an animation has been started, which matches the time used for on-demand
		/// frames.
		/// </summary>
		public int CurrentTimeValue => mAnimationController?.CurrentTimeValue ?? 0;

		public event SingleValueArgsEventHandler<BitmapSource> CurrentFrameChanged;
		public event EventHandler<ShowNotificationEventArgs> ShowNotification;
		public event EventHandler HideNotification;

		#endregion

		#region Construction

		[ImportingConstructor]
		public ModelVisualizer(
			IFileSystem fileSystem,
			IModelVisualizerSettingsProvider settingsProvider)
		{
			mFileSystem = fileSystem;
			mSettingsProvider = settingsProvider;

			mCameraController = new CameraController();
			mSceneManipulators = new ISceneManipulator[]
			{
				new LightController(),
				new EnvironmentController(),
				mCameraController
			};

			mModelRenderingSettings = new ModelRenderingSettings();
		}

		#endregion

		#region IModelVisualizer

		/// <summary>
		/// ViewportSize set here feeds both PrepareRendering and CreateFrameBitmap, so this call
		/// has to come before any load.
		/// </summary>
		public void Initialize(Size viewportSize, ModelVisualizerFrameGenerationMode frameMode)
		{
			mFrameGenerationMode = frameMode;

			mSettingsProvider.Initialize();

			ViewportSize = viewportSize;
			mCurrentFrame = CreateFrameBitmap();
		}

		public void LoadScene(FilePath filePath, ModelVisualizerMode mode, CancellationToken cancellation)
		{
			// The old renderer is unsubscribed and disposed before the field is replaced. The mode
			// is set before the renderer is created because the Assimp renderer receives it.
			UnloadScene();
			mMode = mode;

			CreateSceneRendererForFile(filePath);
			LoadSceneCore(cancellation);
		}

		public async Task LoadSceneAsync(FilePath filePath, ModelVisualizerMode mode, CancellationToken cancellation)
		{
			UnloadScene();
			mMode = mode;

			CreateSceneRendererForFile(filePath);
			await LoadSceneCoreAsync(cancellation);
		}

		/// <summary>
		/// This overload leaves mMode as it was from the previous load.
		/// </summary>
		public async Task LoadSceneAsync(DirectoryPath directoryPath, CancellationToken cancellation)
		{
			UnloadScene();
			mSceneRenderer = new PbrMaterialFromDirectorySceneRenderer(mSettingsProvider, mFileSystem, directoryPath, PbrRenderingQuality.High);
			await LoadSceneCoreAsync(cancellation);
		}

		/// <summary>
		/// Requires a loaded renderer, since mSceneRenderer is null before the first load and after
		/// an unload; the preview uses the current animation time.
		/// </summary>
		public BitmapSource GeneratePreview()
		{
			return mSceneRenderer.RenderPreview(CurrentTimeValue);
		}

		public void Dispose()
		{
			UnloadScene();
		}

		public void ResetCamera()
		{
			mCameraController.ResetCamera();
			OnRefreshFrameRequired();
		}

		public void Start()
		{
			// Modes other than these two make Start do nothing.
			if (mMode == ModelVisualizerMode.WaitingForUserAction)
			{
				OnRefreshFrameRequired();
			}
			else if (mMode == ModelVisualizerMode.Playback)
			{
				PlayAnimation();
			}
		}

		public void ActivateCameraMode(ICameraMode mode)
		{
			mCameraController.Activate(mode);

			// Without a loaded scene there may be no renderer to draw with, so only the camera
			// mode changes.
			if (IsSceneLoaded)
			{
				OnRefreshFrameRequired();
			}
		}

		#endregion

		#region IInputHandler

		/// <summary>
		/// Every input handler follows this pattern: events are ignored until loading finishes, and
		/// each manipulator sees the event because bool |= evaluates its right side every time. If
		/// the light reports false and the camera true, the frame is refreshed once.
		/// </summary>
		public void KeyDown(Key key)
		{
			if (!IsSceneLoaded)
			{
				return;
			}

			bool refreshFrame = false;
			foreach (ISceneManipulator manipulator in mSceneManipulators)
			{
				refreshFrame |= manipulator.KeyDown(key);
			}
			if (refreshFrame)
			{
				OnRefreshFrameRequired();
			}
		}

		public void KeyUp(Key key)
		{
			if (!IsSceneLoaded)
			{
				return;
			}

			bool refreshFrame = false;
			foreach (ISceneManipulator manipulator in mSceneManipulators)
			{
				refreshFrame |= manipulator.KeyUp(key);
			}

			if (refreshFrame)
			{
				OnRefreshFrameRequired();
			}
		}

		public void MouseWheel(int delta)
		{
			if (!IsSceneLoaded)
			{
				return;
			}

			bool refreshFrame = false;
			foreach (ISceneManipulator manipulator in mSceneManipulators)
			{
				refreshFrame |= manipulator.MouseWheel(delta);
			}

			if (refreshFrame)
			{
				OnRefreshFrameRequired();
			}
		}

		public void MouseMove(double x, double y)
		{
			if (!IsSceneLoaded)
			{
				return;
			}

			bool refreshFrame = false;
			foreach (ISceneManipulator manipulator in mSceneManipulators)
			{
				refreshFrame |= manipulator.MouseMove(x, y);
			}

			if (refreshFrame)
			{
				OnRefreshFrameRequired();
			}
		}

		public void MouseButtonDown(MouseButton mouseButton, double x, double y)
		{
			if (!IsSceneLoaded)
			{
				return;
			}

			bool refreshFrame = false;
			foreach (ISceneManipulator manipulator in mSceneManipulators)
			{
				refreshFrame |= manipulator.MouseButtonDown(mouseButton, x, y);
			}

			if (refreshFrame)
			{
				OnRefreshFrameRequired();
			}
		}

		public void MouseButtonUp(MouseButton mouseButton, double x, double y)
		{
			if (!IsSceneLoaded)
			{
				return;
			}

			bool refreshFrame = false;
			foreach (ISceneManipulator manipulator in mSceneManipulators)
			{
				refreshFrame |= manipulator.MouseButtonUp(mouseButton, x, y);
			}

			if (refreshFrame)
			{
				OnRefreshFrameRequired();
			}
		}

		#endregion

		#region Private Methods

		private void CreateSceneRendererForFile(FilePath filePath)
		{
			// Checks run in order: the Assimp extension set, then SBSAR, then zip. Any other
			// extension throws NotSupportedException, and mSceneRenderer stays null after the
			// preceding unload.
			if (AssimpSupportedExtensions.Contains(filePath.FileExtension))
			{
				mSceneRenderer = new AssimpSceneRenderer(mSettingsProvider, mMode, filePath);
			}
			else if (filePath.FileExtension.IsSBSAR())
			{
				mSceneRenderer = new SBSARSceneRenderer(mSettingsProvider, filePath, PbrRenderingQuality.High);
			}
			else if (filePath.FileExtension.IsZip())
			{
				mSceneRenderer = new PbrMaterialFromZipSceneRender(mSettingsProvider, mFileSystem, filePath, PbrRenderingQuality.High);
			}
			else
			{
				throw new NotSupportedException("Extension not supported");
			}
		}

		private void LoadSceneCore(CancellationToken cancellation)
		{
			// Any failure, cancellation included, is rethrown after UnloadScene, which tears down
			// the renderer even when IsSceneLoaded is not yet true.
			try
			{
				InitializeRenderer();

				// Checked after PrepareRendering and before the potentially long scene load.
				cancellation.ThrowIfCancellationRequested();

				mSceneRenderer.LoadScene(cancellation);

				FinalizeSceneLoading(cancellation);
			}
			catch (Exception)
			{
				UnloadScene();
				throw;
			}
		}

		private async Task LoadSceneCoreAsync(CancellationToken cancellation)
		{
			// Captured so the catch can tell whether mSceneRenderer still belongs to this load
			// after the await.
			var sceneRenderer = mSceneRenderer;
			try
			{
				InitializeRenderer();

				await mSceneRenderer.LoadSceneAsync(cancellation);

				FinalizeSceneLoading(cancellation);
			}
			catch (Exception)
			{
				// A newer load or unload may already have replaced this renderer; that one is kept.
				if (mSceneRenderer == sceneRenderer) UnloadScene();
				throw;
			}
		}

		private void InitializeRenderer()
		{
			// Each subscription here is matched by an unsubscribe in UnloadScene.
			mSceneRenderer.RequiresRefresh += OnSceneRendererRequiresRefreshEventHandler;
			mSceneRenderer.ShowNotification += OnSceneRendererShowNotificationEventHandler;
			mSceneRenderer.HideNotification += OnSceneRendererHideNotificationEventHandler;
			mSceneRenderer.PrepareRendering(ViewportSize, mModelRenderingSettings);
		}

		private void FinalizeSceneLoading(CancellationToken cancellation)
		{
			// Playback expects an AssimpSceneRenderer; any other renderer makes this cast throw
			// InvalidCastException, which the load's catch turns into an unload and rethrow.
			if (mMode == ModelVisualizerMode.Playback)
			{
				mAnimationInfo = ((AssimpSceneRenderer)mSceneRenderer).AnimationInfo;
			}

			cancellation.ThrowIfCancellationRequested();

			// All manipulators receive the scene context before any of them is started.
			foreach (ISceneManipulator sceneManipulator in mSceneManipulators)
			{
				sceneManipulator.Initialize(mSceneRenderer.SceneContext);
			}

			foreach (ISceneManipulator sceneManipulator in mSceneManipulators)
			{
				sceneManipulator.Start();
			}

			SyncManipulationSettings();

			// Subscribed only once the scene is ready; UnloadScene removes it again, so repeated
			// loads do not stack handlers.
			mModelRenderingSettings.PropertyChanged += OnRenderingSettingsChangedEventHandler;

			// Set last, so input and settings handlers stay inert until the manipulators are
			// initialized and started.
			IsSceneLoaded = true;
		}

		/// <summary>
		/// As an async void method, it catches its own exceptions: a failure is logged and the
		/// whole scene is unloaded through Dispose. UnloadScene cancels this token source to stop
		/// playback.
		/// </summary>
		private async void PlayAnimation()
		{
			try
			{
				// make a new cancellation token source
				mPlayAnimationCancellation = new CancellationTokenSource();
				// and pass it in the animation controller
				mAnimationController = new AnimationController(mAnimationInfo, mPlayAnimationCancellation.Token, RenderFrame);
				await mAnimationController.RunAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while playing animation");
				Dispose();
			}
		}

		private void RenderFrame(int timeValue)
		{

			try
			{
				// ReuseExistingBitmap draws into the same bitmap for every frame. The other mode
				// creates a fresh bitmap each time and freezes it, and a frozen WPF object can be
				// read from other threads. The ref parameter lets the renderer swap in a different
				// bitmap.
				if(mFrameGenerationMode == ModelVisualizerFrameGenerationMode.ReuseExistingBitmap)
				{
					mSceneRenderer.Render(timeValue, ref mCurrentFrame);
				}
				else
				{
					mCurrentFrame = CreateFrameBitmap();
					mSceneRenderer.Render(timeValue, ref mCurrentFrame);
					if (!mCurrentFrame.IsFrozen)
					{
						mCurrentFrame.Freeze();
					}
				}
				RaiseCurrentFrameChanged(mCurrentFrame);
			}
			catch(Exception ex)
			{
				// Errors are logged and swallowed, so one bad frame does not end playback; no
				// CurrentFrameChanged is raised for that frame.
				Log.Error(ex, "Error while rendering frame");
			}
		}

		private void SyncManipulationSettings()
		{
			mCameraController.FlipYZAxes = mModelRenderingSettings.FlipYZAxes;
		}

		private void UnloadScene()
		{
			// Also runs when a renderer exists but IsSceneLoaded is still false, which is the
			// state of a load that failed partway.
			if (IsSceneLoaded || mSceneRenderer != null)
			{
				IsSceneLoaded = false;

				if (mPlayAnimationCancellation != null)
				{
					mPlayAnimationCancellation.Cancel();

					mPlayAnimationCancellation = null;
				}

				if (mSceneRenderer != null)
				{
					mSceneRenderer.RequiresRefresh -= OnSceneRendererRequiresRefreshEventHandler;
					mSceneRenderer.ShowNotification -= OnSceneRendererShowNotificationEventHandler;
					mSceneRenderer.HideNotification -= OnSceneRendererHideNotificationEventHandler;

					mSceneRenderer.Dispose();
					mSceneRenderer = null;
				}

				mModelRenderingSettings.PropertyChanged -= OnRenderingSettingsChangedEventHandler;
			}
		}

		private WriteableBitmap CreateFrameBitmap()
		{
			// The bitmap is 96 DPI and 32-bit BGRA with alpha, sized from ViewportSize at the
			// moment of the call.
			return new WriteableBitmap(ViewportSize.Width, ViewportSize.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null);
		}

		#endregion

		#region Event Handling

		private void RaiseCurrentFrameChanged(WriteableBitmap frame)
		{
			CurrentFrameChanged?.Invoke(this, new SingleValueEventArgs<BitmapSource>(frame));
		}

		private void RaiseShowNotification(ShowNotificationEventArgs args)
		{
			ShowNotification?.Invoke(this, args);
		}

		private void RaiseHideNotification()
		{
			HideNotification?.Invoke(this, EventArgs.Empty);
		}

		private void OnRefreshFrameRequired()
		{
			// Only WaitingForUserAction renders on demand, always at time 0. In Playback the
			// animation loop produces the frames, so refresh requests are ignored.
			if (mMode == ModelVisualizerMode.WaitingForUserAction)
			{
				RenderFrame(0);
			}
		}

		private void OnSceneRendererRequiresRefreshEventHandler(object sender, EventArgs e)
		{
			OnRefreshFrameRequired();
		}

		private void OnSceneRendererShowNotificationEventHandler(object sender, ShowNotificationEventArgs e)
		{
			RaiseShowNotification(e);
		}

		private void OnSceneRendererHideNotificationEventHandler(object sender, EventArgs e)
		{
			RaiseHideNotification();
		}

		private void OnRenderingSettingsChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Settings can change before a load completes; they are picked up by
			// SyncManipulationSettings during FinalizeSceneLoading.
			if (!IsSceneLoaded)
			{
				return;
			}

			// FlipYZAxes is copied to the camera first so the refreshed frame uses the new axis
			// setting.
			SyncManipulationSettings();
			OnRefreshFrameRequired();
		}

		#endregion
	}
}
