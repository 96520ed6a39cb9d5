/*
 * Base for renderers that draw a PBR material on a sphere lit by an HDR environment. The calls run
 * in order: PrepareRendering restores saved settings, LoadSceneAsync builds the scene, Render or
 * RenderPreview draw it, and UnloadScene saves settings and frees resources. LoadSceneAsync reads
 * the HDR image on a worker thread, builds the rendering helper and gets the material from the
 * subclass through LoadMaterialAsync. It then builds the shader and only then subscribes to
 * settings changes. Settings carry over between renderer instances in a parameter set stored under
 * a fixed GUID.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Connecter;
using Connecter.IO;
using Connecter.Model;
using Sybelio.FileFormats.Images.HDR;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using OpenTK;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using SBSImageSize = Sybelio.FileFormats.Substance.SBSImageSize;
using SBSWorkflowType = Sybelio.FileFormats.Substance.SBSWorkflowType;

namespace Connecter.Model.ModelsVisualizer
{
	internal abstract class PBRSceneRendererBase : ISceneRenderer
	{
		/// <summary>
		/// Key for the stored background color, camera FOV and custom HDR path, so a later renderer
		/// instance can pick them up.
		/// </summary>
		public static readonly Guid PBRRenderingSettingsParamSetGuid = Guid.Parse("98e8f3a5-36e5-48d3-b0f6-8ef30077f2d2");

		protected Viewport mViewport;
		protected SceneContext mSceneContext;
		/// <summary>
		/// Set only from a stored parameter set; GetRenderingSettingsParameterSet never writes it.
		/// </summary>
		protected FilePath mCustomHDRFilePath;
		protected PBRRenderingSettings mSceneSettings;
		protected PBRSceneRenderingHelper mRenderingHelper;
		protected ModelRenderingSettings mModelRenderingSettings;
		protected IModelVisualizerSettingsProvider mSettingsProvider;
		
		protected readonly PbrRenderingQuality mRenderingQuality;
		protected readonly int mPreviewImageSize = 800;
		/// <summary>
		/// Set only after the material and shader are ready; it gates both saving on unload and
		/// reacting to settings changes.
		/// </summary>
		protected bool mIsSceneLoaded;

		public event EventHandler RequiresRefresh;
		public event EventHandler<ShowNotificationEventArgs> ShowNotification;
		public event EventHandler HideNotification;

		public PBRSceneRendererBase(PbrRenderingQuality renderingQuality)
		{
			mRenderingQuality = renderingQuality;
		}

		public void PrepareRendering(Size viewportSize, ModelRenderingSettings renderingSettings, IModelVisualizerSettingsProvider settingsProvider)
		{
			mViewport = new Viewport(viewportSize);
			mSettingsProvider = settingsProvider;
			mModelRenderingSettings = renderingSettings;
			mModelRenderingSettings.SupportsEnvironment = true;

			if (mSettingsProvider.ExistParameterSet(PBRRenderingSettingsParamSetGuid))
			{
				var paramSet = mSettingsProvider.GetParameterSet(PBRRenderingSettingsParamSetGuid);
				LoadRenderingSettingsFromParamSet(paramSet);
			}
			else
			{
				mModelRenderingSettings.BackgroundColor = PBRDefaultRenderingSettings.BackgroundColor;
				// Default settings are set so we don't have to save them now
			}
		}

		public async Task<SceneContext> LoadSceneAsync(CancellationToken cancellation)
		{
			// Built here so the quality-dependent settings exist before the helper and shader are
			// created from them.
			mSceneSettings  = PBRRenderingSettings.ForQuality(mRenderingQuality);
			try
			{
				// ReadHDRAsync finishes before the helper is constructed; the FOV passed here may
				// have been restored in PrepareRendering.
				mRenderingHelper = new PBRSceneRenderingHelper(mViewport, 
					await ReadHDRAsync(),
					mSceneSettings,
					mModelRenderingSettings.CameraFOV);

				var loadResult = await LoadMaterialAsync(cancellation);
				if (!loadResult.IsSuccessful)
					TrowFailedMaterialLoadException(loadResult);
				mRenderingHelper.Material = loadResult.Material;

				cancellation.ThrowIfCancellationRequested();

				mRenderingHelper.ShaderProgram = await GLPbrShaderProgram.ForSceneSettingsAsync(mSceneSettings);

				cancellation.ThrowIfCancellationRequested();

				mIsSceneLoaded = true;
				OnSceneLoaded();

				// Do not add before mSceneSettings are loaded
				mModelRenderingSettings.PropertyChanged += OnRenderingSettingsChangedEventHandler;
				mSceneContext = new SceneContext(mViewport, 
					mRenderingHelper.Scene.Camera, 
					mRenderingHelper.Scene.MainLight, 
					mRenderingHelper.Scene.Sphere.ComputeBoundingBox());
				return mSceneContext;
			}
			catch(Exception)
			{
				DisposeResources();
				throw;
			}
		}

		protected abstract Task<PbrMaterialLoadResult> LoadMaterialAsync(CancellationToken cancellation);

		public void Render(ref WriteableBitmap image)
		{
			// The environment is rotated about the Y axis by the scene context's rotation in
			// radians, so LoadSceneAsync must have completed first.
			mRenderingHelper.Render(ref image, mModelRenderingSettings.BackgroundColor.ToDrawingColor(), Matrix4.CreateRotationY(mSceneContext.EnvironmentRotation.Value), mModelRenderingSettings.ShowEnvironment);
		}

		public BitmapSource RenderPreview()
		{
			// The preview is always 800x800 pixels whatever the on-screen viewport size, drawn
			// into a new 96 DPI Bgra32 bitmap.
			var previewViewport = new Viewport(mPreviewImageSize, mPreviewImageSize);
			var backgroundColor = mModelRenderingSettings.BackgroundColor.ToDrawingColor();
			var targetBitmap = new WriteableBitmap(previewViewport.Size.Width, 
				previewViewport.Size.Height, 
				96, 
				96, 
				PixelFormats.Bgra32,				
				null);

			mRenderingHelper.Render(ref targetBitmap,
				previewViewport,
				backgroundColor,
				Matrix4.CreateRotationY(mSceneContext.EnvironmentRotation.Value),
				mModelRenderingSettings.ShowEnvironment);

			return targetBitmap;
		}

		public void UnloadScene()
		{
			// Store settings so when this viewport will be showed new
			// instance of renderer will be created and use settings
			// set previously
			if (mIsSceneLoaded && mSettingsProvider != null)
			{
				mSettingsProvider.SaveParameterSet(PBRRenderingSettingsParamSetGuid,
					GetRenderingSettingsParameterSet());
			}

			mSceneContext = null;
			DisposeResources();
			mIsSceneLoaded = false;
		}

		protected virtual void OnSceneLoaded()
		{
		}

		async Task<HDRData> ReadHDRAsync()
		{
			var hdrFilePath = default(FilePath);
			// The custom HDR is used only if a path is set and the file still exists; otherwise
			// the default HDR file is loaded.
			if (!mCustomHDRFilePath.IsNullOrEmpty() && File.Exists(mCustomHDRFilePath.FullPath))
			{
				hdrFilePath = mCustomHDRFilePath;
			}
			else
			{
				hdrFilePath = PBRDefaultRenderingSettings.HDRFilePath;
			}

			var readResult = await Task.Run(() => {
				var reader = new HDRFileReader();
				return reader.ReadPixels(hdrFilePath.FullPath);
			});
			return new HDRData(readResult.Width, readResult.Height, readResult.Pixels);
		}
	
		void LoadRenderingSettingsFromParamSet(ParameterSet parameterSet)
		{
			if (parameterSet.Exists("BackgroundColor"))
			{
				// The stored string comes from Color.ToString in GetRenderingSettingsParameterSet,
				// in a form such as "#FF000000", which ColorConverter parses back.
				mModelRenderingSettings.BackgroundColor = (Color)ColorConverter.ConvertFromString(parameterSet.GetString("BackgroundColor"));
			}
			else
			{
				mModelRenderingSettings.BackgroundColor = PBRDefaultRenderingSettings.BackgroundColor;
			}

			// A missing FOV key leaves the current value, whereas a missing background color
			// resets to the default.
			if (parameterSet.Exists("CameraFOV"))
			{
				mModelRenderingSettings.CameraFOV = parameterSet.GetFloat("CameraFOV");
			}
			if (parameterSet.Exists("CustomHDRFilePath"))
			{
				mCustomHDRFilePath = parameterSet.GetString("CustomHDRFilePath").ToFilePath();
			}
		}

		ParameterSet GetRenderingSettingsParameterSet()
		{
			// An existing set is reused, so keys this method does not write, such as
			// CustomHDRFilePath, are kept.
			var parameterSet = (ParameterSet)null;
			if (mSettingsProvider.ExistParameterSet(PBRRenderingSettingsParamSetGuid))
			{
				parameterSet = mSettingsProvider.GetParameterSet(PBRRenderingSettingsParamSetGuid);
			}
			else
			{
				parameterSet = new ParameterSet();
			}

			parameterSet.SetString("BackgroundColor", mModelRenderingSettings.BackgroundColor.ToString());
			parameterSet.SetFloat("CameraFOV", mModelRenderingSettings.CameraFOV);

			return parameterSet;
		}

		void TrowFailedMaterialLoadException(PbrMaterialLoadResult loadResult)
		{
			// MissingMaps and NotFound become UserException with a message; every other status
			// becomes a plain Exception.
			switch (loadResult.Status)
			{
				case PbrMaterialLoadStatus.MissingMaps:
					throw new UserException("This file has missing maps");
				case PbrMaterialLoadStatus.NotFound:
					throw new UserException("This PBR material not found");
				default:
					throw new Exception("Unknown error occurred while loading SBSAR file");
			}
		}

		SBSWorkflowType GetWorkflowTypeFromMaterial(IGLPbrMaterial pbrMaterial) => (pbrMaterial.Type == GLPbrMaterialType.MetalRoughness) ? 
			SBSWorkflowType.MetallicRoughness
			: SBSWorkflowType.SpecularGlossiness;

		protected void RaiseShowNotification(string notificationText)
		{
			// Copying the handler to a local first means one that is removed after the null check
			// is still a valid delegate when invoked.
			var eventHandler = ShowNotification;
			if (eventHandler != null)
				eventHandler(this, new ShowNotificationEventArgs(notificationText));
		}

		protected void RaiseHideNotification()
		{
			var eventHandler = HideNotification;
			if (eventHandler != null)
				eventHandler(this, EventArgs.Empty);
		}

		protected void RaiseRequiresRefresh()
		{
			var eventHandler = RequiresRefresh;
			if (eventHandler != null)
				eventHandler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Each step clears what it releases, so a repeated call finds nulls and does nothing more.
		/// The change handler is removed before the settings reference is dropped.
		/// </summary>
		protected virtual void DisposeResources()
		{
			if (mRenderingHelper != null)
			{
				mRenderingHelper.Dispose();
				mRenderingHelper = null;
			}
			if (mModelRenderingSettings != null)
			{
				mModelRenderingSettings.PropertyChanged -= OnRenderingSettingsChangedEventHandler;
				mModelRenderingSettings = null;
			}
			mViewport = null;
			mSceneSettings = null;
		}

		protected virtual void OnRenderingSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			
		}

		protected void OnRenderingSettingsChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			// Changes that arrive before loading finishes are ignored and not forwarded to
			// subclasses.
			if (!mIsSceneLoaded)
				return;

			// FOV changes go straight to the camera and request a redraw; every change, FOV
			// included, is then passed to OnRenderingSettingsChanged.
			if (e.PropertyName == nameof(ModelRenderingSettings.CameraFOV))
			{
				if (mRenderingHelper != null && mRenderingHelper.Scene != null)
				{
					mRenderingHelper.Scene.Camera.FieldOfview = mModelRenderingSettings.CameraFOV;
					RaiseRequiresRefresh();
				}
			}
			OnRenderingSettingsChanged(sender, e);
		}
	}
}
