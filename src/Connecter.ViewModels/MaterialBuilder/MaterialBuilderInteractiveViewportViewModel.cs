/*
 * Drives an interactive material preview viewport by starting a material visualizer either on a
 * dedicated long-running task or on the UI thread. Afterwards, user input and most scene changes
 * (material, workflow, textures, environment map, navigation) go through one input-event helper as
 * message objects, while geometry changes call the visualizer directly. Visualizer events arrive
 * on whatever thread raises them and are re-posted to the dispatcher to update IsLoading,
 * CurrentFrame and MaterialLoaded. LoadSceneAsync initializes the visualizer, starts the helper
 * consuming and builds the rendering-settings proxy. OnDispose cancels a shared token that both
 * the background load and pending frame updates check.
 */
using System;
using System.Collections.Generic;
using Size = System.Drawing.Size;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Connecter.Components.ModelsVisualizer;
using Connecter.Input;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using sybelio;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.MaterialBuilder
{
    class MaterialBuilderInteractiveViewportViewModel : DropHandlingViewModelBase,IInputEventProcessor
    {
        /// <summary>
        /// Each mouse wheel event is split into this many parts before queuing, so one wheel event
        /// becomes six queued events for the helper.
        /// </summary>
        private const int MouseWheelSlicesCount = 6;

        #region Private and Internal Fields and Properties
        /// <summary>
        /// Fixed in the constructor, this picks the helper type, the load path, the frame
        /// generation mode and whether OnDispose disposes the visualizer itself.
        /// </summary>
        private readonly bool mRunOnBackground;
        private readonly RenderingQuality mRenderingQuality;
        private readonly IDispatcherService mDispatcherService;
        private readonly IMaterilPreviewsInputEventHelper mEventHelper;
        /// <summary>
        /// Captured from the source at construction and canceled in OnDispose; the background load
        /// and queued frame updates check it.
        /// </summary>
        private readonly CancellationToken mCancellation;
        private readonly CancellationTokenSource mCancellationTokenSource;
        /// <summary>
        /// Created by LoadSceneAsync, so it is null before that and again after OnDispose.
        /// </summary>
        private ParametersSetProxy mParameterSetProxy;

        private bool mIsLoading;
        private BitmapSource mCurrentFrame;
        private IParameterSet mRenderingSettings;

        private IMaterialBuilderViewModelBase Parent { get; set; }
        internal IMaterialVisualizer MaterialVisualizer { get; private set; }
        internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }
        internal IDragDropDataObjectManager DragDropDataObjectManager { get; private set; }

        internal MaterialSource MaterialSource { get; private set; }

        internal bool IsSceneLoaded { get; private set; }

        /// <summary>
        /// PropertyChanged is raised only when the value really changes, so the repeated true/false
        /// posts from the visualizer handlers do not notify bindings needlessly.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return mIsLoading;
            }
            private set
            {
                if (mIsLoading == value)
                    return;

                mIsLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Unlike IsLoading, every assignment raises PropertyChanged, even when the same frame is
        /// set again.
        /// </summary>
        public BitmapSource CurrentFrame
        {
            get
            {
                return mCurrentFrame;
            }
            set
            {
                mCurrentFrame = value;
                OnPropertyChanged(nameof(CurrentFrame));
            }
        }

        /// <summary>
        /// After LoadSceneAsync this holds the proxy's parameters rather than the visualizer's own;
        /// before that it is null.
        /// </summary>
        public IParameterSet RenderingSettings
        {
            get
            {
                return mRenderingSettings;
            }
            private set
            {
                mRenderingSettings = value;
                OnPropertyChanged(nameof(RenderingSettings));
            }
        }
        #endregion

        #region Commands
        public DelegateCommand ResetCommand { get; private set; }
        /// <summary>
        /// The reset goes through the helper's Invoke instead of calling the visualizer directly,
        /// the same route that carries input events.
        /// </summary>
        public void ResetCommandAction()
        {
            mEventHelper.Invoke(() => MaterialVisualizer.ResetNavigationState());
        }

        public DelegateCommand OpenFullSizeViewerCommand { get; private set; }
        /// <summary>
        /// Hands the parent the stored material source and the navigation state read live from the
        /// visualizer.
        /// </summary>
        private void OpenFullSizeViewerCommandAction()
        {
            Parent.OpenFullSizeViewer(this.MaterialSource, this.MaterialVisualizer.NavigationState);
        }

        #endregion

        #region MaterialLoaded Event

        /// <summary>
        /// Raised on the dispatcher after the visualizer reports a finished material load, right
        /// after IsLoading is cleared.
        /// </summary>
        internal event SingleValueArgsEventHandler<LoadPbrMaterialFromSourceResult> MaterialLoaded;

        #endregion
        #region Constructor
        /// <summary>
        /// Nothing is loaded here; the helper is chosen by runOnBackground, with the background
        /// variant for the dedicated-task mode and the UI-thread variant otherwise.
        /// </summary>
        public MaterialBuilderInteractiveViewportViewModel(
            IMaterialBuilderViewModelBase parent,
            IPopupNotificationsQueue popupNotificationsQueue,
            IDragDropDataObjectManager dragDropDataObjectManager,
            IMaterialVisualizer materialVisualizer,
            IDispatcherService dispatcherService,
            bool runOnBackground,
            RenderingQuality renderingQuality,
            MaterialSource materialSource)
        {
            Parent = parent;
            PopupNotificationsQueue = popupNotificationsQueue;
            MaterialVisualizer = materialVisualizer;
            DragDropDataObjectManager = dragDropDataObjectManager;
            mDispatcherService = dispatcherService;
            mRunOnBackground = runOnBackground;
            mRenderingQuality = renderingQuality;

            ResetCommand = new DelegateCommand(ResetCommandAction);
            OpenFullSizeViewerCommand = new DelegateCommand(OpenFullSizeViewerCommandAction);

            mCancellationTokenSource = new CancellationTokenSource();
            mCancellation = mCancellationTokenSource.Token;
            MaterialSource = materialSource;

            if (mRunOnBackground)
            {
                mEventHelper = new MaterialPreviewInputEventOnBackgroundHelper(this);
            }
            else
            {
                mEventHelper = new MaterialPreviewInputEventOnUIThreadHelper(this);
            }
        }
        #endregion

        #region LoadSceneAsync
        /// <summary>
        /// Awaits the chosen load path, then wraps the visualizer's rendering parameters in a proxy
        /// built with the dispatcher and helper. In background mode the awaited task ends when
        /// initialization ends, with true or false, not when the event loop ends, and the proxy is
        /// built in either case.
        /// </summary>
        public async Task LoadSceneAsync(Size viewportSize)
        {
            if (mRunOnBackground)
            {
                await LoadSceneOnBackgroundAsync(viewportSize);
            }
            else
            {
                await LoadSceneOnUIThreadAsync(viewportSize);
            }

            this.mParameterSetProxy = new ParametersSetProxy(mDispatcherService, mEventHelper, this.MaterialVisualizer.RenderingSettings.Parameters);
            RenderingSettings = this.mParameterSetProxy.Parameters;
        }
        #endregion

        #region IInputEventProcessor implementation
        /// <summary>
        /// Wheel events are split and added as one range; any other event goes to
        /// AddAndWaitForConsumptionAsync, whose task is not awaited, so this returns at once. Every
        /// event type is reported as handled with true.
        /// </summary>
        public bool ProcessInputEvent(InputEvent evnt)
        {
            if (evnt.Type == InputEventType.MouseWheel)
            {
                var mouseEvent = (MouseWheelInputEvent)evnt;
                mEventHelper.AddRange(mouseEvent.Split(MouseWheelSlicesCount));
            }
            else
            { 
                mEventHelper.AddAndWaitForConsumptionAsync(evnt);
            }

            return true;
        }
        #endregion

        #region Load Methods
        /// <summary>
        /// Unlike the other scene changes, this calls the visualizer directly instead of queuing a
        /// message through the helper.
        /// </summary>
        internal void LoadGeometry(FilePath filePath)
        {
            MaterialVisualizer.ChangeGeometry(filePath);
        }
        #endregion

        #region Clear Methods

        /// <summary>
        /// Only the stored source is reset; nothing is sent to the visualizer.
        /// </summary>
        internal void ClearMaterialSource()
        {
            MaterialSource = MaterialSource.None;
        }

        #endregion

        #region Workflow Handling Methods

        #region Load Material
        /// <summary>
        /// Queues a LoadMaterialMessage and, once the helper reports it consumed, reads the result
        /// the consumer stored on the message. Because of ConfigureAwait(false), the code after the
        /// await, including the MaterialSource update, may run off the caller's context.
        /// </summary>
        internal async Task<LoadPbrMaterialFromSourceResult> LoadMaterialAsync(MaterialSource materialSource)
        {
            var loadMessage = new LoadMaterialMessage(materialSource, this.mRenderingQuality);
            await mEventHelper
                .AddAndWaitForConsumptionAsync(loadMessage)
                .ConfigureAwait(false);

            var result = loadMessage.LoadMaterialResult;
            // A failed load keeps the previous source. On success with ignored files, the stored
            // source drops those texture file names so it matches what the visualizer loaded.
            if (result.IsSuccessful)
            {
                MaterialSource = result.Warnings.HasIgnoredFiles()
                                 ? materialSource.WithoutTextureFiles(result.IgnoredFileNames)
                                 : materialSource;
            }

            return result;
        }
        #endregion
        #endregion

        #region Navigation Handling Methods

        /// <summary>
        /// Like the methods below, this wraps the request in a message and returns the helper's
        /// task for its consumption.
        /// </summary>
        internal Task SetSceneNavigationStateAsync(SceneNavigationState sceneNavigationState)
        {
            return mEventHelper.AddAndWaitForConsumptionAsync(new SetSceneNavigationStateMessage(sceneNavigationState));
        }
        #endregion

        internal Task ChangeWorkflowAsync(PbrWorkflowType workflowType)
        {
            // The view model's workflow enum is converted to the visualizer's own type before it
            // is sent.
            return mEventHelper.AddAndWaitForConsumptionAsync(new ChangeWorkflowMessage(workflowType.ToModelsVisualizerType()));
        }

        #region Rendering Settings Handling Methods

        #region Texture Slot Handling Methods

        #region Change Texture Source
        internal Task ChangeTextureAsync(IPbrTextureSlot slot, TextureSource textureSource)
        {
            return mEventHelper.AddAndWaitForConsumptionAsync(new ChangeTextureMessage(slot, textureSource));
        }
        #endregion

        #region Change Texture Status
        internal Task ChangeTextureStatusAsync(IPbrTextureSlot slot, bool isActive)
        {
            // Only the slot type goes into this message, while the other texture messages carry
            // the whole slot.
            return mEventHelper.AddAndWaitForConsumptionAsync(new ChangeTextureStatusMessage(slot.SlotType, isActive));
        }
        #endregion

        #region Change Texture InspectionMode
        internal Task ChangeTextureInspectionModeAsync(IPbrTextureSlot slot, bool inspectTexture)
        {
            return mEventHelper.AddAndWaitForConsumptionAsync(new ChangeTextureInspectionMode(slot, inspectTexture));
        }
        #endregion

        #region RemoveTexture
        internal Task RemoveTextureAsync(IPbrTextureSlot slot)
        {
            return mEventHelper.AddAndWaitForConsumptionAsync(new RemoveTexture(slot));
        }
        #endregion

        #endregion

        #region Environment Map Handling Methods
        #region ChangeEnvironmentMap
        internal Task ChangeEnvironmentMapAsync(FilePath filePath)
        {
            return mEventHelper.AddAndWaitForConsumptionAsync(new ChangeEnvironmentMap(filePath));
        }
        #endregion

        #endregion

        #endregion

        #region DragDrop Handling
        /// <summary>
        /// Both drop checks accept only data objects that the manager recognizes as coming from
        /// this application.
        /// </summary>
        protected override bool CanEnterDropMode(DataObject data)
        {
            return DragDropDataObjectManager.IsDataObjectFromThisApplication(data);
        }

        protected override bool CanCompleteDrop(DataObject data)
        {
            return DragDropDataObjectManager.IsDataObjectFromThisApplication(data);
        }

        protected override void CompleteDrop(DataObject data)
        {
            // The drop itself is carried out by a CompleteDropAction given this view model and the
            // data.
            var action = new CompleteDropAction(this, data);
            action.Execute();
        }

        #endregion

        #region Non-Specific Async
        #region Load Scene on a Background Thread
        /// <summary>
        /// Runs initialization and then the visualizer's event loop on a long-running task, and
        /// returns a separate task. That task completes with true as soon as Initialize returns,
        /// while the loop keeps running, and with false if the task faults or is canceled.
        /// TrySetResult is used on error because a fault after Initialize finds the result already
        /// set.
        /// </summary>
        private Task LoadSceneOnBackgroundAsync(Size viewportSize)
        {
            // Set before initialization starts, so it stays true even if the load then fails.
            this.IsSceneLoaded = true;
            // The completion source lets the returned task finish before the long-running task,
            // which does not end until ConsumeEvents returns.
            var completionSource = new TaskCompletionSource<bool>();
            IsLoading = true;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    this.MaterialVisualizer.Initialize(mEventHelper, viewportSize, LoadSceneOptions.None, ModelVisualizerFrameGenerationMode.OverwriteFrame);

                    // Completing here, before Start and ConsumeEvents, lets LoadSceneAsync
                    // continue while this task goes on to run the loop.
                    completionSource.SetResult(true);

                    // If the view model was disposed during initialization, hooking and starting
                    // are skipped, and the finally block still disposes the visualizer.
                    if (mCancellation.IsCancellationRequested)
                    {
                        return;
                    }

                    HookToModelVisualizerEvents();
                    this.MaterialVisualizer.Start();
                    mEventHelper.ConsumeEvents();
                }
                finally
                {
                    // In background mode the visualizer is disposed here whenever the task body
                    // exits, whether normally, early or by exception; OnDispose does not dispose
                    // it in this mode.
                    MaterialVisualizer.Dispose();
                }

            }, mCancellation, TaskCreationOptions.LongRunning, TaskScheduler.Default)
            .ContinueOnDefaultContext()
            .OnError(ex =>
            {
                completionSource.TrySetResult(false);
            })
            .OnCanceled(() =>
            {
                completionSource.SetResult(false);
            });

            // IsLoading is cleared on the captured context once initialization completes with
            // either result, not when the loop ends.
            completionSource.Task.CaptureContext()
            .WhenFinishes(() => IsLoading = false);

            return completionSource.Task;
        }
        #endregion

        #region Load Scene on a UI Thread
        /// <summary>
        /// The UI-thread variant awaits asynchronous initialization in Stream frame mode instead of
        /// OverwriteFrame, then hooks events, starts and consumes. There is no cancellation check
        /// and no IsLoading change, and an initialization exception reaches LoadSceneAsync's
        /// caller.
        /// </summary>
        private async Task LoadSceneOnUIThreadAsync(Size viewportSize)
        {
            this.IsSceneLoaded = true;
            await this.MaterialVisualizer.InitializeAsync(
                mEventHelper,
                viewportSize,
                LoadSceneOptions.None,
                ModelVisualizerFrameGenerationMode.Stream);

            HookToModelVisualizerEvents();

            this.MaterialVisualizer.Start();
            mEventHelper.ConsumeEvents();
        }
        #endregion

        /// <summary>
        /// Hooked only after initialization; UnhookFromMaterialVisualizerEvents removes the same
        /// six handlers.
        /// </summary>
        private void HookToModelVisualizerEvents()
        {
            this.MaterialVisualizer.TextureSourceChanged += onMaterialVisualizerTextureSourceChangedEventHandler;
            this.MaterialVisualizer.LoadingMaterial += OnMaterialVisualizerLoadingMaterialEventHander;
            this.MaterialVisualizer.LoadingMaterialFinished += OnMaterialVisualizerLoadingMaterialFinishedEventHandler;
            this.MaterialVisualizer.LongRunningOperationStarted += OnMaterialVisualizerLongRunningOperationStartedEventHandler;
            this.MaterialVisualizer.LongRunningOperationFinished += OnMaterialVisualizerLongRunningOperationFinishedEventHandler;

            this.MaterialVisualizer.CurrentFrameChanged += OnMaterialVisualizerCurrentFrameChangedEventHandler;
        }

        private void UnhookFromMaterialVisualizerEvents()
        {
            this.MaterialVisualizer.TextureSourceChanged -= onMaterialVisualizerTextureSourceChangedEventHandler;
            this.MaterialVisualizer.LoadingMaterial -= OnMaterialVisualizerLoadingMaterialEventHander;
            this.MaterialVisualizer.LoadingMaterialFinished -= OnMaterialVisualizerLoadingMaterialFinishedEventHandler;
            this.MaterialVisualizer.LongRunningOperationStarted -= OnMaterialVisualizerLongRunningOperationStartedEventHandler;
            this.MaterialVisualizer.LongRunningOperationFinished -= OnMaterialVisualizerLongRunningOperationFinishedEventHandler;
            this.MaterialVisualizer.CurrentFrameChanged -= OnMaterialVisualizerCurrentFrameChangedEventHandler;
        }


        /// <summary>
        /// The assignment is posted to the dispatcher, and the cancellation check runs when that
        /// posted work executes, so frames queued before OnDispose are dropped instead of being
        /// set.
        /// </summary>
        private void SetFrame(BitmapSource frame)
        {
            mDispatcherService.BeginInvoke(() =>
            {
                if(!mCancellation.IsCancellationRequested)
                    CurrentFrame = frame;
            });
        }

        /// <summary>
        /// Copying the delegate to a local means a handler removed between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        private void RaiseMaterialLoaded(SingleValueEventArgs<LoadPbrMaterialFromSourceResult> e)
        {
            var handler = MaterialLoaded;
            if (handler != null)
                handler(this, e);
        }
        #endregion

        #region ModelVisualizer Event Handler Methods

        #region OnLoadingMaterial
        /// <summary>
        /// Handlers post their IsLoading changes to the dispatcher because the property raises
        /// PropertyChanged. Material loads and other long-running operations share this one flag,
        /// so whichever finishes first clears it.
        /// </summary>
        private void OnMaterialVisualizerLoadingMaterialEventHander(object sender, EventArgs e)
        {
            mDispatcherService.QueueWorkAsync(() => IsLoading = true);
        }
        #endregion

        #region OnReplaceMaterialSourceFinished
        /// <summary>
        /// IsLoading is cleared before MaterialLoaded is raised, both on the dispatcher, so
        /// subscribers already see loading as off.
        /// </summary>
        private void OnMaterialVisualizerLoadingMaterialFinishedEventHandler(object sender, SingleValueEventArgs<LoadPbrMaterialFromSourceResult> e)
        {
            mDispatcherService.QueueWorkAsync(() =>
            {
                IsLoading = false;
                RaiseMaterialLoaded(e);
            });
        }
        #endregion

        #region OnMaterialVisualizerLongRunningOperationStartedEventHandler
        private void OnMaterialVisualizerLongRunningOperationStartedEventHandler(object sender, EventArgs e)
        {
            mDispatcherService.QueueWorkAsync(() => IsLoading = true);
        }
        #endregion

        #region OnMaterialVisualizerRunningOperationFinishedEventHandler
        private void OnMaterialVisualizerLongRunningOperationFinishedEventHandler(object sender, EventArgs e)
        {
            mDispatcherService.QueueWorkAsync(() => IsLoading = false);
        }
        #endregion


        #region OnTextureSourceChanged
        private void onMaterialVisualizerTextureSourceChangedEventHandler(object sender,
            SingleValueEventArgs<IPbrTextureSlot> e)
        {
        }
        #endregion

        #region OnCurrentFrameChanged
        private void OnMaterialVisualizerCurrentFrameChangedEventHandler(object sender, SingleValueEventArgs<BitmapSource> e)
        {
            SetFrame(e.Value);
        }
        #endregion
        #endregion

        #region DisposeValidAfterCanceled
        /// <summary>
        /// The visualizer is disposed here only in UI-thread mode, since the background task
        /// disposes its own. Handlers are then unhooked, the helper stopped, and the token canceled
        /// so pending SetFrame work and a background load still initializing back out. The proxy is
        /// disposed and nulled so a repeated call skips it.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            if (!mRunOnBackground)
            {
                MaterialVisualizer.Dispose();
            }

            UnhookFromMaterialVisualizerEvents();
            mEventHelper.Stop();

            mCancellationTokenSource.Cancel();
            mCancellationTokenSource.Dispose();
            if (mParameterSetProxy != null)
            {
                mParameterSetProxy.Dispose();
                mParameterSetProxy = null;
            }
        }
        #endregion
    }
}
