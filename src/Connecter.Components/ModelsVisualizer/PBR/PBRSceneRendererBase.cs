/*
 * Drives a physically based material preview: it sets up rendering parameters, loads a scene
 * around a material supplied by a subclass, draws frames and keeps the parameters in sync with a
 * shared settings provider. Callers must run PrepareRendering first, because it creates the
 * viewport, the parameter set and the scene settings that LoadScene or LoadSceneAsync rely on.
 * Loading builds a rendering helper, then adds the material, the geometry (a custom file or a
 * built-in shape), the shader program and the HDR environment, and FinalizeSceneLoading wires
 * renderers and events and creates the SceneContext. Parameter edits flow out to the settings
 * provider and back in, with both directions passing through one shared guard. DisposeResources
 * releases GL objects and event subscriptions after a failed load or on Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using Sybelio.Graphics;
using sybelio.IO;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Sybelio.OpenGL.Shapes;
using Newtonsoft.Json.Linq;
using OpenTK.Graphics.OpenGL;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Connecter.Components.ModelsVisualizer.PBR
{
	/// <summary>
	/// Subclasses supply only the material through LoadMaterial or LoadMaterialAsync and may extend
	/// behaviour through the virtual hooks; everything else is shared by both load paths.
	/// </summary>
	internal abstract class PBRSceneRendererBase : ISceneRenderer, IDisposable
	{
		#region Private members

		/// <summary>
		/// Tags for the two renderer sets assigned to every scene node;
		/// ActivateRendererWithIDForAllNodes switches between normal PBR shading and single-texture
		/// shading.
		/// </summary>
		private const string NormalModeRendererID  = "NormalModeRendererID";
		private const string TextureModeRendererID = "TextureModeRendererID";

		/// <summary>
		/// One guard instance wraps both sync directions: provider-to-local in
		/// OnSettingsProviderParamValueChangedEventHandler and local-to-provider in
		/// OnRenderingSettingsParamValueChangedEventHandler.
		/// </summary>
		private readonly EventCascadeGuard mSyncParametersGuard = new EventCascadeGuard();
		/// <summary>
		/// Owns the settings manager created in the constructor; DisposeResources disposes the
		/// holder.
		/// </summary>
		private readonly ObjectHolder      mObjectHolder        = new ObjectHolder(ObjectHolderDisposeSequenceMode.Normal);

		#endregion Private members

		#region Protected members

		protected readonly IFileSystem                      mFileSystem;
		protected readonly IDispatcher                      mDispatcher;
		protected readonly IActivityLogger                  mModelsVisualizerLogger;
		protected readonly IImagePreviewsGenerator          mImagePreviewsGenerator;
		protected readonly IPopupNotificationsQueue         mPopupNotificationsQueue;
		protected readonly IModelVisualizerSettingsProvider mSettingsProvider;
		protected readonly PBRRenderingSettingsManager      mRenderingSettingsManager;

		protected Viewport             mViewport;
		protected PBRSceneSettings     mSceneSettings;
		/// <summary>
		/// Recreated on every load and set to null by DisposeResources, which is why Scene and
		/// Material read it through null-conditional access.
		/// </summary>
		private   PBRSceneRenderingHelper mRenderingHelper;

		protected ModelRenderingSettings mModelRenderingSettings;

		/// <summary>
		/// Texture inspection state; the frame buffer and the single-texture shader are created
		/// lazily on the first entry into inspection mode.
		/// </summary>
		protected bool            mIsInTextureInspectionMode;
		protected PbrTextureSlot  mSlotToInspect;
		private GLFrameBuffer     mTextureInspectionModeFrameBuffer;
		private ISingleTextureShader mSingleTextureShader;

		/// <summary>
		/// Becomes true only at the end of FinalizeSceneLoading; the parameter and HDR handlers
		/// ignore events until then, and Dispose releases resources only when it is true.
		/// </summary>
		protected bool mIsSceneLoaded;
		/// <summary>
		/// Set only for persistable parameters; SaveSettings writes the settings and clears it.
		/// </summary>
		private bool mHasChangedInSettings;
		/// <summary>
		/// Constructor value used as the default for the show-environment parameter added in
		/// PrepareRendering.
		/// </summary>
		private bool mShowEnvironmentDefaultValue;

		/// <summary>
		/// A result that is not successful is turned into an exception by
		/// ThrowFailedMaterialLoadException.
		/// </summary>
		protected abstract PbrMaterialLoadResult LoadMaterial(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation);
		protected abstract Task<PbrMaterialLoadResult> LoadMaterialAsync(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation);

		#endregion Protected members

		#region Interface implementation

		#region ISceneRenderer

		public event EventHandler RequiresRefresh;
		public event EventHandler<ShowNotificationEventArgs> ShowNotification;
		public event EventHandler HideNotification;
		public event EventHandler LongRunningOperationStarted;
		public event EventHandler LongRunningOperationFinished;

		/// <summary>
		/// Null until a load has created the rendering helper, and again after DisposeResources.
		/// </summary>
		public IScene                   Scene => mRenderingHelper?.Scene;
		public IGLPbrMaterial           Material
		{
			get { return mRenderingHelper?.Material; }
			set
			{
				// Assignments made before a load has created the helper are dropped.
				if (mRenderingHelper != null)
					mRenderingHelper.Material = value;
			}
		}
		public SceneContext             SceneContext  { get; private set; }
		public AnimationInfo            AnimationInfo => AnimationInfo.None;
		public virtual bool             RenderModel   => true;
		public virtual ISceneState      SceneState    => null;

		/// <summary>
		/// Must run before each load: it sets mViewport, which the helper constructor and
		/// GetRenderingQuality use, and mSceneSettings, which GetScene uses for built-in geometry.
		/// </summary>
		public void PrepareRendering(Size viewportSize, ModelRenderingSettings renderingSettings)
		{
			mViewport              = new Viewport(viewportSize);
			mModelRenderingSettings = renderingSettings;

			var additionalParameters = GetAddionalParameters();
			var defaultParameters = new[]
			{
				new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.FlipYZAxesDescriptor,                    false),
				new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.FlipYZAxesDescriptor,                    false),
				new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.ShowEnvironmentParamDescriptor,          mShowEnvironmentDefaultValue),
				new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.EnvironmentRotationParamDescriptor,      0f)
			};

			// Subclass parameters come first and the defaults are appended after them, before the
			// settings manager sees the set.
			mModelRenderingSettings.Parameters.AddRange(additionalParameters.Concat(defaultParameters));

			mRenderingSettingsManager.Initialize(renderingSettings);
			mRenderingSettingsManager.LoadSettings();

			// Quality depends on the viewport size; 600x600 gives Mid, 601x400 gives High.
			mSceneSettings = PBRSceneSettings.ForQuality(GetRenderingQuality(), ModelRenderingSettingsParams.CameraFOV(mModelRenderingSettings));
		}
		/// <summary>
		/// Loads in a fixed order. The material comes before the geometry because GetScene passes
		/// Material to both the external and the built-in scene builders.
		/// </summary>
		public LoadSceneVisualizerResult LoadScene(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation)
		{
			try
			{
				mRenderingHelper = new PBRSceneRenderingHelper(mViewport);
				mRenderingHelper.StartSetup();

				var loadMaterialResult = LoadMaterial(options, sceneState, cancellation);
				if (!loadMaterialResult.IsSuccessful)
					ThrowFailedMaterialLoadException(loadMaterialResult);

				mRenderingHelper.Material = loadMaterialResult.Material;

				var customGeomtryFilePath = GetGeometryFilePath();
				var loadGeometryResult    = GetScene(customGeomtryFilePath);

				// Runs before FinalizeSceneLoading subscribes to ParamValueChanged, so reverting
				// the geometry settings here does not reach this instance's parameter handler.
				ResetCustomGeometryIfNecessary(customGeomtryFilePath, loadGeometryResult);

				mRenderingHelper.Scene = loadGeometryResult.Scene;

				// Cancellation is checked only between steps; apart from the material loader,
				// which gets the token, the steps themselves do not observe it.
				cancellation.ThrowIfCancellationRequested();

				mRenderingHelper.ShaderProgram = SceneInitializer.CreateShaderProgram();

				cancellation.ThrowIfCancellationRequested();

				var hdrData = HDRLoader.Load(mFileSystem, GetHDRFilePath());

				FinalizeSceneLoading(hdrData, sceneState);

				return new LoadSceneVisualizerResult(loadGeometryResult.Warnings);
			}
			catch (Exception)
			{
				// Any failure, including cancellation, releases the helper, frame buffer, shader
				// and settings holder, and clears mModelRenderingSettings, so PrepareRendering has
				// to run again before another load.
				DisposeResources();
				// A bare throw rethrows with the original stack trace.
				throw;
			}
		}
		/// <summary>
		/// Same sequence as LoadScene, except that the material, the shader program and the HDR
		/// data are awaited.
		/// </summary>
		public async Task<LoadSceneVisualizerResult> LoadSceneAsync(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation)
		{
			try
			{
				mRenderingHelper = new PBRSceneRenderingHelper(mViewport);
				mRenderingHelper.StartSetup();

				var loadMaterialResult = await LoadMaterialAsync(options, sceneState, cancellation);
				if (!loadMaterialResult.IsSuccessful)
					ThrowFailedMaterialLoadException(loadMaterialResult);

				mRenderingHelper.Material = loadMaterialResult.Material;

				var customGeomtryFilePath = GetGeometryFilePath();
				var loadGeometryResult    = GetScene(customGeomtryFilePath);

				ResetCustomGeometryIfNecessary(customGeomtryFilePath, loadGeometryResult);

				mRenderingHelper.Scene = loadGeometryResult.Scene;

				cancellation.ThrowIfCancellationRequested();

				mRenderingHelper.ShaderProgram = await SceneInitializer.CreateShaderProgramAsync();

				cancellation.ThrowIfCancellationRequested();

				var hdrData = await HDRLoader.LoadAsync(mFileSystem, GetHDRFilePath());

				FinalizeSceneLoading(hdrData, sceneState);

				return new LoadSceneVisualizerResult(loadGeometryResult.Warnings);
			}
			catch (Exception)
			{
				DisposeResources();
				throw;
			}
		}
		public void Render(int timeValue, ref WriteableBitmap image)
		{
			#region TEXTURE INSPECTION MODE

			// Inspection mode draws the scene with the single-texture shader into its own frame
			// buffer and copies the result into image, skipping the PBR helper. The fixed-function
			// state is set on every frame.
			if (mIsInTextureInspectionMode)
			{
				mTextureInspectionModeFrameBuffer.Activate();
				GL.Viewport(0, 0, SceneContext.ActiveCamera.Viewport.Size.Width, SceneContext.ActiveCamera.Viewport.Size.Height);
				GL.ClearColor(ModelRenderingSettingsParams.BackgroundColor(mModelRenderingSettings).ToDrawingColor());
				GL.Clear(ClearBufferMask.DepthBufferBit | ClearBufferMask.ColorBufferBit);
				GL.Disable(EnableCap.AlphaTest);
				GL.Disable(EnableCap.Blend);
				GL.Enable(EnableCap.CullFace);
				GL.CullFace(CullFaceMode.Back);
				GL.Disable(EnableCap.Lighting);
				GL.Disable(EnableCap.Texture2D);
				GL.Enable(EnableCap.DepthTest);
				GL.DepthFunc(DepthFunction.Lequal);
				GL.Enable(EnableCap.Normalize);
				GL.ShadeModel(ShadingModel.Smooth);

				mSingleTextureShader.Activate();
				mSingleTextureShader.SetCamera(SceneContext.ActiveCamera);

				var slotTexture = mSlotToInspect.Texture;
				// When the slot has no texture, only the cleared background is copied out.
				if (slotTexture != null)
				{
					mSingleTextureShader.SetTexture(slotTexture);
					Scene.Render(SceneContext, timeValue);
				}

				mTextureInspectionModeFrameBuffer.WriteTo(ref image);
				return;
			}

			#endregion TEXTURE INSPECTION MODE

			// Normal path: the helper draws the PBR scene with the current background, environment
			// visibility and rotation.
			mRenderingHelper.Render(ref image, SceneContext, ModelRenderingSettingsParams.BackgroundColor(mModelRenderingSettings).ToDrawingColor(), ModelRenderingSettingsParams.ShowEnvironment(mModelRenderingSettings.Parameters), RenderModel, ModelRenderingSettingsParams.EnvironmentRotation(mModelRenderingSettings));
		}
		/// <summary>
		/// Renders once through a camera that uses the preview viewport and a context built around
		/// it, drawing on the helper's custom frame buffer instead of the main one. The bitmap
		/// takes its size from the main viewport.
		/// </summary>
		public BitmapSource RenderPreview(int timeValue, Size previewSize)
		{
			var image = new WriteableBitmap(mViewport.Size.Width, mViewport.Size.Height, 96.0, 96.0, PixelFormats.Bgra32, palette: null);
			var previewViewport = new Viewport(previewSize);
			var previewCamera   = Scene.Camera.WithViewport(previewViewport);
			var sceneContext    = this.SceneContext.WithCamera(previewCamera);
			mRenderingHelper.RenderOnCustomFrameBuffer(ref image, sceneContext, ModelRenderingSettingsParams.BackgroundColor(mModelRenderingSettings).ToDrawingColor(), ModelRenderingSettingsParams.ShowEnvironment(mModelRenderingSettings.Parameters), RenderModel, ModelRenderingSettingsParams.EnvironmentRotation(mModelRenderingSettings));
			return image;
		}
		/// <summary>
		/// Does nothing before a scene exists. The first entry creates the shader and assigns
		/// texture renderers to all nodes; later entries only reactivate them, until a scene change
		/// clears the shader.
		/// </summary>
		public void EnterTextureInspectionMode(IPbrTextureSlot slot)
		{
			if (Scene == null)
				return;

			OnEnteringTextureInspectionMode(slot);

			if (mSingleTextureShader == null)
			{
				mSingleTextureShader = SceneInitializer.CreateSingleTextureShader();
				SceneInitializer.AssignRenderers(Scene, TextureModeRendererID, mSingleTextureShader);
			}
			else
			{
				Scene.ActivateRendererWithIDForAllNodes(TextureModeRendererID);
			}

			if (mTextureInspectionModeFrameBuffer == null)
				mTextureInspectionModeFrameBuffer = new GLFrameBuffer(Scene.Camera.Viewport.Size, GLFrameBufferOptions.None);

			mIsInTextureInspectionMode = true;
			// The slot must be a PbrTextureSlot; any other implementation makes this cast throw
			// InvalidCastException.
			mSlotToInspect             = (PbrTextureSlot)slot;

			RaiseRequiresRefresh();
		}
		public void ExitTextureInspectionMode()
		{
			// The subclass hook still receives the slot being left, because the field is cleared
			// only afterwards; Scene must be non-null when this runs.
			OnExitingIspectionMode(mSlotToInspect);

			mIsInTextureInspectionMode = false;
			mSlotToInspect             = null;

			Scene.ActivateRendererWithIDForAllNodes(NormalModeRendererID);

			RaiseRequiresRefresh();
		}
		public bool EnterAnimationMode()
		{
			return false; // Does not support animation
		}
		public void ExitAnimationMode()
		{
		}
		/// <summary>
		/// Writes to storage only when a persistable parameter changed since the last save.
		/// </summary>
		public void SaveSettings()
		{
			if (mHasChangedInSettings)
			{
				mRenderingSettingsManager.SaveSettings();
				mHasChangedInSettings = false;
			}
		}

		#endregion ISceneRenderer

		#region IDisposable

		/// <summary>
		/// Disposes the renderer.
		/// </summary>
		public void Dispose()
		{
			// Provider subscriptions exist only after a finished load, but they are removed on
			// every call.
			mSettingsProvider.HdrLoadModeChanged    -= OnSettingsProviderHdrLoadModeChangedEventHandler;
			mSettingsProvider.ParameterSetChanged   -= OnSettingsProviderParamValueChangedEventHandler;

			// A load that failed has already disposed its resources in its catch block, so only a
			// finished load is released here.
			if (mIsSceneLoaded)
			{
				this.SceneContext = null;
				DisposeResources();
			}

			mIsSceneLoaded = false;
			GC.SuppressFinalize(this);
		}

		#endregion IDisposable

		#endregion Interface implementation

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="PBRSceneRendererBase"/> class.
		/// </summary>
		/// <param name="fileSystem">The file system to use for operating with files.</param>
		/// <param name="dispatcher">The dispatcher to use for synchronization with UI thread.</param>
		/// <param name="modelsVisualizerLogger">The logger.</param>
		public PBRSceneRendererBase(IFileSystem fileSystem, IDispatcher dispatcher, IActivityLogger modelsVisualizerLogger, IImagePreviewsGenerator imagePreviewsGenerator, IPopupNotificationsQueue popupNotificationsQueue, IModelVisualizerSettingsProvider settingsProvider, Guid renderingSettingsParamSetGuid,bool showEnvironmentParamDefaultValue = false)
		{
			mFileSystem             = fileSystem;
			mDispatcher             = dispatcher;
			mModelsVisualizerLogger = modelsVisualizerLogger;
			mImagePreviewsGenerator = imagePreviewsGenerator;
			mPopupNotificationsQueue = popupNotificationsQueue;
			mSettingsProvider       = settingsProvider;
			// Created through the holder, so mObjectHolder.Dispose in DisposeResources releases
			// it.
			mRenderingSettingsManager = mObjectHolder.Add(() => new PBRRenderingSettingsManager(fileSystem, settingsProvider, renderingSettingsParamSetGuid, PBRDefaultRenderingSettings.BackgroundColor));

			mShowEnvironmentDefaultValue = showEnvironmentParamDefaultValue;
		}

		#endregion Constructor

		#region Virtual methods

		/// <summary>
		/// A null result means built-in geometry: there is no geometry-source parameter, the source
		/// is BuildIn, or the path check below fails.
		/// </summary>
		protected virtual FilePath GetGeometryFilePath()
		{
			if (!ModelRenderingSettingsParams.HasGeometrySourceTypeParam(mModelRenderingSettings))
				return null;

			var geometrySourceType = ModelRenderingSettingsParams.GeometrySourceType(mModelRenderingSettings);
			if (geometrySourceType == GeometrySourceType.BuildIn)
				return null;

			var filePath = ModelRenderingSettingsParams.CustomGeometryFilePath(mModelRenderingSettings);
			// Returns null when the path has an extension outside the supported geometry formats,
			// or when the file does not exist.
			if ((filePath.IsNotNullOrEmpty() && !ModelVisualizerSupportedExtensions.SupportedGeometryFormats.Contains(filePath.FileExtension)) || !mFileSystem.FileExists(filePath))
				return null;

			return filePath;
		}
		/// <summary>
		/// Mid only when both dimensions are at most 600; otherwise High.
		/// </summary>
		protected virtual RenderingQuality GetRenderingQuality()
		{
			if (mViewport.Size.Width <= 600 && mViewport.Height <= 600)
				return RenderingQuality.Mid;

			return RenderingQuality.High;
		}
		/// <summary>
		/// Extension point for subclass parameters added in PrepareRendering; empty by default.
		/// </summary>
		protected virtual IEnumerable<KeyValuePair<ParameterDescriptor,object>> GetAddionalParameters()
		{
			return Enumerable.Empty<KeyValuePair<ParameterDescriptor, object>>();
		}
		/// <summary>
		/// Tries the custom geometry file first. On failure it queues a popup and falls back to a
		/// built-in shape. The result records whether the fallback was used and the status of the
		/// custom attempt, which stays at its default when no custom path was given.
		/// </summary>
		private LoadSceneWithGeometryResult GetScene(FilePath geometryFilePath)
		{
			var scene                  = (IScene)null;
			var loadSceneResultStatus  = default(LoadSceneResultStatus);

			var hasUserGeometryFilePath = geometryFilePath.IsNotNullOrEmpty();
			if (hasUserGeometryFilePath)
			{
				var action       = new LoadSceneFromExternalGeometryAction(mFileSystem, mImagePreviewsGenerator, new LoadSceneFromExternalGeometryActionParms(geometryFilePath, Material, mViewport, PbrShaderAttributeLocations.SlotsConfiguration));
				var actionResult = action.Execute();

				loadSceneResultStatus = actionResult.Status;

				if (actionResult.IsSuccessful)
					scene = actionResult.Scene;
				else
					PushLoadSceneFailedNotification(actionResult);
			}

			var isDefaultScene = false;

			if (scene == null)
			{
				var buildInGegometryType = ModelRenderingSettingsParams.BuildInGeometryType(mModelRenderingSettings);
				// Built from the material already set on the helper and the built-in geometry type
				// currently in the parameters.
				scene          = SceneInitializer.CreateDefaultPbrScene(mFileSystem, mImagePreviewsGenerator, mSceneSettings, mViewport, Material, mRenderingHelper.ShaderProgram, buildInGegometryType);
				isDefaultScene = true;
			}

			return new LoadSceneWithGeometryResult(scene, isDefaultScene, loadSceneResultStatus);
		}
		protected virtual FilePath GetHDRFilePath()
		{
			return mRenderingSettingsManager.GetHDRFilePath();
		}
		/// <summary>
		/// Environment types other than BuildIn and Custom leave the current map in place.
		/// </summary>
		protected virtual void ReloadEnvironmentMap()
		{
			var environmentType = ModelRenderingSettingsParams.EnvironmentType(mModelRenderingSettings);
			switch (environmentType)
			{
				case EnvironmentType.BuildIn:
					LoadBuildInEnvironmentMap();
					break;
				case EnvironmentType.Custom:
					LoadEnvironmentMap(GetHDRFilePath());
					break;
			}
		}
		/// <summary>
		/// Returns without any event when the file is missing or HDRLoader cannot read its
		/// extension.
		/// </summary>
		protected void LoadEnvironmentMap(FilePath filePath)
		{
			if (!mFileSystem.FileExists(filePath) || !HDRLoader.CanLoad(filePath.FileExtension))
				return;

			RaiseLongRunningOperationStarted();
			try
			{
				var hdrData = HDRLoader.Load(mFileSystem, filePath);
				mRenderingHelper.ChangeEnvironmentMap(hdrData);

				RaiseRequiresRefresh();
			}
			finally
			{
				// Raised in finally, so listeners always get a finish to match the start, even
				// when loading or swapping the map throws.
				RaiseLongRunningOperationFinished();
			}
		}
		protected void LoadBuildInEnvironmentMap()
		{
			var environmentType = ModelRenderingSettingsParams.BuildInEnvironmentType(mModelRenderingSettings);
			LoadEnvironmentMap(PBRDefaultRenderingSettings.GetEnvironmentMapFilePath(environmentType));
		}
		/// <summary>
		/// Applies only to a PBRScene, and only Sphere and Cube produce a new shape; other types
		/// leave the scene unchanged and request no redraw.
		/// </summary>
		private void ChangeBuildInGeometryType()
		{
			var pbrScene = Scene as PBRScene;
			if (pbrScene != null)
			{
				var shape = (GLShapeBase)null;
				switch (ModelRenderingSettingsParams.BuildInGeometryType(mModelRenderingSettings))
				{
					case BuildInGeometryType.Sphere:
						shape = SceneInitializer.CreateGLSphere(mSceneSettings);
						break;
					case BuildInGeometryType.Cube:
						shape = SceneInitializer.CreateGLCube(mSceneSettings);
						break;
				}
				if (shape != null)
				{
					pbrScene.ShapeNode.ChangeShape(shape);
					RaiseRequiresRefresh();
				}
			}
		}
		/// <summary>
		/// Normal-mode renderers are assigned before the helper finalizes with the HDR data.
		/// mIsSceneLoaded is set before OnSceneLoaded and before the parameter subscriptions, and
		/// SceneContext is created last, so an OnSceneLoaded override still sees the previous
		/// SceneContext.
		/// </summary>
		private void FinalizeSceneLoading(HDRData hdrData, ISceneState sceneState)
		{
			SceneInitializer.AssignRenderers(Scene, NormalModeRendererID, mRenderingHelper.ShaderProgram);
			mRenderingHelper.FinalizeSetup(hdrData);

			mRenderingHelper.SceneChanged    += OnRenderingHelperSceneChangedEventHandler;
			mRenderingHelper.MaterialChanged += OnRenderingHelperMaterialChangedEventHander;

			mIsSceneLoaded = true;

			OnSceneLoaded(sceneState);

			mModelRenderingSettings.Parameters.ParamValueChanged += OnRenderingSettingsParamValueChangedEventHandler;
			mSettingsProvider.HdrLoadModeChanged                 += OnSettingsProviderHdrLoadModeChangedEventHandler;
			mSettingsProvider.ParameterSetChanged                += OnSettingsProviderParamValueChangedEventHandler;

			// The context takes the scene's camera, main light, bounding box and initial yaw and
			// pitch; Render and RenderPreview use it.
			this.SceneContext = new SceneContext(mRenderingHelper.Scene.Camera, mRenderingHelper.Scene.MainLight, mRenderingHelper.Scene.BoundingBox, SceneInitializer.GetInitialYaw(mRenderingHelper.Scene), SceneInitializer.GetInitialPitch(mRenderingHelper.Scene));

			OnSceneContextInitialized();
		}
		/// <summary>
		/// Reverts to built-in geometry only when a custom path was requested, the default scene
		/// was used, and the custom attempt reported UnsupportedScene; other failure statuses keep
		/// the user's settings. The change runs on the dispatcher.
		/// </summary>
		private void ResetCustomGeometryIfNecessary(FilePath customGeometryFilePath, LoadSceneWithGeometryResult loadSceneResult)
		{
			var shouldRevertGeometrySettingsToBuildIn = customGeometryFilePath.IsNotNullOrEmpty() && loadSceneResult.IsDefaultScene && loadSceneResult.CustomSceneLoadStatus == LoadSceneResultStatus.UnsupportedScene;
			if (shouldRevertGeometrySettingsToBuildIn)
			{
				mDispatcher.Invoke(() =>
				{
					ModelRenderingSettingsParams.SetGeometrySourceType(mModelRenderingSettings, GeometrySourceType.BuildIn);
					ModelRenderingSettingsParams.SetCustomGeometryFilePath(mModelRenderingSettings, null);
				});
			}
		}
		/// <summary>
		/// An empty error message produces no popup, although the fallback scene is still used.
		/// </summary>
		private void PushLoadSceneFailedNotification(LoadSceneResult result)
		{
			if (result.ErrorMessage.IsNotNullOrEmpty())
				mPopupNotificationsQueue.PushNotification(result.ErrorMessage);
		}
		/// <summary>
		/// Always throws: UserException for the three known statuses, a plain Exception for any
		/// other.
		/// </summary>
		private void ThrowFailedMaterialLoadException(PbrMaterialLoadResult loadResult)
		{
			switch (loadResult.Status)
			{
				case PbrMaterialLoadStatus.MissingMaps:
					throw new UserException("This file has missing maps");
				case PbrMaterialLoadStatus.MaterialNotFound:
					throw new UserException("No materials found");
				case PbrMaterialLoadStatus.WorkflowNotRecognized:
					throw new UserException("Cannot determine workflow tye for this material");
				default:
					throw new Exception("Unknown error occurred while loading SBSAR file");
			}
		}
		/// <summary>
		/// Each field is set to null after release, so a repeated call skips the helper, the
		/// settings unsubscription and the frame buffer.
		/// </summary>
		protected virtual void DisposeResources()
		{
			if (mRenderingHelper != null)
			{
				mRenderingHelper.SceneChanged    -= OnRenderingHelperSceneChangedEventHandler;
				mRenderingHelper.MaterialChanged -= OnRenderingHelperMaterialChangedEventHander;
				mRenderingHelper.Dispose();
				mRenderingHelper = null;
			}

			if (mModelRenderingSettings != null)
			{
				mModelRenderingSettings.Parameters.ParamValueChanged -= OnRenderingSettingsParamValueChangedEventHandler;
				mModelRenderingSettings = null;
			}

			if (mTextureInspectionModeFrameBuffer != null)
			{
				mTextureInspectionModeFrameBuffer.Dispose();
				mTextureInspectionModeFrameBuffer = null;
			}

			mSettingsProvider.ParameterSetChanged -= OnSettingsProviderParamValueChangedEventHandler;

			// Disposes the settings manager held since construction.
			mObjectHolder.Dispose();

			DisposeSingleTextureShader();
		}
		private void DisposeSingleTextureShader()
		{
			if (mSingleTextureShader != null)
			{
				mSingleTextureShader.Dispose();
				mSingleTextureShader = null;
			}
		}

		#region Virtual events

		/// <summary>
		/// Hooks with empty bodies; subclasses override only what they need.
		/// </summary>
		protected virtual void OnSceneLoaded(ISceneState sceneState) { }
		protected virtual void OnSceneChanged() { }
		protected virtual void OnSceneContextInitialized() { }
		protected virtual void OnMaterialChanged(IGLPbrMaterial material) { }
		protected virtual void OnEnteringTextureInspectionMode(IPbrTextureSlot slot) { }
		protected virtual void OnExitingIspectionMode(IPbrTextureSlot slot) { }
		protected virtual void OnRenderingSettingsChanged(object sender, PropertyChangedEventArgs e) { }
		protected virtual void OnParameterValueChanged(object sender, ParamValueChangedEventArgs e) { }

		#endregion

		#endregion Virtual methods

		#region Protected methods

		protected void RaiseShowNotification(string notificationText)
		{
			// Copying the delegate to a local first means a handler removed after the null check
			// cannot cause a NullReferenceException.
			var handler = ShowNotification;
			if (handler != null)
				handler(this, new ShowNotificationEventArgs(notificationText));
		}
		protected void RaiseHideNotification()
		{
			var handler = HideNotification;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
		protected void RaiseRequiresRefresh()
		{
			var handler = RequiresRefresh;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
		protected void RaiseLongRunningOperationStarted()
		{
			var handler = LongRunningOperationStarted;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
		protected void RaiseLongRunningOperationFinished()
		{
			var handler = LongRunningOperationFinished;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		#endregion Protected methods

		#region Event handlers

		/// <summary>
		/// Dropping the shader makes the next EnterTextureInspectionMode create a new one and
		/// assign texture renderers to the new scene's nodes.
		/// </summary>
		private void OnRenderingHelperSceneChangedEventHandler(object sender, EventArgs e)
		{
			DisposeSingleTextureShader();

			OnSceneChanged();
		}
		/// <summary>
		/// Pushes the new material to every node so the next frame uses it.
		/// </summary>
		private void OnRenderingHelperMaterialChangedEventHander(object sender, EventArgs e)
		{
			if (Scene != null)
			{
				Scene.AssignMaterialToAllNodes(Material);

				OnMaterialChanged(Material);
			}
		}
		/// <summary>
		/// Ignored before a scene has loaded; otherwise the map is reloaded on the dispatcher.
		/// </summary>
		private void OnSettingsProviderHdrLoadModeChangedEventHandler(object sender, EventArgs e)
		{
			if (!mIsSceneLoaded)
				return;

			mDispatcher.Invoke(() =>
			{
				ReloadEnvironmentMap();
			});
		}
		private void OnSettingsProviderParamValueChangedEventHandler(object sender, ParameterSetChangedEventArgs e)
		{
			// Only changes for this renderer's parameter set are applied, on the dispatcher,
			// inside the shared guard; ConfigureAwait(false) keeps the continuation off the
			// captured context.
			if (mRenderingSettingsManager.RenderingSettingsParamSetGuid == e.ParamSetGuid)
				mSyncParametersGuard.GuardAndActivateAsync(async () =>
				{
					if (mRenderingSettingsManager != null)
						await mDispatcher.InvokeAsync(() => mModelRenderingSettings.Parameters.SetValue(e.ParamValueChangedEventArgs.ParamDescriptor, e.ParamValueChangedEventArgs.NewValue)).ConfigureAwait(false);
				});
		}
		/// <summary>
		/// Order: the subclass hook runs first, then the change is forwarded to the provider inside
		/// the guard, then the descriptor selects at most one reaction below.
		/// </summary>
		private void OnRenderingSettingsParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
		{
			if (!mIsSceneLoaded)
				return;

			OnParameterValueChanged(sender, e);

			mSyncParametersGuard.GuardAndActivate(() =>
			{
				// Only persistable parameters mark the settings as changed, so transient ones
				// never trigger a save.
				if (e.ParamDescriptor.IsParamPersistable)
					mHasChangedInSettings = true;

				mSettingsProvider.OnRenderingSettingsParamValueChanged(mRenderingSettingsManager.RenderingSettingsParamSetGuid, e);
			});

			// When a custom map path is set while a built-in environment is active, the type is
			// switched to Custom instead of loading; that switch goes through the environment-type
			// branch whenever it reaches this handler.
			if (ModelRenderingSettingsParams.IsCustomEnvironmentMapFilePath(e.ParamDescriptor))
			{
				if (ModelRenderingSettingsParams.EnvironmentType(mModelRenderingSettings) == EnvironmentType.Custom)
				{
					var filePath = e.NewFilePath();
					if (filePath.IsNotNullOrEmpty())
						LoadEnvironmentMap(filePath);
				}
				else
					mDispatcher.Invoke(() => ModelRenderingSettingsParams.SetEnvironmentType(mModelRenderingSettings, EnvironmentType.Custom));
			}
			else if (ModelRenderingSettingsParams.IsEnvironmentType(e.ParamDescriptor))
			{
				var environmentType = ModelRenderingSettingsParams.EnvironmentType(mModelRenderingSettings);

				if (environmentType == EnvironmentType.Custom)
				{
					var filePath = ModelRenderingSettingsParams.CustomEnvironmentMapFilePath(mModelRenderingSettings);
					// An empty custom path leaves the current map in place.
					if (filePath.IsNotNullOrEmpty())
						LoadEnvironmentMap(filePath);
				}
				else
				{
					LoadBuildInEnvironmentMap();
				}
			}
			else if (ModelRenderingSettingsParams.IsBuildInGeometryType(e.ParamDescriptor))
			{
				// A built-in shape change is applied only while the geometry source is BuildIn and
				// the type is Sphere or Cube.
				if (ModelRenderingSettingsParams.GeometrySourceType(mModelRenderingSettings) == GeometrySourceType.BuildIn
				    && (ModelRenderingSettingsParams.BuildInGeometryType(mModelRenderingSettings) == BuildInGeometryType.Sphere
				        || ModelRenderingSettingsParams.BuildInGeometryType(mModelRenderingSettings) == BuildInGeometryType.Cube))
				{
					mDispatcher.Invoke(() => ChangeBuildInGeometryType());
				}
			}
			else if (ModelRenderingSettingsParams.IsBuiltInEnvironmentType(e.ParamDescriptor))
			{
				// Choosing a built-in environment while a custom one is active switches the type
				// to BuildIn instead of loading the map here.
				if (ModelRenderingSettingsParams.EnvironmentType(mModelRenderingSettings) == EnvironmentType.BuildIn)
					mDispatcher.Invoke(() => LoadBuildInEnvironmentMap());
				else
					mDispatcher.Invoke(() => ModelRenderingSettingsParams.SetEnvironmentType(mModelRenderingSettings, EnvironmentType.BuildIn));
			}
			else
			{
				// Any other parameter only needs a redraw.
				RaiseRequiresRefresh();
			}
		}

		#endregion Event handlers
	}
}
