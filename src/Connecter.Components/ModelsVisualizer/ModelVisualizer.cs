/*
 * Loads a 3D model, material or HDR file into a renderer chosen by its extension, then renders
 * frames, plays animations and makes preview images from it. LoadScene or LoadSceneAsync checks
 * that the file is on disk and stores its path and options. The core loader then creates the
 * renderer, subscribes to its events, prepares and loads it, and finalizes the scene by reading
 * animation info, building manipulators and subscribing to settings changes. Every frame goes
 * through RenderFrame, which a shared guard silences while the scene is unloaded or previews are
 * made. Initialize must run before any load, because it supplies the dispatcher and the first
 * frame bitmap.
 */
#region Using

using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Components.ModelsVisualizer.Assimp;
using Connecter.Components.ModelsVisualizer.Gltf;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.Components.ModelsVisualizer.Hdr;
using Connecter.Components.ModelsVisualizer.Substance;
using Connecter.Components.ModelsVisualizer._3MF;

#endregion Using

namespace Connecter.Components.ModelsVisualizer
{
	internal class ModelVisualizer : VisualizerBase, IModelVisualizer
	{
		#region Constants

		/// <summary>
		/// Side length in pixels used when GeneratePreview is given an empty size, which gives an
		/// 800×800 image.
		/// </summary>
		private const int PreviewImageSize = 800;

		#endregion Constants

		#region Fields

		private readonly sybelio.IO.IFileSystem mFileSystem;
		private readonly IFileContentService mFileContentService;
		private readonly IImagePreviewsGenerator mImagePreviewsGenerator;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
		private readonly IModelVisualizerSettingsProvider mSettingsProvider;

		/// <summary>
		/// The same instance is handed to renderers as their logger and exposed publicly as
		/// ActivityHistory.
		/// </summary>
		private readonly ModelsVisualizerLogger mModelsVisualizerLogger = new ModelsVisualizerLogger();
		/// <summary>
		/// Bulk updates in SetRenderingSettingAsync run through ActivateFor on this guard, and the
		/// parameter-change handler runs its work through Guard on the same instance.
		/// </summary>
		private readonly EventCascadeGuard mParamUpdateGuard = new EventCascadeGuard();
		/// <summary>
		/// While this guard is active, RenderFrame returns at once, so unloading and preview
		/// generation push no frames to listeners.
		/// </summary>
		private readonly EventCascadeGuard mRefreshFrameGuard = new EventCascadeGuard();

		/// <summary>
		/// Records which load path finished last, so ReloadSceneAsync can repeat the same sync or
		/// async path.
		/// </summary>
		private bool mIsRunningInAsyncMode;

		private ISceneRenderer mSceneRenderer;

		private FilePath mFilePath;

		private LoadSceneOptions mLoadOptions;

		private AnimationInfo mAnimationInfo;
		private AnimationController mAnimationController;
		/// <summary>
		/// StopAnimation cancels this source, and the catch in PlayAnimationAsync then switches
		/// back to geometry mode.
		/// </summary>
		private CancellationTokenSource mPlayAnimationCancellation;

		private CancellationTokenSource mReloadSceneCancellationTokenSource;

		/// <summary>
		/// The token is kept apart from its source, so GeneratePreviewAsync can still check it
		/// after CancelGeneratePreviews has disposed the source and set it to null.
		/// </summary>
		private CancellationToken mGeneratePreviewsCancellation;
		private CancellationTokenSource mGeneratePreviewsTokenSource;

		private ModelVisualizerFrameGenerationMode mFrameGenerationMode;

		#endregion Fields

		#region Public Properties

		public IModelRenderingSettings RenderingSettings => mModelRenderingSettings;

		public int CurrentTimeValue
		{
			get
			{
				// Zero when no animation controller exists, for example before playback or after a
				// cancelled playback cleared it.
				return mAnimationController?.CurrentTimeValue ?? 0;
			}
		}

		public ModelVisualizerMode Mode { get; private set; }

		public bool CanPlayAnimation => mAnimationInfo.IsNotNullOrNone();

		public ISceneState SceneState => mSceneRenderer?.SceneState;

		public IModelsVisualizerActivityHistory ActivityHistory => mModelsVisualizerLogger;

		#endregion Public Properties

		#region Constructors

		public ModelVisualizer(
			sybelio.IO.IFileSystem fileSystem,
			IFileContentService fileContentService,
			IImagePreviewsGenerator imagePreviesGenerator,
			IPopupNotificationsQueue popupNotificationsQueue,
			IModelVisualizerSettingsProvider settingsProvider)
		{
			mFileSystem = fileSystem;
			mFileContentService = fileContentService;
			mImagePreviewsGenerator = imagePreviesGenerator;
			mSettingsProvider = settingsProvider;
			mPopupNotificationsQueue = popupNotificationsQueue;

			mSceneManipulators = Enumerable.Empty<ISceneManipulator>();

			Mode = ModelVisualizerMode.ShowGeometry;

			mGeneratePreviewsTokenSource = new CancellationTokenSource();
			mGeneratePreviewsCancellation = mGeneratePreviewsTokenSource.Token;
		}

		/// <summary>
		/// Must be called before loading, because renderers and reloads use the dispatcher and the
		/// first frame bitmap is built from the ViewportSize set here.
		/// </summary>
		public void Initialize(Size viewportSize, IDispatcher dispatcher, ModelVisualizerFrameGenerationMode frameMode)
		{
			mDispatcher = dispatcher;
			mFrameGenerationMode = frameMode;

			ViewportSize = viewportSize;
			mCurrentFrame = CreateFrameBitmap();
		}

		#endregion Constructors

		#region Public Methods

		public LoadSceneVisualizerResult LoadScene(
			FilePath filePath,
			LoadSceneOptions options,
			ISceneState sceneState,
			CancellationToken cancellation)
		{
			try
			{
				// Content availability is checked first and file existence second. Either failure
				// throws, and the catch below sets HasSceneLoadingFailed before rethrowing.
				if (!mFileContentService.IsContentAvailableOnDisk(filePath))
				{
					throw new FileContentNotAvailableOnDiskException("The content of the asset is not available on disk");
				}

				if (!mFileSystem.FileExists(filePath))
				{
					throw new FileNotFoundException("The content of the asset is not available on disk");
				}

				mFilePath = filePath;
				mLoadOptions = options;

				// Any exception from the core loader has already unloaded the partial scene before
				// it reaches the catch here.
				LoadSceneVisualizerResult result = LoadSceneCore(sceneState, cancellation);

				// Note: set this flag at the end since LoadScene might be called synchronously
				//       even if LoadSceneAsync has been called
				mIsRunningInAsyncMode = false;

				return result;
			}
			catch (Exception)
			{
                HasSceneLoadingFailed = true;

				throw;
			}
		}
		
		public async Task<LoadSceneVisualizerResult> LoadSceneAsync(
			FilePath filePath,
			LoadSceneOptions options,
			ISceneState sceneState,
			CancellationToken cancellation)
		{
			try
			{
				bool isContentAvailableOnDisk = await mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation);
				if (!isContentAvailableOnDisk)
				{
					throw new FileContentNotAvailableOnDiskException("The content of the asset is not available on disk");
				}

				bool fileExists = await mFileSystem.FileExistsAsync(filePath);
				if (!fileExists)
				{
					throw new FileNotFoundException("The content of the asset is not available on disk");
				}

				mFilePath = filePath;
				mLoadOptions = options;

				LoadSceneVisualizerResult result = await LoadSceneCoreAsync(sceneState, cancellation);

				// Note: set this flag at the end since LoadScene might be called synchronously
				//       even if LoadSceneAsync has been called
				mIsRunningInAsyncMode = true;

				return result;
			}
			catch (Exception)
			{
                HasSceneLoadingFailed = true;

				throw;
			}
		}

		/// <summary>
		/// Renders at the current animation time, or at time 0 when no animation is playing.
		/// </summary>
		public BitmapSource GeneratePreview(Size previewSize)
		{
			// For example, Size.Empty gives 800×800, and any other size is passed through
			// unchanged.
			Size imageSize = previewSize.IsEmpty
				? new Size(PreviewImageSize, PreviewImageSize)
				: previewSize;

			return mSceneRenderer.RenderPreview(CurrentTimeValue, imageSize);
		}

		public Task<BitmapSource> GeneratePreviewAsync(
			Size previewSize,
			SceneNavigationState sceneNavigationState,
			DataSet renderingSettings)
		{
			// The whole body runs with the refresh guard active, so the settings and camera
			// briefly swapped in here never reach the visible viewport.
			return mRefreshFrameGuard.ActivateForAsync(async () =>
			{
				try
				{
					mGeneratePreviewsCancellation.ThrowIfCancellationRequested();

					// Current settings and navigation state are captured only when the caller
					// overrides them, so that exactly those can be put back after rendering.
					DataSet prevRenderingSettings = renderingSettings != null
							? RenderingSettings.Parameters.ToDataSet(false)
							: null;

					SceneNavigationState prevSceneNavigationState = sceneNavigationState != null
							? NavigationState
							: null;

					if (renderingSettings != null)
					{
						await SetRenderingSettingAsync(renderingSettings);
					}

					mGeneratePreviewsCancellation.ThrowIfCancellationRequested();

					if (sceneNavigationState != null)
					{
						SetNavigationState(sceneNavigationState);
					}

					// The preview is rendered after the overrides are applied. Settings are
					// restored first and navigation state second, with a cancellation check
					// between the two.
					BitmapSource preview = GeneratePreview(previewSize);

					if (prevRenderingSettings != null)
					{
						await SetRenderingSettingAsync(prevRenderingSettings);
					}

					mGeneratePreviewsCancellation.ThrowIfCancellationRequested();

					if (prevSceneNavigationState != null)
					{
						SetNavigationState(prevSceneNavigationState);
					}

					return preview;
				}
				catch (OperationCanceledException)
				{
					// Cancellation gives a null preview instead of an exception. After Stop the
					// stored token stays cancelled, so calls return null until the next load.
					return null;
				}
				catch (Exception)
				{
					throw;
				}
			});
		}

		public void Start()
		{
			// Resetting to ShowGeometry lets OnRefreshFrameRequired render frame 0 at once.
			Mode = ModelVisualizerMode.ShowGeometry;

			OnRefreshFrameRequired();
		}

		public void Stop(
			SceneNavigationState navigationState = null,
			DataSet renderingParameters = null)
		{
			// The optional navigation state and settings are applied during the unload. Previews
			// are cancelled afterwards, so a running GeneratePreviewAsync returns null at its next
			// token check.
			UnloadScene(navigationState, renderingParameters);

			CancelGeneratePreviews();
		}

		public async Task PlayAnimationAsync()
		{
			try
			{
				// The renderer decides whether animation is possible. If it declines, the method
				// returns and Mode stays unchanged.
				bool isAnimationModeEntered = mSceneRenderer.EnterAnimationMode();

				if (isAnimationModeEntered)
				{
					Mode = ModelVisualizerMode.PlayAnimation;

					mPlayAnimationCancellation = new CancellationTokenSource();
					// The controller drives RenderFrame with each time value, and RenderFrame
					// still skips frames once the scene is unloaded.
					mAnimationController = new AnimationController(mAnimationInfo, mPlayAnimationCancellation.Token, RenderFrame);

					await mAnimationController.RunAsync();
				}
			}
			catch (OperationCanceledException)
			{
				// Cancellation resets the controller and mode. Renderer calls are skipped after
				// disposal, and the null-conditional call covers a renderer already cleared by
				// unloading.
				mAnimationController = null;

				Mode = ModelVisualizerMode.ShowGeometry;

				if (!mIsDisposed)
				{
					mSceneRenderer?.ExitAnimationMode();

					OnRefreshFrameRequired();
				}
			}
			catch (Exception ex)
			{
				// Errors other than cancellation are logged and not rethrown to the caller.
				Log.Error(ex, "Error while playing animation");
			}
		}

		public void StopAnimation()
		{
			// Nulling the source makes a second call do nothing.
			if (mPlayAnimationCancellation != null)
			{
				mPlayAnimationCancellation.Cancel();
				mPlayAnimationCancellation = null;
			}
		}

		public async Task SetRenderingSettingAsync(DataSet renderingSettings)
		{
			// Only settings that contain a geometry source parameter can require a reload. The
			// geometry values are read before and after the update so they can be compared.
			if (ModelRenderingSettingsParams.HasGeometrySourceTypeParam(RenderingSettings))
			{
				GeometrySourceType geometrySource = ModelRenderingSettingsParams.GeometrySourceType(RenderingSettings);
				BuildInGeometryType buildInGeometryType = ModelRenderingSettingsParams.BuildInGeometryType(RenderingSettings);
				FilePath customGeometryPath = ModelRenderingSettingsParams.CustomGeometryFilePath(RenderingSettings);

				mParamUpdateGuard.ActivateFor(() => RenderingSettings.Parameters.UpdateFromDataSet(renderingSettings));

				GeometrySourceType newGeometrySource = ModelRenderingSettingsParams.GeometrySourceType(RenderingSettings);
				BuildInGeometryType newBuildInGeometryType = ModelRenderingSettingsParams.BuildInGeometryType(RenderingSettings);
				FilePath newCustomGeometryPath = ModelRenderingSettingsParams.CustomGeometryFilePath(RenderingSettings);

				// A reload happens when the source type changes, when a custom source gets a
				// different path, or when the built-in type changes to or from
				// ConnecterShaderball. Switching between two other built-in types only refreshes
				// the frame.
				if (geometrySource != newGeometrySource)
				{
					await ReloadSceneAsync();
				}
				else if (newGeometrySource == GeometrySourceType.Custom && customGeometryPath != newCustomGeometryPath)
				{
					await ReloadSceneAsync();
				}
				else if (newBuildInGeometryType != buildInGeometryType
					&&
					(newBuildInGeometryType == BuildInGeometryType.ConnecterShaderball
					|| buildInGeometryType == BuildInGeometryType.ConnecterShaderball))
				{
					await ReloadSceneAsync();
				}
			}
			else
			{
				mParamUpdateGuard.ActivateFor(() => RenderingSettings.Parameters.UpdateFromDataSet(renderingSettings));
			}

			// Every path ends with a refresh, and after a reload this renders the new scene.
			OnRefreshFrameRequired();
		}

		#endregion Public Methods

		#region Private Methods

		private void CreateSceneRendererForFile()
		{
			// The extension sets are tested in this order and the first match wins. An unmatched
			// extension throws NotSupportedException, which the load catch turns into an unload.
			if (AssimpSupportedExtensions.Contains(mFilePath.FileExtension))
			{
				mSceneRenderer = new AssimpSceneRenderer(
					mFileSystem,
					mDispatcher,
					mModelsVisualizerLogger,
					mImagePreviewsGenerator,
					mSettingsProvider,
					mFilePath);
			}
			else if (SubstancesSupportedExtensions.Contains(mFilePath.FileExtension))
			{
				mSceneRenderer = new SBSARSceneRenderer(
					mFileSystem,
					mDispatcher,
					mModelsVisualizerLogger,
					mImagePreviewsGenerator,
					mPopupNotificationsQueue,
					mSettingsProvider,
					mFilePath);
			}
			else if (GltfSupportedExtensions.Contains(mFilePath.FileExtension))
			{
				mSceneRenderer = new GLTFSceneRenderer(
					mFileSystem,
					mDispatcher,
					mSettingsProvider,
					mFilePath);
			}
			else if (HrdSupportedExtensions.Contains(mFilePath.FileExtension))
			{
				mSceneRenderer = new HDRSceneRenderer(
					mFileSystem,
					mDispatcher,
					mModelsVisualizerLogger,
					mImagePreviewsGenerator,
					mPopupNotificationsQueue,
					mSettingsProvider,
					mFilePath);
			}
			else if (mFilePath.FileExtension.Is3mf())
			{
				mSceneRenderer = new _3mfSceneRenderer(
					mFileSystem,
					mDispatcher,
					mModelsVisualizerLogger,
					mImagePreviewsGenerator,
					mSettingsProvider,
					mFilePath);
			}
			else
			{
				throw new NotSupportedException("Extension not supported");
			}
		}

		/// <summary>
		/// The steps run in order: create the renderer, subscribe and prepare, load, then finalize.
		/// Any exception, cancellation included, unloads the scene so no half-loaded renderer stays
		/// subscribed.
		/// </summary>
		private LoadSceneVisualizerResult LoadSceneCore(ISceneState sceneState, CancellationToken cancellation)
		{
			try
			{
				CreateSceneRendererForFile();

				InitializeRenderer();

				cancellation.ThrowIfCancellationRequested();

				LoadSceneVisualizerResult result = mSceneRenderer.LoadScene(mLoadOptions, sceneState, cancellation);

				FinalizeSceneLoading(cancellation);

				return result;
			}
			catch (Exception)
			{
				UnloadScene();

				throw;
			}
		}

		/// <summary>
		/// Unlike the synchronous path, there is no token check before the renderer load; the token
		/// is passed straight to the renderer.
		/// </summary>
		private async Task<LoadSceneVisualizerResult> LoadSceneCoreAsync(ISceneState sceneState, CancellationToken cancellation)
		{
			try
			{
				CreateSceneRendererForFile();

				InitializeRenderer();

				LoadSceneVisualizerResult result = await mSceneRenderer.LoadSceneAsync(mLoadOptions, sceneState, cancellation);

				FinalizeSceneLoading(cancellation);

				return result;
			}
			catch (Exception)
			{
				UnloadScene();

				throw;
			}
		}

		private void InitializeRenderer()
		{
			mSceneRenderer.RequiresRefresh += OnSceneRendererRequiresRefreshEventHandler;
			mSceneRenderer.ShowNotification += OnSceneRendererShowNotificationEventHandler;
			mSceneRenderer.HideNotification += OnSceneRendererHideNotificationEventHandler;
			mSceneRenderer.LongRunningOperationStarted += OnSceneRendererLongRunningOperationStartedEventHandler;
			mSceneRenderer.LongRunningOperationFinished += OnSceneRendererLongRunningOperationFinishedEventHandler;

			// The renderer gets the viewport size and the settings object before LoadScene is
			// called on it.
			mSceneRenderer.PrepareRendering(ViewportSize, mModelRenderingSettings);
		}

		private void FinalizeSceneLoading(CancellationToken cancellation)
		{
			// Animation info is stored before the cancellation check, while manipulators and the
			// settings subscription are set up only after it.
			mAnimationInfo = mSceneRenderer.AnimationInfo;

			cancellation.ThrowIfCancellationRequested();

			InitializeSceneManipulators(mSceneRenderer.SceneContext);

			// This subscription is removed in UnloadScene.
			mModelRenderingSettings.Parameters.ParamValueChanged += OnRenderingSettingsParamValueChangedEventHandler;

			// After a Stop the source is null, so a fresh source and token are created here to let
			// previews of the new scene work.
			if (mGeneratePreviewsTokenSource == null)
			{
				mGeneratePreviewsTokenSource = new CancellationTokenSource();
				mGeneratePreviewsCancellation = mGeneratePreviewsTokenSource.Token;
			}

			// Set only after every loading step has succeeded, and RenderFrame renders nothing
			// until it is true.
			IsSceneLoaded = true;

			// Records the navigation state as it is right after loading.
			mInitialNavigationState = NavigationState;
		}

		private void RenderFrame(int timeValue)
		{
			if (!IsSceneLoaded || mRefreshFrameGuard.IsActive)
			{
				return;
			}

			try
			{
				// OverwriteFrame reuses one bitmap, which the renderer writes into by reference.
				// The other mode builds a new bitmap for each frame and freezes it, so listeners
				// can keep earlier frames and use them from other threads.
				if (mFrameGenerationMode == ModelVisualizerFrameGenerationMode.OverwriteFrame)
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
			catch (Exception ex)
			{
				Log.Error(ex, "Error while rendering frame");
			}
		}

		private void UnloadScene(
			SceneNavigationState navigationState = null,
			DataSet renderingSettings = null)
		{
			// The whole unload runs under the refresh guard, so applying the given settings or
			// navigation state renders nothing. IsSceneLoaded is cleared first.
			mRefreshFrameGuard.ActivateFor(() =>
			{
				IsSceneLoaded = false;

				// The handler is removed before the given settings are applied, so that update
				// does not reach HandleRenderingSettingsParamValueChanged.
				mModelRenderingSettings.Parameters.ParamValueChanged -= OnRenderingSettingsParamValueChangedEventHandler;

				if (renderingSettings != null)
				{
					RenderingSettings.Parameters.UpdateFromDataSet(renderingSettings);
				}

				if (navigationState != null)
				{
					SetNavigationState(navigationState);
				}

				DisposeManipulators();
				StopAnimation();

				if (mSceneRenderer != null)
				{
					mSceneRenderer.RequiresRefresh -= OnSceneRendererRequiresRefreshEventHandler;
					mSceneRenderer.ShowNotification -= OnSceneRendererShowNotificationEventHandler;
					mSceneRenderer.HideNotification -= OnSceneRendererHideNotificationEventHandler;
					mSceneRenderer.LongRunningOperationStarted -= OnSceneRendererLongRunningOperationStartedEventHandler;
					mSceneRenderer.LongRunningOperationFinished -= OnSceneRendererLongRunningOperationFinishedEventHandler;

					// The renderer saves its settings before it is disposed, and the field is then
					// set to null for the null checks elsewhere.
					mSceneRenderer.SaveSettings();

					mSceneRenderer.Dispose();
					mSceneRenderer = null;
				}

				// Cancels any reload in progress, so a reload started earlier cannot keep loading
				// into the state just cleared.
				CancelRealoadScene();
			});
		}

		protected override Task ReloadSceneAsync()
		{
			// The reload runs through the dispatcher. Scene state is captured before unloading, so
			// the new renderer can start from it.
			return mDispatcher.InvokeAsync(async () =>
			{
				RaiseLongRunningOperationStarted();

				try
				{
					ISceneState sceneState = mSceneRenderer?.SceneState;

					UnloadScene();

					// Each reload gets a new token source, which the next UnloadScene cancels
					// through CancelRealoadScene.
					mReloadSceneCancellationTokenSource = new CancellationTokenSource();
					var cancellation = mReloadSceneCancellationTokenSource.Token;

					if (mIsRunningInAsyncMode)
					{
						await LoadSceneCoreAsync(sceneState, cancellation);
					}
					else
					{
						LoadSceneCore(sceneState, cancellation);
					}

					OnRefreshFrameRequired();
				}
				catch (OperationCanceledException)
				{
				}
				finally
				{
					RaiseLongRunningOperationFinished();
				}
			});
		}

		private void CancelRealoadScene()
		{
			if (mReloadSceneCancellationTokenSource != null)
			{
				mReloadSceneCancellationTokenSource.Cancel();
				mReloadSceneCancellationTokenSource.Dispose();
				mReloadSceneCancellationTokenSource = null;
			}
		}

		private void CancelGeneratePreviews()
		{
			if (mGeneratePreviewsTokenSource != null)
			{
				mGeneratePreviewsTokenSource.Cancel();
				mGeneratePreviewsTokenSource.Dispose();
				mGeneratePreviewsTokenSource = null;
			}
		}

		protected override void OnRefreshFrameRequired()
		{
			// In PlayAnimation mode frames come from the animation controller, so refresh requests
			// are ignored there.
			if (Mode == ModelVisualizerMode.ShowGeometry)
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

		private void OnSceneRendererLongRunningOperationStartedEventHandler(object sender, EventArgs e)
		{
			RaiseLongRunningOperationStarted();
		}

		private void OnSceneRendererLongRunningOperationFinishedEventHandler(object sender, EventArgs e)
		{
			RaiseLongRunningOperationFinished();
		}

		#region Settings

		/// <summary>
		/// Subscribed in FinalizeSceneLoading and unsubscribed in UnloadScene.
		/// </summary>
		private void OnRenderingSettingsParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
		{
			mParamUpdateGuard.Guard(() => HandleRenderingSettingsParamValueChanged(e));
		}

		#endregion Settings

		#endregion Private Methods

		#region IDisposable

		protected override void Dispose(bool disposing)
		{
			// The disposing flag is ignored, and Stop unloads the scene and cancels previews in
			// both cases.
			Stop();
		}

		#endregion IDisposable
	}
}
