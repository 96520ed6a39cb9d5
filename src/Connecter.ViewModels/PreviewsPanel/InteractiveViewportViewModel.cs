/*
 * Drives an interactive preview of one asset. LoadSceneAsync runs on a background task that sets
 * up the visualizer for CPU bitmaps, loads the asset's file, then subscribes to frame changes,
 * starts rendering and hands control to the event helper's ConsumeEvents. The visualizer is
 * disposed when that work returns or throws. ProcessInputEvent queues view input on the same
 * helper, and each rendered frame is posted to the dispatcher as CurrentFrame. OnDispose cancels
 * the token shared by the load, the post-load check and the frame posts.
 */
using sybelio;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Components.ModelsVisualizer;
using Connecter.Input;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.ViewModels.PreviewsPanel
{
	internal class InteractiveViewportViewModel : BaseViewModel, IPreviewsPanelInputHandlingViewModel, IInputEventProcessor
	{
		/// <summary>
		/// Each mouse wheel event is split into this many smaller events before queuing, so one
		/// wheel event becomes six queued events.
		/// </summary>
		private const int MouseWheelSlicesCount = 6;

		private readonly IBaseItem mAsset;

		private readonly IModelVisualizer mModelVisualizer;

		private readonly IDispatcherService mDispatcherService;

		private readonly InputEventHelper mEventHelper;

		/// <summary>
		/// Token is cached from the source so the background task and queued dispatcher work can
		/// check cancellation after OnDispose has cancelled and disposed the source.
		/// </summary>
		private readonly CancellationToken mCancellation;
		
		private readonly CancellationTokenSource mCancellationTokenSource;

		private bool mIsLoading;

		private BitmapSource mCurrentFrame;

		/// <summary>
		/// True from the start of LoadSceneAsync until the dispatcher clears it after a successful
		/// load, a fault or a cancellation.
		/// </summary>
		public bool IsLoading
		{
			get
			{
				return mIsLoading;
			}
			protected set
			{
				if (mIsLoading == value)
				{
					return;
				}
				mIsLoading = value;
				OnPropertyChanged("IsLoading");
			}
		}

		public BitmapSource CurrentFrame
		{
			get
			{
				return mCurrentFrame;
			}
			set
			{
				mCurrentFrame = value;
				OnPropertyChanged("CurrentFrame");
			}
		}

		public InteractiveViewportViewModel(IBaseItem asset, IModelVisualizer modelVisualizer, IDispatcherService dispatcherService)
		{
			mAsset = asset;
			mModelVisualizer = modelVisualizer;
			mDispatcherService = dispatcherService;
			mCancellationTokenSource = new CancellationTokenSource();
			mCancellation = mCancellationTokenSource.Token;
			mEventHelper = new InputEventHelper(mModelVisualizer);
		}

		/// <summary>
		/// The returned task gets true as soon as LoadScene returns, before rendering starts, false
		/// if the background task faults, and true if the task is cancelled.
		/// </summary>
		public Task<bool> LoadSceneAsync(Size size)
		{
			TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();
			IsLoading = true;
			// LongRunning is used because the delegate goes on past loading into rendering and
			// input consumption rather than finishing quickly.
			Task.Factory.StartNew(delegate
			{
				try
				{
					mModelVisualizer.Initialize(size, ModelVisualizerFrameGenerationMode.CpuBitmap);
					mModelVisualizer.LoadScene(mAsset.FilePath, ModelVisualizerMode.InteractiveViewport, mCancellation);
					// Result is set before IsLoading is cleared and rendering starts, so awaiting
					// callers resume once the scene is loaded.
					completionSource.SetResult(result: true);
					mDispatcherService.SendWorkAsync(delegate
					{
						IsLoading = false;
					});
					// If disposal cancelled the token during LoadScene, rendering is never started
					// and the finally block just disposes the visualizer.
					if (!mCancellation.IsCancellationRequested)
					{
						mModelVisualizer.CurrentFrameChanged += OnModelVisualizerCurrentFrameChangedEventHandler;
						mModelVisualizer.Start();
						mEventHelper.ConsumeEvents();
					}
				}
				finally
				{
					mModelVisualizer.Dispose();
				}
			}, mCancellation, TaskCreationOptions.LongRunning, TaskScheduler.Default).ContinueOnDefaultContext().OnError(delegate
			{
				// On a fault, loading is cleared on the dispatcher and the caller receives false.
				mDispatcherService.SendWorkAsync(delegate
				{
					IsLoading = false;
				});
				completionSource.SetResult(result: false);
			})
				.OnCanceled(delegate
				{
					// A cancelled task, for example one cancelled before its delegate ran, still
					// reports true.
					mDispatcherService.SendWorkAsync(delegate
					{
						IsLoading = false;
					});
					completionSource.SetResult(result: true);
				});
			return completionSource.Task;
		}

		public void ProcessInputEvent(InputEvent evnt)
		{
			if (evnt.Type == InputEventType.MouseWheel)
			{
				var wheelEvnt = (MouseWheelInputEvent)evnt;
				mEventHelper.AddRange(wheelEvnt.Split(MouseWheelSlicesCount));
			}
			else
			{
				mEventHelper.Add(evnt);
			}
		}

		private void SetFrame(BitmapSource frame)
		{
			// The cancellation check sits inside the posted delegate because a frame queued before
			// disposal may only run after it and must then be dropped.
			mDispatcherService.BeginInvoke(delegate
			{
				if (!mCancellation.IsCancellationRequested)
				{
					CurrentFrame = frame;
				}
			});
		}

		/// <summary>
		/// Unsubscribing first stops new frames, and cancelling before the source is disposed lets
		/// pending frame posts see cancellation. Clearing CurrentFrame releases the last bitmap
		/// from the view.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();
			mModelVisualizer.CurrentFrameChanged -= OnModelVisualizerCurrentFrameChangedEventHandler;
			mEventHelper.Stop();
			mCancellationTokenSource.Cancel();
			mCancellationTokenSource.Dispose();
			CurrentFrame = null;
		}

		private void OnModelVisualizerCurrentFrameChangedEventHandler(object sender, SingleValueEventArgs<BitmapSource> e)
		{
			SetFrame(e.Value);
		}
	}
}
