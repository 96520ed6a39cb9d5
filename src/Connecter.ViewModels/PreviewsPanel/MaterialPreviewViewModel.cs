/*
 * Runs a material preview on its own long-running worker thread. That thread initializes the
 * visualizer in on-demand frame mode, subscribes to frame changes and starts it, then blocks while
 * draining one shared queue of input events and texture or workflow commands, applying each to the
 * visualizer in arrival order. UI-side calls only enqueue, and rendered frames come back through
 * the frame event and are passed to the dispatcher to update LargeImage. Disposal unsubscribes,
 * completes the queue so the drain loop ends and the visualizer is disposed on the worker, and
 * cancels the token so queued frame updates are dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Components.ModelsVisualizer;
using Connecter.Input;
using Connecter.IO;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class MaterialPreviewViewModel : BaseViewModel, IPreviewsPanelInputHandlingViewModel, IInputEventProcessor
    {
        /// <summary>
        /// Number of pieces each mouse-wheel event is split into by Split before queueing.
        /// </summary>
        const int MouseWheelSlicesCount = 6;

        readonly IDispatcherService mDispatcherService;
        readonly MaterialPreviewInputEventHelper mEventHelper;
        readonly CancellationToken mCancellation;
        readonly CancellationTokenSource mCancellationTokenSource;

        bool mIsLoading;
        BitmapSource mLargeImage;

        public bool IsSceneLoaded { get; private set; }

        public bool IsLoading
        {
            get { return mIsLoading; }
            protected set
            {
                if (mIsLoading == value)
                {
                    return;
                }
                mIsLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public BitmapSource LargeImage
        {
            get { return mLargeImage; }
            set
            {
                mLargeImage = value;
                OnPropertyChanged(nameof(LargeImage));
            }
        }

        public IMaterialVisualizer MaterialVisualizer { get; private set; }

        public MaterialPreviewViewModel(IMaterialVisualizer materialVisualizer, IDispatcherService dispatcherService)
        {
            MaterialVisualizer = materialVisualizer;
            mDispatcherService = dispatcherService;
            mCancellationTokenSource = new CancellationTokenSource();
            mCancellation = mCancellationTokenSource.Token;
            mEventHelper = new MaterialPreviewInputEventHelper(MaterialVisualizer, mCancellation);
        }

        /// <summary>
        /// The returned task completes after Initialize returns, or through the error or
        /// cancellation handlers. It does not wait for the event loop, which keeps running until
        /// disposal.
        /// </summary>
        public Task LoadSceneAsync(Size size)
        {
            // Set at once, before any background work runs, so it marks that loading was requested
            // rather than finished.
            IsSceneLoaded = true;
            var completionSource = new TaskCompletionSource<bool>();
            // LongRunning because the delegate blocks on the queue for the preview's whole life.
            // Passing the token means the delegate never runs if disposal has already cancelled
            // it.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    MaterialVisualizer.Initialize(size, ModelVisualizerFrameGenerationMode.Demand);
                    // Signalled before the loop starts so awaiting callers resume as soon as the
                    // visualizer is ready.
                    completionSource.SetResult(true);
                    // Disposal may have happened during Initialize; then the loop is skipped and
                    // the finally disposes the visualizer.
                    if (!mCancellation.IsCancellationRequested)
                    {
                        MaterialVisualizer.CurrentFrameChanged += OnModelVisualizerCurrentFrameChangedEventHandler;
                        MaterialVisualizer.Start();
                        // Blocks until Stop completes the queue and all queued items have been
                        // handled.
                        mEventHelper.ConsumeEvents();
                    }
                }
                finally
                {
                    // Runs on the worker whether Initialize or the loop threw or ended normally.
                    MaterialVisualizer.Dispose();
                }
            }, mCancellation, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                .ContinueOnDefaultContext()
                .OnError(ex =>
                {
                    // TrySetResult because the result may already be set when the failure came
                    // after Initialize. Callers then see completion, not a fault.
                    completionSource.TrySetResult(true);
                })
                .OnCanceled(() =>
                {
                    completionSource.SetResult(true);
                });
            return completionSource.Task;
        }

        public void ProcessInputEvent(InputEvent evnt)
        {
            if (evnt.Type == InputEventType.MouseWheel)
            {
                mEventHelper.AddRange((evnt as MouseWheelInputEvent).Split(MouseWheelSlicesCount));
            }
            else
            {
                mEventHelper.Add(evnt);
            }
        }

        /// <summary>
        /// Commands share the input queue, so they are applied on the visualizer thread in order
        /// with input events.
        /// </summary>
        internal void ChangeWorkflow(PbrWorkflowType workflowType)
        {
            mEventHelper.Add(new ChangeWorkflowCommand(workflowType));
        }

        internal void ChangeTexture(IPbrMaterialSlot slot, FilePath filePath)
        {
            mEventHelper.Add(new ChangeTextureCommand(slot, filePath));
        }

        void SetFrame(BitmapSource frame)
        {
            // Frames arrive on the visualizer thread. The cancellation check runs inside the
            // callback because disposal can happen after the frame is queued.
            mDispatcherService.BeginInvoke(() =>
            {
                if (!mCancellation.IsCancellationRequested)
                {
                    LargeImage = frame;
                }
            });
        }

        /// <summary>
        /// Unsubscribing first stops new frames. Stop ends the drain loop. Cancel makes any
        /// already-queued SetFrame callbacks skip the assignment.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            MaterialVisualizer.CurrentFrameChanged -= OnModelVisualizerCurrentFrameChangedEventHandler;
            mEventHelper.Stop();
            mCancellationTokenSource.Cancel();
            mCancellationTokenSource.Dispose();
        }

        void OnModelVisualizerCurrentFrameChangedEventHandler(object sender, sybelio.SingleValueEventArgs<BitmapSource> e)
        {
            SetFrame(e.Value);
        }
    }

    internal class ChangeWorkflowCommand
    {
        public PbrWorkflowType WorkflowType { get; private set; }

        public ChangeWorkflowCommand(PbrWorkflowType workflowType)
        {
            WorkflowType = workflowType;
        }
    }

    internal class ChangeTextureCommand
    {
        public IPbrMaterialSlot Slot { get; private set; }

        public FilePath FilePath { get; private set; }

        public ChangeTextureCommand(IPbrMaterialSlot slot, FilePath filePath)
        {
            Slot = slot;
            FilePath = filePath;
        }
    }

    /// <summary>
    /// Funnels objects from any thread into the single consuming loop. Adding after Stop throws
    /// InvalidOperationException, as BlockingCollection does after CompleteAdding.
    /// </summary>
    internal class MaterialPreviewInputEventHelper
    {
        readonly IMaterialVisualizer mMaterialVisualizer;
        readonly CancellationToken mCancellation;
        readonly BlockingCollection<object> mEventsQueue;

        public MaterialPreviewInputEventHelper(IMaterialVisualizer eventHandler, CancellationToken cancellation)
        {
            mMaterialVisualizer = eventHandler;
            mCancellation = cancellation;
            mEventsQueue = new BlockingCollection<object>();
        }

        public void Add(object evnt)
        {
            mEventsQueue.Add(evnt);
        }

        public void AddRange(IEnumerable<object> evnts)
        {
            foreach (var evnt in evnts)
            {
                mEventsQueue.Add(evnt);
            }
        }
        
        public void ConsumeEvents()
        {
            // Waits while the queue is empty and ends only after CompleteAdding, once the
            // remaining items are drained.
            foreach (var evnt in mEventsQueue.GetConsumingEnumerable())
            {
                // Objects of any other type are dequeued and ignored.
                if (evnt is InputEvent)
                {
                    (evnt as InputEvent).Dispatch(mMaterialVisualizer);
                }
                else if (evnt is ChangeTextureCommand)
                {
                    var textureData = evnt as ChangeTextureCommand;
                    // Only the slot's type is passed on, together with the file path.
                    mMaterialVisualizer.ChangeTexture(textureData.Slot.SlotType, textureData.FilePath);
                }
                else if (evnt is ChangeWorkflowCommand)
                {
                    mMaterialVisualizer.ChangeWorkflowType((evnt as ChangeWorkflowCommand).WorkflowType);
                }
            }
        }

        public void Stop()
        {
            mEventsQueue.CompleteAdding();
        }
    }
}
