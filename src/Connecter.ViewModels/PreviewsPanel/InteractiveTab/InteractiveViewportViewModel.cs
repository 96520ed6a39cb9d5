/*
 * Owns one model visualizer for one asset and runs it on a long-running background task.
 * LoadSceneAsync initializes the visualizer and loads the scene, hands back a session through a
 * completion source, then starts the visualizer and consumes queued input on that same thread.
 * Panel input is queued through the InputEventHelper. Frames, the loading flag and rendering
 * settings come back through the dispatcher service. Disposal detaches visualizer events, stops
 * the helper and cancels the shared token; when the background task ends, its finally block
 * disposes the visualizer and the parameter proxies.
 */
namespace Connecter.ViewModels.PreviewsPanel.InteractiveTab
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Connecter.Components.ModelsVisualizer;
    using Connecter.Input;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Services;
    using Connecter.UI;
    using sybelio;
    using sybelio.Diagnostics;
    using sybelio.Presentation.WPF.Commands;

    internal class InteractiveViewportViewModel : BaseViewModel, IPreviewsPanelInputHandlingViewModel, IInputEventProcessor
    {
        /// <summary>
        /// ProcessInputEvent splits each mouse-wheel event into this many slices before queueing
        /// them.
        /// </summary>
        private const int MouseWheelSlicesCount = 6;
        private readonly IModelVisualizer mModelVisualizer;
        private readonly IDispatcherService mDispatcherService;
        private readonly IActivityHistoryPresenterService mActivityHistoryPresenterService;
        private readonly IModelsVisualizerPresenterService mModelsVisualizerPresenterService;
        private readonly InputEventHelper mEventHelper;
        /// <summary>
        /// Copied once in the constructor; the background task and dispatcher callbacks read
        /// IsCancellationRequested on this copy.
        /// </summary>
        private readonly CancellationToken mCancellation;
        private readonly CancellationTokenSource mCancellationTokenSource;
        private InteractivePreviewSession mSession;
        private bool mIsLoading;
        private BitmapSource mCurrentFrame;
        private IParameterSet mRenderingSettings;
        private bool mCanShowActivityHistory;
        internal IBaseItem Asset { get; private set; }
        internal ISceneState SceneState
        {
            get { return mModelVisualizer.SceneState; }
        }
        internal SceneNavigationState SceneNavigationState
        {
            get { return mModelVisualizer.NavigationState; }
        }
        public bool IsLoading
        {
            get { return mIsLoading; }
            protected set
            {
                if (mIsLoading == value) return;
                mIsLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }
        public BitmapSource CurrentFrame
        {
            get { return mCurrentFrame; }
            set 
            { 
                // There is no equality check, so every frame raises a notification, including the
                // null set on disposal.
                mCurrentFrame = value;
                OnPropertyChanged("CurrentFrame");
            }
        }
        public IParameterSet RenderingSettings
        {
            get { return mRenderingSettings; }
            private set
            {
                mRenderingSettings = value;
                OnPropertyChanged("RenderingSettings");
            }
        }
        public bool CanShowActivityHistory
        {
            get { return mCanShowActivityHistory; }
            private set
            {
                if (mCanShowActivityHistory == value) return;
                mCanShowActivityHistory = value;
                OnPropertyChanged("CanShowActivityHistory");
            }
        }
        public DelegateCommand ShowActivityHistoryCommand { get; private set; }
        /// <summary>
        /// The method is async void, so this catch is the only place a failure to fetch or show the
        /// history is observed; it is logged and not rethrown.
        /// </summary>
        private async void ShowActivityHistoryCommandAction()
        {
            try
            {
                var activities = await mModelVisualizer.ActivityHistory.GetHistoryAsync();
                mActivityHistoryPresenterService.Show("3D Viewer", activities);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while showing activity history");
            }
        }
        public DelegateCommand ResetCommand
        {
            get; private set;
        }
        public void ResetCommandAction()
        {
            mEventHelper.Invoke(() => mModelVisualizer.ResetNavigationState());
        }
        public DelegateCommand OpenFullSizeViewerCommand
        {
            get;
            private set;
        }
        private void OpenFullSizeViewerCommandAction()
        {
            mModelsVisualizerPresenterService.Visualize(Asset, SceneNavigationState, SceneState);
        }
        public InteractiveViewportViewModel(IBaseItem asset, IModelVisualizer modelVisualizer, IDispatcherService dispatcherService, IActivityHistoryPresenterService activityHistoryPresenterService, IModelsVisualizerPresenterService modelsVisualizerPresenterService)
        {
            Asset = asset;
            mModelVisualizer = modelVisualizer;
            mDispatcherService = dispatcherService;
            mActivityHistoryPresenterService = activityHistoryPresenterService;
            mModelsVisualizerPresenterService = modelsVisualizerPresenterService;
            mCancellationTokenSource = new CancellationTokenSource();
            mCancellation = mCancellationTokenSource.Token;
            mEventHelper = new InputEventHelper(mModelVisualizer);
            ResetCommand = new DelegateCommand(ResetCommandAction);
            OpenFullSizeViewerCommand = new DelegateCommand(OpenFullSizeViewerCommandAction);
            ShowActivityHistoryCommand = new DelegateCommand(ShowActivityHistoryCommandAction);
            // The activity history is offered only in debug builds, because nothing else sets this
            // flag; the command itself always exists.
            mCanShowActivityHistory = InternalFeaturesState.IsDebugBuild;
        }
        /// <summary>
        /// The returned task completes as soon as the scene is loaded and the session exists, not
        /// when the background task ends, which goes on running the visualizer afterwards.
        /// </summary>
        public Task<InteractiveViewportLoadSceneResult> LoadSceneAsync(Size size)
        {
            var completionSource = new TaskCompletionSource<InteractiveViewportLoadSceneResult>();
            IsLoading = true;
            // Passing the token means a viewport disposed before the task starts never runs the
            // body and ends up in the cancelled branch below.
            Task.Factory.StartNew(() =>
            {
                ParametersSetProxy sceneParamsProxy = null;
                ParametersSetProxy renderingParamsProxy = null;
                try
                {
                    mModelVisualizer.Initialize(size, mEventHelper, ModelVisualizerFrameGenerationMode.Stream);
                    mModelVisualizer.LoadScene(Asset.FilePath, LoadSceneOptions.None, null, mCancellation);
                    sceneParamsProxy = new ParametersSetProxy(mDispatcherService, mEventHelper, mModelVisualizer.RenderingSettings.SceneParameters);
                    mSession = new InteractivePreviewSession(Asset, sceneParamsProxy.Parameters);
                    // The result is set before rendering starts, so a later exception in this task
                    // leaves the result Successful, because the TrySetResult calls below then do
                    // nothing.
                    completionSource.SetResult(InteractiveViewportLoadSceneResult.Successful(mSession));
                    // The loading flag and rendering settings are applied on the dispatcher; the
                    // cancellation check skips building a proxy for a viewport already disposed.
                    mDispatcherService.SendWorkAsync(() =>
                    {
                        IsLoading = false;
                        if (!mCancellation.IsCancellationRequested)
                        {
                            renderingParamsProxy = new ParametersSetProxy(mDispatcherService, mEventHelper, mModelVisualizer.RenderingSettings.Parameters);
                            RenderingSettings = renderingParamsProxy.Parameters;
                        }
                    }, DispatcherPriority.Normal);
                    if (!mCancellation.IsCancellationRequested)
                    {
                        // Handlers are attached before Start and only for a live viewport, so the
                        // first frames reach SetFrame.
                        mModelVisualizer.LongRunningOperationStarted += OnMaterialVisualizerLongRunningOperationStartedEventHandler;
                        mModelVisualizer.LongRunningOperationFinished += OnMaterialVisualizerLongRunningOperationFinishedEventHandler;
                        mModelVisualizer.CurrentFrameChanged += OnModelVisualizerCurrentFrameChangedEventHandler;

                        mModelVisualizer.Start();

                        // ConsumeEvents runs on this background thread; the finally block runs
                        // only once it returns or throws.
                        mEventHelper.ConsumeEvents();
                    }
                }
                finally
                {
                    // The visualizer and the proxies are disposed on this thread however the task
                    // ends, so the visualizer's lifetime ends with this task.
                    mModelVisualizer.Dispose();
                    if (sceneParamsProxy != null) sceneParamsProxy.Dispose();
                    if (renderingParamsProxy != null) renderingParamsProxy.Dispose();
                }
            }, mCancellation, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                .ContinueOnDefaultContext()
                .OnError((ex) =>
                {
                    // Any exception becomes a Failed result through GetErrorMessage, and IsLoading
                    // is cleared here because the success path that clears it may never have run.
                    mDispatcherService.SendWorkAsync(() => { IsLoading = false; }, DispatcherPriority.Normal);
                    completionSource.TrySetResult(InteractiveViewportLoadSceneResult.Failed(GetErrorMessage(ex)));
                }).OnCanceled(() =>
                {
                    mDispatcherService.SendWorkAsync(() => { IsLoading = false; }, DispatcherPriority.Normal);
                    completionSource.TrySetResult(InteractiveViewportLoadSceneResult.Cancelled());
                });
            return completionSource.Task;
        }
        public bool ProcessInputEvent(InputEvent evnt)
        {
            if (evnt.Type == InputEventType.MouseWheel)
            {
                // One wheel event becomes six queued slices; for example, a single notch reaches
                // the visualizer as six smaller events.
                var usages = ((MouseWheelInputEvent)evnt).Split(MouseWheelSlicesCount);
                mEventHelper.AddRange(usages);
            }
            else
            {
                mEventHelper.Add(evnt);
            }
            // Every event is reported as handled, whatever its type.
            return true;
        }
        private void SetFrame(BitmapSource frame)
        {
            mDispatcherService.BeginInvoke(() =>
            {
                // Frames that run after disposal are dropped, so CurrentFrame stays null once
                // OnDispose has cleared it.
                if (!mCancellation.IsCancellationRequested)
                {
                    CurrentFrame = frame;
                }
            });
        }
        private string GetErrorMessage(Exception ex)
        {
            // Only UserException text reaches the user; every other exception yields the generic
            // message.
            if (ex is UserException) return ex.Message;
            return "Loading scene failed";
        }
        private void OnMaterialVisualizerLongRunningOperationStartedEventHandler(object sender, EventArgs e)
        {
            // Long visualizer operations toggle IsLoading through the dispatcher, and the tab
            // mirrors the flag through its PropertyChanged handler.
            mDispatcherService.QueueWorkAsync(() => { IsLoading = true; });
        }
        private void OnMaterialVisualizerLongRunningOperationFinishedEventHandler(object sender, EventArgs e)
        {
            mDispatcherService.QueueWorkAsync(() => { IsLoading = false; });
        }
        private void OnModelVisualizerCurrentFrameChangedEventHandler(object sender, SingleValueEventArgs<BitmapSource> e)
        {
            SetFrame(e.Value);
        }
        protected override void OnDispose()
        {
            base.OnDispose();
            // Handlers are detached first, so no further frames or loading notices are posted
            // while teardown proceeds.
            mModelVisualizer.LongRunningOperationStarted -= OnMaterialVisualizerLongRunningOperationStartedEventHandler;
            mModelVisualizer.LongRunningOperationFinished -= OnMaterialVisualizerLongRunningOperationFinishedEventHandler;
            mModelVisualizer.CurrentFrameChanged -= OnModelVisualizerCurrentFrameChangedEventHandler;
            // The background task's finally block, which disposes the visualizer, runs only after
            // ConsumeEvents on this helper returns.
            mEventHelper.Stop();
            mCancellationTokenSource.Cancel();
            mCancellationTokenSource.Dispose();
            // Cleared last, after cancellation, so a SetFrame callback still queued finds the
            // token cancelled and cannot restore a frame.
            CurrentFrame = null;
        }
    }
}
