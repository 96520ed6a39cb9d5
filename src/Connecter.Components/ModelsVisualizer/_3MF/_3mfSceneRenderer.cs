/*
 * Renders a 3MF model file in the models visualizer. PrepareRendering loads and registers the
 * stored rendering settings and sets up the rendering helper. A loader then reads the file,
 * synchronously or asynchronously, into a scene that the helper draws. PrepareRendering must run
 * first, because the loader takes the helper's viewport and FinalizeSceneLoad subscribes to
 * mRenderingSettings. After a load, parameter changes flow both ways between the local parameter
 * set and the settings provider, and each direction runs its update through the shared
 * mSyncParametersGuard. SaveSettings writes only after a persistable change, and Dispose
 * unsubscribes the handlers and disposes the helper.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Model;
using Connecter.Services;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer._3MF
{
    internal class _3mfSceneRenderer : ISceneRenderer
    {
        public SceneContext SceneContext { get; private set; }
        public AnimationInfo AnimationInfo { get; private set; }
        public ISceneState SceneState { get; private set; }
        public event EventHandler RequiresRefresh;
        public event EventHandler<ShowNotificationEventArgs> ShowNotification;
        public event EventHandler HideNotification;
        public event EventHandler LongRunningOperationStarted;
        public event EventHandler LongRunningOperationFinished;

        /// <summary>
        /// Fixed key for this renderer's parameter set in the settings provider; loading,
        /// registering, saving and the provider change filter all use it.
        /// </summary>
        private readonly Guid RenderingSettingsParamSetGuid = Guid.Parse("75e901e3-13de-45dc-b1e8-2bfca416e73b");
        private readonly sybelio.IO.IFileSystem mFileSystem;

        private readonly IDispatcher mDispatcher;
        private readonly IActivityLogger mModelsVisualizerLogger;
        private readonly IImagePreviewsGenerator mImagePreviewsGenerator;

        private readonly IModelVisualizerSettingsProvider mModelRenderingSettingsProvider;
        /// <summary>
        /// Shared by both sync handlers, so a change pushed in one direction passes through the
        /// same guard as a change coming back.
        /// </summary>
        private readonly EventCascadeGuard mSyncParametersGuard = new EventCascadeGuard();

        private readonly FilePath mFilePath;
        private readonly _3mfSceneRenderingHelper mRenderer = new _3mfSceneRenderingHelper();
        private IScene mScene;
        /// <summary>
        /// Null until PrepareRendering; FinalizeSceneLoad and SaveSettings use it without a check,
        /// while Dispose checks it.
        /// </summary>
        private ModelRenderingSettings mRenderingSettings;
        /// <summary>
        /// Set only after a successful load; the local change handler ignores changes until then,
        /// and Dispose clears it.
        /// </summary>
        private bool mIsSceneLoaded;
        /// <summary>
        /// Set only by persistable parameter changes, so SaveSettings skips writing when only other
        /// parameters changed.
        /// </summary>
        private bool mHasChangesInSettings;

        public _3mfSceneRenderer(sybelio.IO.IFileSystem fileSystem, IDispatcher dispatcher, IActivityLogger modelsVisualizerLogger, IImagePreviewsGenerator imagePreviewsGenerator, IModelVisualizerSettingsProvider settingsProvider, FilePath filePath)
        {
            mFileSystem = fileSystem;
            mDispatcher = dispatcher;
            mModelsVisualizerLogger = modelsVisualizerLogger;
            mImagePreviewsGenerator = imagePreviewsGenerator;
            mModelRenderingSettingsProvider = settingsProvider;
            mFilePath = filePath;
        }

        public void PrepareRendering(Size viewportSize, ModelRenderingSettings modelRenderingSettings)
        {
            mRenderingSettings = modelRenderingSettings;

            // Stored values are loaded into the parameters before they are registered or synced as
            // the active set.
            mModelRenderingSettingsProvider.LoadSettingsInParamSet(RenderingSettingsParamSetGuid, mRenderingSettings.Parameters);
            mModelRenderingSettingsProvider.RegisterOrSyncActiveParamSet(RenderingSettingsParamSetGuid, mRenderingSettings.Parameters);

            // The viewport created here is passed to the loader, so this call must come before
            // LoadScene.
            mRenderer.InitializeRenderingEnvironment(viewportSize, modelRenderingSettings);
        }

        /// <summary>
        /// The options and sceneState arguments are not used; the sync and async paths share
        /// FinalizeSceneLoad.
        /// </summary>
        public LoadSceneVisualizerResult LoadScene(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation)
        {
            Load3mfSceneResult loadSceneResult = LoadScene(cancellation);
            return FinalizeSceneLoad(loadSceneResult);
        }

        public async Task<LoadSceneVisualizerResult> LoadSceneAsync(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation)
        {
            Load3mfSceneResult loadSceneResult = await LoadSceneAsync(cancellation);
            return FinalizeSceneLoad(loadSceneResult);
        }

        private Load3mfSceneResult LoadScene(CancellationToken cancellation)
        {
            var loader = new _3mfSceneLoader(mFileSystem, mModelsVisualizerLogger, mImagePreviewsGenerator, new Load3mfParams(mFilePath, mRenderer.Viewport, cancellation));
            return loader.Run();
        }

        private Task<Load3mfSceneResult> LoadSceneAsync(CancellationToken cancellation)
        {
            var loader = new _3mfSceneLoader(mFileSystem, mModelsVisualizerLogger, mImagePreviewsGenerator, new Load3mfParams(mFilePath, mRenderer.Viewport, cancellation));
            return loader.RunAsync();
        }


        /// <summary>
        /// On failure this throws a UserException with the loader's message, so the loaded flag and
        /// both subscriptions are set only on success; loader warnings go back to the caller.
        /// </summary>
        private LoadSceneVisualizerResult FinalizeSceneLoad(Load3mfSceneResult loadSceneResult)
        {
            if (loadSceneResult.IsSuccessful)
            {
                mScene = loadSceneResult.Scene;
                mRenderer.SetScene(mScene);

                CreateSceneContext();
            }
            else
            {
                throw new UserException(loadSceneResult.ErrorMessage);
            }

            mIsSceneLoaded = true;

            mRenderingSettings.Parameters.ParamValueChanged += OnRenderingSettingsParamValueChangedEventHandler;
            mModelRenderingSettingsProvider.ParameterSetChanged += OnSettingsProviderParamValueChangedEventHandler;

            return new LoadSceneVisualizerResult(loadSceneResult.Warnings);
        }

        private void CreateSceneContext()
        {
            // Built from the scene's camera, main light and bounding box, with angles of -π/3
            // (-60°) and π/6 (30°); Render and RenderPreview pass this context, so they need a
            // loaded scene.
            SceneContext = new SceneContext(mScene.Camera, mScene.MainLight, mScene.BoundingBox, -Math.PI / 3.0, Math.PI / 6.0);
        }


        public void Render(int timeValue, ref WriteableBitmap frame)
        {
            mRenderer.Render(SceneContext, timeValue, ref frame);
        }

        public BitmapSource RenderPreview(int timeValue, Size previewSize)
        {
            return mRenderer.RenderPreview(SceneContext, timeValue, previewSize);
        }

        private void RaiseRequiresRefresh()
        {
            RequiresRefresh?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Always returns false, and ExitAnimationMode does nothing.
        /// </summary>
        public bool EnterAnimationMode()
        {
            return false;
        }

        public void ExitAnimationMode()
        {

        }

        public void SaveSettings()
        {
            if (mHasChangesInSettings)
            {
                mModelRenderingSettingsProvider.SaveParameterSet(RenderingSettingsParamSetGuid, mRenderingSettings.Parameters);
                mHasChangesInSettings = false;
            }
        }

        /// <summary>
        /// Copies changes from the provider into the local parameters and ignores other parameter
        /// sets by GUID. The value is set on the dispatcher and awaited inside the guard's async
        /// variant; ConfigureAwait(false) lets the rest of the awaited work continue off the
        /// dispatcher's context.
        /// </summary>
        private void OnSettingsProviderParamValueChangedEventHandler(object sender, ParameterSetChangedEventArgs e)
        {
            if (RenderingSettingsParamSetGuid != e.ParamSetGuid)
                return;

            mSyncParametersGuard.GuardAndActivateAsync(async () =>
            {
                await mDispatcher.InvokeAsync(() =>
                {
                    mRenderingSettings.Parameters.SetValue(e.ParamValueChangedEventArgs.ParamDescriptor, e.ParamValueChangedEventArgs.NewValue);
                }).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Marks unsaved state and forwards the change to the provider inside the guard. The redraw
        /// request sits outside the guard, so every change after load raises RequiresRefresh,
        /// including changes applied from the provider.
        /// </summary>
        private void OnRenderingSettingsParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
        {
            if (!mIsSceneLoaded)
                return;

            mSyncParametersGuard.GuardAndActivate(() =>
            {
                if (e.ParamDescriptor.IsParamPersistable)
                    mHasChangesInSettings = true;

                mModelRenderingSettingsProvider.OnRenderingSettingsParamValueChanged(RenderingSettingsParamSetGuid, e);
            });

            RaiseRequiresRefresh();
        }

        public void Dispose()
        {
            if (mRenderingSettings != null)
            {

                mRenderingSettings.Parameters.ParamValueChanged -= OnRenderingSettingsParamValueChangedEventHandler;
            }

            mModelRenderingSettingsProvider.ParameterSetChanged -= OnSettingsProviderParamValueChangedEventHandler;
            mRenderer.Dispose();
            mIsSceneLoaded = false;

            GC.SuppressFinalize(this);
        }
    }
}
