/*
 * Base class for scene renderers that show a PBR material on a sphere lit by an HDR environment.
 * Callers run PrepareRendering first, which stores the viewport and settings, loads saved settings
 * and builds scene settings. They then call LoadScene or LoadSceneAsync, which creates the
 * rendering helper, gets the material from the subclass, builds the shader program and publishes a
 * SceneContext. After loading, Render and RenderPreview draw through the helper, and changes to
 * the field of view or to the show-environment flag raise RequiresRefresh. Dispose saves settings
 * when enabled and releases the helper and its event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Sybelio.Graphics;
using Sybelio.OpenGL.PBR;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer
{
    internal abstract class PBRSceneRendererBase : ISceneRenderer
    {
        /// <summary>
        /// Width and height, in pixels, of the square viewport that RenderPreview passes to the
        /// helper.
        /// </summary>
        protected readonly int mPreviewImageSize = 800;
        protected Viewport mViewport;
        protected PBRSceneSettings mSceneSettings;
        protected PBRSceneRenderingHelper mRenderingHelper;
        protected ModelRenderingSettings mModelRenderingSettings;
        protected PBRRenderingSettingsManager mRenderingSettingsManager;        
        protected readonly PbrRenderingQuality mRenderingQuality;
        /// <summary>
        /// Set only by FinalizeSceneLoading and cleared by Dispose. The settings handlers ignore
        /// changes while it is false.
        /// </summary>
        protected bool mIsSceneLoaded;

        /// <summary>
        /// When false, Dispose skips SaveSettings.
        /// </summary>
        private bool mSaveRenderingSettings;

        public PBRSceneRendererBase(IModelVisualizerSettingsProvider settingsProvider, PbrRenderingQuality renderingQuality,
            bool saveRenderingSettings = true)
        {
            mRenderingQuality = renderingQuality;
            mSaveRenderingSettings = saveRenderingSettings;
            mRenderingSettingsManager = new PBRRenderingSettingsManager(settingsProvider);
        }

        public SceneContext SceneContext { get; private set; }

        public event EventHandler RequiresRefresh;
        public event EventHandler<ShowNotificationEventArgs> ShowNotification;
        public event EventHandler HideNotification;

        public void PrepareRendering(Size viewportSize, ModelRenderingSettings renderingSettings)
        {
            mViewport = new Viewport(viewportSize);
            mModelRenderingSettings = renderingSettings;

            mRenderingSettingsManager.Initialize(renderingSettings);
            mRenderingSettingsManager.LoadSettings();

            // The parameter set is replaced after the saved settings load, so each preparation
            // starts with environment rotation 0 and the environment hidden. This must happen
            // before loading, because loading subscribes to this very set.
            mModelRenderingSettings.Parameters = new ParameterSet(
                new KeyValuePair<ParameterDescriptor, object>(PBRRenderingSettingsParams.EnvironmentRotationParamDescriptor, 0.0f),
                new KeyValuePair<ParameterDescriptor, object>(PBRRenderingSettingsParams.ShowEnvironmentParamDescriptor, false));

            // Scene settings use the field of view at this moment. Later changes to it reach the
            // camera directly through the settings handler.
            mSceneSettings = PBRSceneSettings.ForQuality(mRenderingQuality, mModelRenderingSettings.CameraFOV);
        }

        public void LoadScene(CancellationToken cancellation)
        {
            try
            {
                HDRData hdrData = mRenderingSettingsManager.ReadHDR();

                // Needs mViewport and mSceneSettings, so PrepareRendering must have run first.
                mRenderingHelper = new PBRSceneRenderingHelper(mViewport, hdrData, mSceneSettings);

                PbrMaterialLoadResult loadResult = LoadMaterial(cancellation);
                if (!loadResult.IsSuccessful)
                {
                    // This always throws, so a failed result never reaches the helper.
                    ThrowFailedMaterialLoadException(loadResult);
                }

                mRenderingHelper.Material = loadResult.Material;

                // Cancellation is checked after the material and again after the shader. A
                // cancelled load therefore ends before the scene is marked loaded.
                cancellation.ThrowIfCancellationRequested();

                mRenderingHelper.ShaderProgram =
                    GLPbrShaderProgram.ForSceneSettings(mSceneSettings);

                cancellation.ThrowIfCancellationRequested();

                FinalizeSceneLoading();
            }
            catch (Exception)
            {
                // Any failure, cancellation included, releases the helper and the settings
                // subscriptions and clears the viewport and scene settings. PrepareRendering must
                // therefore run again before another load.
                DisposeResources();
                throw;
            }
        }

        public async Task LoadSceneAsync(CancellationToken cancellation)
        {
            try
            {
                HDRData hdrData = await mRenderingSettingsManager.ReadHDRAsync();

                mRenderingHelper = new PBRSceneRenderingHelper(mViewport, hdrData, mSceneSettings);

                PbrMaterialLoadResult loadResult = await LoadMaterialAsync(cancellation);
                if (!loadResult.IsSuccessful)
                {
                    ThrowFailedMaterialLoadException(loadResult);
                }

                mRenderingHelper.Material = loadResult.Material;

                cancellation.ThrowIfCancellationRequested();

                mRenderingHelper.ShaderProgram = await GLPbrShaderProgram.ForSceneSettingsAsync(mSceneSettings);

                cancellation.ThrowIfCancellationRequested();

                FinalizeSceneLoading();
            }
            catch (Exception)
            {
                DisposeResources();
                throw;
            }
        }

        public void Render(int timeValue, ref WriteableBitmap image)
        {
            // Every frame copies the current environment rotation, in degrees, into the parameter
            // set. The parameter handler ignores that descriptor, so this write raises no refresh.
            UpdateEnvironmentRotation();

            // The environment is rotated about the Y axis by the SceneContext rotation value. The
            // show-environment flag is passed through from the parameter set.
            mRenderingHelper.Render(ref image,
                mModelRenderingSettings.BackgroundColor.ToDrawingColor(),
                Matrix4.CreateRotationY(SceneContext.EnvironmentRotation.Value),
                mModelRenderingSettings.Parameters.GetValue<bool>(PBRRenderingSettingsParams.ShowEnvironmentParamDescriptor));
        }
        
        public BitmapSource RenderPreview(int timeValue)
        {
            Viewport previewViewport = new Viewport((float)mPreviewImageSize, (float)mPreviewImageSize);

            WriteableBitmap image = new WriteableBitmap(mViewport.Size.Width, mViewport.Size.Height, 96.0, 96.0, PixelFormats.Bgra32, null);

            mRenderingHelper.Render(ref image, previewViewport, mModelRenderingSettings.BackgroundColor.ToDrawingColor(),
                Matrix4.CreateRotationY(SceneContext.EnvironmentRotation.Value),
                mModelRenderingSettings.Parameters.GetValue<bool>(PBRRenderingSettingsParams.ShowEnvironmentParamDescriptor));

            return image;
        }

        public void Dispose()
        {
            // Only a loaded scene saves settings and releases resources. A failed load has already
            // released them in its catch block.
            if (mIsSceneLoaded)
            {
                if (mSaveRenderingSettings)
                {
                    mRenderingSettingsManager.SaveSettings();
                }

                SceneContext = null;

                DisposeResources();
            }
            mIsSceneLoaded = false;
        }

        protected abstract PbrMaterialLoadResult LoadMaterial(CancellationToken cancellation);

        protected abstract Task<PbrMaterialLoadResult> LoadMaterialAsync(CancellationToken cancellation);

        protected virtual void OnSceneLoaded()
        {
        }

        private void FinalizeSceneLoading()
        {
            // The flag is set before subscribing, so the handlers act on the first change they
            // receive. OnSceneLoaded lets a subclass act once the material and shader are in
            // place.
            mIsSceneLoaded = true;

            OnSceneLoaded();

            mModelRenderingSettings.PropertyChanged += OnRenderingSettingsChangedEventHandler;
            mModelRenderingSettings.Parameters.ParamValueChanged += OnParamValueChangedEventHandler;

            // Exposes the helper's camera, main light and sphere bounding box to callers. Render
            // reads the environment rotation from here.
            SceneContext = new SceneContext(mRenderingHelper.Scene.Camera,
                mRenderingHelper.Scene.MainLight,
                mRenderingHelper.Scene.Sphere.ComputeBoundingBox(), 0.0, 0.0);
        }

        private void UpdateEnvironmentRotation()
        {
            mModelRenderingSettings.Parameters.SetValue(PBRRenderingSettingsParams.EnvironmentRotationParamDescriptor, (float)SceneContext.EnvironmentRotation.ToDegrees());
        }

        private void ThrowFailedMaterialLoadException(PbrMaterialLoadResult loadResult)
        {
            // Missing maps and a missing material become a UserException with a message for the
            // user. Any other status becomes a plain Exception.
            if (loadResult.Status == PbrMaterialLoadStatus.MissingMaps)
            {
                throw new UserException("This file has missing maps");
            }

            if (loadResult.Status == PbrMaterialLoadStatus.MaterialNotFound)
            {
                throw new UserException("This PBR material not found");
            }

            throw new Exception("Unknown error occurred while loading SBSAR file");
        }

        protected virtual void DisposeResources()
        {
            // Every field is null-checked. A second call, such as Dispose after a failed load,
            // therefore finds nothing to release.
            if (mRenderingHelper != null)
            {
                mRenderingHelper.Dispose();
                mRenderingHelper = null;
            }

            if (mModelRenderingSettings != null)
            {
                // Unsubscribing before the reference is cleared stops the old settings object from
                // calling into this renderer.
                mModelRenderingSettings.PropertyChanged -= OnRenderingSettingsChangedEventHandler;
                mModelRenderingSettings.Parameters.ParamValueChanged -= OnParamValueChangedEventHandler;
                mModelRenderingSettings = null;
            }

            mViewport = null;
            mSceneSettings = null;            
        }

        protected void RaiseShowNotification(string notificationText)
        {
            ShowNotification?.Invoke(this, new ShowNotificationEventArgs(notificationText));
        }

        protected void RaiseHideNotification()
        {
            HideNotification?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseRequiresRefresh()
        {
            RequiresRefresh?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnRenderingSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void OnParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
        {
            if (!mIsSceneLoaded)
            {
                return;
            }

            // Only the show-environment flag triggers a refresh. Other parameters, including the
            // rotation that Render writes, are ignored here.
            if (e.ParamDescriptor == PBRRenderingSettingsParams.ShowEnvironmentParamDescriptor)
            {
                RaiseRequiresRefresh();
            }
        }

        private void OnRenderingSettingsChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (!mIsSceneLoaded)
            {
                return;
            }

            // A field-of-view change is copied straight into the live camera. The step is skipped
            // when the helper or its scene is null.
            if (e.PropertyName == nameof(ModelRenderingSettings.CameraFOV)
                && mRenderingHelper?.Scene != null)
            {
                mRenderingHelper.Scene.Camera.FieldOfview = mModelRenderingSettings.CameraFOV;

                RaiseRequiresRefresh();
            }

            // The subclass hook runs for every property change, the field of view included.
            OnRenderingSettingsChanged(sender, e);
        }
    } 
}
