/*
 * Drives an interactive model preview window: it loads a file from a feedback tool context into a
 * model visualizer, exposes the rendered frame and state flags to the view, and forwards keyboard
 * and mouse input to the visualizer. Initialize() sets up the visualizer at the default viewport
 * size, and the three-argument Initialize sets the context and loads the file through
 * LoadCoreAsync. After EnableFeedback, changes to the feedback contexts view model's current
 * context are handled in pairs: the live entity view is saved before the change, and the new
 * context is applied afterwards. Scene loads, context previews from GetContextPreviewRequest and
 * state updates all take mGeneratePreviewsLock so they never drive the shared visualizer at the
 * same time. Disposal cancels any load, detaches handlers and disposes the visualizer.
 */
namespace Connecter.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Input;
	using System.Windows.Media.Imaging;

	using sybelio;
	using sybelio.Diagnostics;
	using sybelio.IO;
	using sybelio.Presentation.WPF.Commands;

	using Connecter.Components.Feedback;
	using Connecter.Components.InterUserMessaging;
	using Connecter.Components.ModelsVisualizer;
	using Connecter.Composition;
	using Connecter.IO;
	using Connecter.Input;
	using Connecter.Model;
	using Connecter.Services;
	using Connecter.Threading;
	using Connecter.ViewModels.Items;

	/// <summary>
	/// NonShared makes MEF create a fresh instance for every import, so each window owns its own
	/// visualizer and load state.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[ExportViewModel("ModelsVisualizerViewModel")]
	internal class ModelsVisualizerViewModel : WindowAwareViewModelBase, IModelsVisualizerViewModel
	{
		/// <summary>
		/// Passed unchanged to every LoadSceneAsync call.
		/// </summary>
		private const LoadSceneOptions LoadOptions = LoadSceneOptions.None;

		/// <summary>
		/// Shared by LoadCoreAsync, SetLastKnownEntityStatesAsync, UpdateAsync and every
		/// GetContextPreviewRequest; each holder releases it by disposing the handle returned from
		/// AcquireLockAsync.
		/// </summary>
		private readonly AsyncLock mGeneratePreviewsLock = new AsyncLock();

		private readonly IFileSystem mFileSystem;
		private readonly IItemTypeSystem mItemTypeSystem;
		private readonly IItemPreviewsManager mItemPreviewsManager;
		private readonly ISettingsManager mSettingsManager;
		private readonly IDispatcherService mDispatcherService;
		private readonly IMessageDialog mMessageDialog;
		private readonly IFeedbackToolsSuite mFeedbackToolsSuite;
		private readonly IModelVisualizerFactory mModelVisualizerFactory;
		private readonly IModelVisualizerSettingsProvider mSettingsProvider;

		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

		/// <summary>
		/// Created once in the constructor and disposed by UnloadCurrentScene; it is never
		/// recreated.
		/// </summary>
		private IModelVisualizer mModelVisualizer;
		/// <summary>
		/// Supplied by EnableFeedback and invoked when this window hands over to another feedback
		/// tool, so it must be set before ProcessCurrentContext can reach a switch.
		/// </summary>
		private Func<FeedbackState> mGetFeedbackStateAction;

		/// <summary>
		/// Together with the next field, the entity view to return to: captured after each load and
		/// whenever an Entity context stops being current, restored when an Entity context becomes
		/// current, and passed to Stop on unload.
		/// </summary>
		private DataSet mLastKnownEntityRenderingParameters;
		private SceneNavigationState mLastKnownEntityNavigationState;

		/// <summary>
		/// Null until EnableFeedback runs; the methods that can run without feedback null-check it.
		/// </summary>
		private FeedbackContextsMainViewModel mFeedbackContextsMainViewModel;

		/// <summary>
		/// Token source of the most recent load; UnloadCurrentScene cancels, disposes and clears
		/// it.
		/// </summary>
		private CancellationTokenSource mSceneLoadCTS;

		/// <summary>
		/// Records held keys so OnWindowActivated can release keys whose key-up went to another
		/// window.
		/// </summary>
		private readonly KeyboardInputState mKeyboardInputState = new KeyboardInputState();

		private FeedbackSupportingToolContext mContext;
		private int mViewportWidth;
		private int mViewportHeight;
		private bool mShowNavigationInfoPanel;

		private System.Windows.Media.ImageSource mCurrentFrame;
		private bool mIsModelLoading;
		private bool mIsLoading;
		private double mFeedbackZoom;
		private bool mShowZoomPercentage;
		private int mFeedbackZoomPercentage;
		private bool mIsModelLoaded;
		private bool mShowNotification;
		private string mNotificationText;
		private bool mCanPlayAnimation;
		private bool mIsPlayingAnimation;
		private bool mCanSnapPreview;
		private bool mIsInFeedbackMode;
		private bool mCanDrawMarkups;

		[ImportingConstructor]
		public ModelsVisualizerViewModel(
			IFileSystem fileSystem,
			IItemTypeSystem itemTypeSystem,
			ISettingsManager settingsManager,
			IDispatcherService dispatcherService,
			IItemPreviewsManager itemPreviewsManager,
			IModelVisualizerSettingsProvider settingsProvider,
			IModelVisualizerFactory modelVisualizerFactory,
			IMessageDialog messageDialog,
			IFeedbackToolsSuite feedbackToolsSuite,
			IPopupNotificationsQueue popupNotificationsQueue) {

			mFileSystem = fileSystem;
			mItemTypeSystem = itemTypeSystem;
			mSettingsManager = settingsManager;
			mDispatcherService = dispatcherService;
			mSettingsProvider = settingsProvider;
			mItemPreviewsManager = itemPreviewsManager;
			mMessageDialog = messageDialog;
			mFeedbackToolsSuite = feedbackToolsSuite;
			mModelVisualizerFactory = modelVisualizerFactory;
			mPopupNotificationsQueue = popupNotificationsQueue;

			// The visualizer exists from construction on; each handler attached below is detached
			// again in UnloadCurrentScene.
			mModelVisualizer = mModelVisualizerFactory.Create();
			ItemInfoViewModel = new ItemInfoViewModel();

			FriendlyStateViewModel = new FriendlyStateViewModel();

			mResetViewCommand = new DelegateCommand(ResetViewAction);
			mSnapFilePreviewCommand = new DelegateCommand(SnapFilePreviewAction);
			PlayAnimationCommand = new DelegateCommand(PlayAnimationCommandAction);
			StopAnimationCommand = new DelegateCommand(StopAnimationCommandAction);

			// The panel stays visible until Initialize() replaces this with the stored setting.
			mShowNavigationInfoPanel = true;

			mModelVisualizer.CurrentFrameChanged += OnCurrentFrameChangedEventHandler;
			mModelVisualizer.ShowNotification += OnModelVisualizerShowNotificationEventHandler;
			mModelVisualizer.HideNotification += OnModelVisualizerHideNotificationEventHandler;
			mModelVisualizer.LongRunningOperationStarted += OnModelVisualizerLongRunningOperationStartedEventHandler;
			mModelVisualizer.LongRunningOperationFinished += OnModelVisualizerLongRunningOperationFinishedEventHandler;

			mCloseNavigationInfoPanelCommand = new DelegateCommand(
				CloseNavigationInfoPanelAction,
				CanCloseNavigationInfoPanel);

			// Starts at the same default size that Initialize() passes to the visualizer.
			mViewportWidth = DefaultModelRenderingSettings.ViewportSize.Width;
			mViewportHeight = DefaultModelRenderingSettings.ViewportSize.Height;
		}

		/// <summary>
		/// Every assignment, including null, runs OnContextChanged to refresh the info panel and
		/// CanSnapPreview.
		/// </summary>
		private FeedbackSupportingToolContext Context
		{
			get { return mContext; }
			set
			{
				mContext = value;

				OnContextChanged();
			}
		}

		private void OnContextChanged()
		{
			// Cleared first so a null context leaves snapping disabled.
			CanSnapPreview = false;

			if (Context == null)
				return;

			switch (Context.Type)
			{
				case FeedbackSupportingToolContextType.Item:
					ItemInfoViewModel.ShowInfo(mItemTypeSystem, Context.Item);
					break;
				case FeedbackSupportingToolContextType.File:
					ItemInfoViewModel.ShowInfo(mItemTypeSystem, Context.FilePath.FileName);
					break;
				case FeedbackSupportingToolContextType.ItemVersion:
					ItemInfoViewModel.ShowInfo(mItemTypeSystem, Context.FilePath.FileName);
					break;
			}

			// Only item contexts can snap, because SnapFilePreviewAction attaches the image to
			// Context.Item.
			CanSnapPreview = Context.IsItem;
		}

		public int ViewportWidth
		{
			get { return mViewportWidth; }
			set
			{
				if (mViewportWidth == value)
					return;

				mViewportWidth = value;
				OnPropertyChanged("ViewportWidth");
			}
		}

		public int ViewportHeight
		{
			get { return mViewportHeight; }
			set
			{
				if (mViewportHeight == value)
					return;

				mViewportHeight = value;
				OnPropertyChanged("ViewportHeight");
			}
		}

		public bool ShowNavigationInfoPanel
		{
			get { return mShowNavigationInfoPanel; }
			set
			{
				if (mShowNavigationInfoPanel == value)
					return;

				mShowNavigationInfoPanel = value;
				OnPropertyChanged("ShowNavigationInfoPanel");
			}
		}

		public bool IsMouseOverViewport { get; set; }

		public System.Windows.Media.ImageSource CurrentFrame
		{
			get { return mCurrentFrame; }
			private set
			{
				// Equals on the same ImageSource instance suppresses the notification; frame
				// updates from the visualizer are announced separately by
				// OnCurrentFrameChangedEventHandler.
				if (Equals(mCurrentFrame, value))
					return;

				mCurrentFrame = value;
				OnPropertyChanged("CurrentFrame");
			}
		}

		public ItemInfoViewModel ItemInfoViewModel { get; private set; }

		/// <summary>
		/// True only while LoadCoreAsync awaits the scene; IsLoading separately follows the
		/// visualizer's long-running operation events.
		/// </summary>
		public bool IsModelLoading
		{
			get { return mIsModelLoading; }
			set
			{
				if (Equals(mIsModelLoading, value))
					return;

				mIsModelLoading = value;
				OnPropertyChanged("IsModelLoading");
			}
		}

		/// <summary>
		/// Holds the preview lock for the whole load, so preview requests and context updates
		/// queued meanwhile run only after the scene is loaded, started and its entity view saved.
		/// A cancelled load ends silently; any other failure is logged and, unless cancellation was
		/// also requested, replaced by a friendly message shown with the file type's icon.
		/// </summary>
		private async Task LoadCoreAsync(
			FilePath filePath,
			SceneNavigationState navigationState,
			ISceneState sceneState)
		{
			using (await mGeneratePreviewsLock.AcquireLockAsync()) {
				// UnloadCurrentScene cancels the load through this field, which is why the token
				// is taken from it rather than created locally.
				mSceneLoadCTS = new CancellationTokenSource();
				var cancellation = mSceneLoadCTS.Token;

				// Clears the frame so the view does not keep showing the previous model during the
				// load.
				CurrentFrame = null;

				IsModelLoading = true;
				try {
					var result = await mModelVisualizer.LoadSceneAsync(filePath, LoadOptions, sceneState, cancellation);

					IsModelLoaded = true;

					IsModelLoading = false;
					mCurrentFrame = mModelVisualizer.CurrentFrame;
					CanPlayAnimation = mModelVisualizer.CanPlayAnimation;

					// Start runs before the stored navigation state is applied, and the snapshot
					// below is taken after it, so the saved entity view includes the restored
					// navigation.
					mModelVisualizer.Start();

					if (navigationState != null)
						mModelVisualizer.SetNavigationState(navigationState);

					SaveLastKnownEntityStates();

					// A non-Entity context selected during the load could not be applied then, so
					// it is applied now that the scene exists.
					if (mFeedbackContextsMainViewModel != null &&
					    mFeedbackContextsMainViewModel.CurrentContext != null &&
					    mFeedbackContextsMainViewModel.CurrentContext.FeedbackContext.Type
					    != FeedbackContextType.Entity) {
						ProcessCurrentContext();
					}

					// All warnings are joined into one popup by BuildWarningNotification.
					if (result.Warnings.Any())
						mPopupNotificationsQueue.PushWarnNotification(BuildWarningNotification(result.Warnings));
				}
				catch (OperationCanceledException) {}
				catch (Exception ex) {
					// The log call runs on a thread-pool task and is not awaited.
					Task.Run(() => Log.Error(ex, "Error while trying to Load {0}", filePath));

					IsModelLoading = false;

					// A failure seen after cancellation belongs to a load being torn down, so no
					// message is shown.
					if ((cancellation.IsCancellationRequested))
						return;


					// The message is the base apology line, plus one extra line for IOException or
					// the exception text for UserException; other exceptions add nothing.
					var sb = new StringBuilder("Sorry... Connecter was unable to open this file :(");
					if (ex is System.IO.IOException) {
						sb.AppendLine();
						sb.Append("Asset content is missing or not accessible!");
					}
					else if (ex is UserException) {
						sb.AppendLine();
						sb.Append(ex.Message);
					}
					FriendlyStateViewModel.Show(mItemTypeSystem.GetItemType(filePath).IconID, sb.ToString());
				}
				finally {
					// Runs on every path, including the silent cancellation branch.
					IsModelLoading = false;
				}
			}
		}

		/// <summary>
		/// Cancels a pending load, detaches every visualizer handler, optionally stops the
		/// visualizer on the saved entity view, then disposes it; Stop must come before Dispose
		/// because it uses the live visualizer.
		/// </summary>
		private void UnloadCurrentScene()
		{
			if (mSceneLoadCTS != null) {
				mSceneLoadCTS.Cancel();
				mSceneLoadCTS.Dispose();
				mSceneLoadCTS = null;
			}

			// This handler is attached only by ProcessCurrentContext when a scene-state context
			// arrives before the scene is loaded.
			mModelVisualizer.SceneLoaded -= OnModelVisualizerSceneLoadedForCurrentContextChangeEventHandler;
			mModelVisualizer.CurrentFrameChanged -= OnCurrentFrameChangedEventHandler;
			mModelVisualizer.ShowNotification -= OnModelVisualizerShowNotificationEventHandler;
			mModelVisualizer.HideNotification -= OnModelVisualizerHideNotificationEventHandler;
			mModelVisualizer.LongRunningOperationStarted -= OnModelVisualizerLongRunningOperationStartedEventHandler;
			mModelVisualizer.LongRunningOperationFinished -= OnModelVisualizerLongRunningOperationFinishedEventHandler;

			// On leaving a scene-state context, the visualizer stops with the last entity view and
			// rendering settings. No context is current yet while the session is still loading.
			if (IsInFeedbackMode && mFeedbackContextsMainViewModel.CurrentContext != null &&
			    mFeedbackContextsMainViewModel.CurrentContext.FeedbackContext.Type != FeedbackContextType.Entity)
				mModelVisualizer.Stop(mLastKnownEntityNavigationState, mLastKnownEntityRenderingParameters);

			mModelVisualizer.Dispose();

			IsModelLoaded = false;
		}

		#region Visual Feedback Related

		public bool IsInFeedbackMode
		{
			get { return mIsInFeedbackMode; }
			set
			{
				if (mIsInFeedbackMode == value)
					return;

				mIsInFeedbackMode = value;
				OnPropertyChanged("IsInFeedbackMode");
			}
		}

		/// <summary>
		/// Sets Context first so the info panel reflects the target before loading starts; Item
		/// contexts load the item's own file, File and ItemVersion contexts load Context.FilePath.
		/// Being async void, the NotSupportedException for other types is raised on the
		/// synchronization context, not returned to the caller.
		/// </summary>
		public async void Initialize(
			FeedbackSupportingToolContext context,
			SceneNavigationState navigationState,
			ISceneState sceneState)
		{
			Context = context;

			switch (context.Type) {
				case FeedbackSupportingToolContextType.Item:
					await LoadCoreAsync(context.Item.FilePath, navigationState, sceneState);
					break;
				case FeedbackSupportingToolContextType.File:
				case FeedbackSupportingToolContextType.ItemVersion:
					await LoadCoreAsync(context.FilePath, navigationState, sceneState);
					break;
				default:
					throw new NotSupportedException("Feedback type not supported");
			}
		}

		/// <summary>
		/// Registers CreateContextFromSceneState and GetContextPreviewAsync with the contexts view
		/// model so it can create contexts from the live preview and request their thumbnails, then
		/// subscribes to its events and sets the markup state for the current context. The static
		/// path-processed subscription is removed in OnDispose.
		/// </summary>
		public void EnableFeedback(FeedbackContextsMainViewModel feedbackContextsMainViewModel, Func<FeedbackState> getFeedbackState)
		{
			IsInFeedbackMode = true;

			mGetFeedbackStateAction = getFeedbackState;
			mFeedbackContextsMainViewModel = feedbackContextsMainViewModel;
			mFeedbackContextsMainViewModel.EnableAddContextFromCurrentPreviewState(
				CreateContextFromSceneState,
				GetContextPreviewAsync);

			HookFromFeedbackContextsMainViewModelEvents();

			RefreshCanDrawMarkups();

			InterUserMessageService.ConnecterPathProcessed += OnConnecterPathProcessedEventHandler;
		}

		/// <summary>
		/// Returns null when the scene failed to load; otherwise an Entity context holding the
		/// current rendering parameters as a data set and the current navigation state.
		/// </summary>
		private IFeedbackContext CreateContextFromSceneState()
		{
			return mModelVisualizer.HasSceneLoadingFailed
				? null
				: SceneStateFeedbackContext.Entity(
					mModelVisualizer.RenderingSettings.Parameters.ToDataSet(false),
					mModelVisualizer.NavigationState);
		}

		/// <summary>
		/// Entity and SceneState contexts get a rendered thumbnail; any other type completes at
		/// once with null. The request starts before the task is returned, and the task ends when
		/// the preview is set, fails or is cancelled.
		/// </summary>
		private Task<BitmapSource> GetContextPreviewAsync(IFeedbackContext feedbackContext, CancellationToken cancellation)
		{
			Task<BitmapSource> task = null;

			switch (feedbackContext.Type) {
				case FeedbackContextType.Entity:
				case FeedbackContextType.SceneState:
					var request = new GetContextPreviewRequest(
						feedbackContext,
						mModelVisualizer,
						mGeneratePreviewsLock,
						cancellation);

					task = request.TaskCompletionSource.Task;
					request.Execute();
					break;
				default:
					task = Task.FromResult<BitmapSource>(null);
					break;
			}
			return task;
		}

		/// <summary>
		/// Entity contexts show the live model, so markups are off and FeedbackZoom is reset to 1;
		/// other types allow markups. With no current context nothing changes.
		/// </summary>
		private void RefreshCanDrawMarkups()
		{
			var context = mFeedbackContextsMainViewModel.CurrentContext;
			if (context == null)
				return;

			var feedbackContext = context.FeedbackContext;

			CanDrawMarkups = feedbackContext.Type != FeedbackContextType.Entity;

			if (!CanDrawMarkups)
				FeedbackZoom = 1;
		}

		/// <summary>
		/// Runs under the preview lock so restoring cannot interleave with a load or a preview
		/// render; each part is skipped when nothing was saved.
		/// </summary>
		private async Task SetLastKnownEntityStatesAsync()
		{
			using (await mGeneratePreviewsLock.AcquireLockAsync()) {
				if (mLastKnownEntityRenderingParameters != null)
					await mModelVisualizer.SetRenderingSettingAsync(mLastKnownEntityRenderingParameters);

				if (mLastKnownEntityNavigationState != null)
					mModelVisualizer.SetNavigationState(mLastKnownEntityNavigationState);
			}
		}

		/// <summary>
		/// Applies a scene-state context to the visualizer under the preview lock.
		/// </summary>
		private async Task UpdateAsync(SceneStateFeedbackContext sceneStateFeedbackContext)
		{
			using (await mGeneratePreviewsLock.AcquireLockAsync()) {
				await sceneStateFeedbackContext.UpdateAsync(mModelVisualizer);
			}
		}

		/// <summary>
		/// Called after each load and just before an Entity context stops being current.
		/// </summary>
		private void SaveLastKnownEntityStates()
		{
			mLastKnownEntityNavigationState = mModelVisualizer.NavigationState;
			mLastKnownEntityRenderingParameters =
				mModelVisualizer.RenderingSettings.Parameters.ToDataSet(false);
		}

		/// <summary>
		/// Entity: if the factory cannot visualize the target file's extension, closes this window
		/// and switches tool with the current feedback state; otherwise restores the saved entity
		/// view. SceneState: applied now if the scene is loaded, else deferred to SceneLoaded. Any
		/// other type closes and switches tool. The restore and update calls are not awaited, so
		/// this returns before they take the lock.
		/// </summary>
		private void ProcessCurrentContext()
		{
			RefreshCanDrawMarkups();

			if (mFeedbackContextsMainViewModel.CurrentContext != null) {
				var feedbackContext = mFeedbackContextsMainViewModel.CurrentContext.FeedbackContext;
				switch (feedbackContext.Type) {
					case FeedbackContextType.Entity:
						var filePath = feedbackContext.ContextSource.GetTargetFileName(Context.ToFeedbackTarget());
						if (!mModelVisualizerFactory.CanVisualize(filePath.Extension)) {
							CloseWindow();
							mFeedbackToolsSuite.SwitchTool(mGetFeedbackStateAction());
							return;
						}

						SetLastKnownEntityStatesAsync();

						break;
					case FeedbackContextType.SceneState:
						var sceneStateFeedbackContext = (SceneStateFeedbackContext)feedbackContext;
						if (!mModelVisualizer.IsSceneLoaded) {
							// The handler stays attached until UnloadCurrentScene removes it, and
							// applies whichever scene-state context is current when the load ends.
							mModelVisualizer.SceneLoaded += OnModelVisualizerSceneLoadedForCurrentContextChangeEventHandler;
							return;
						}

						UpdateAsync(sceneStateFeedbackContext);

						break;
					default:
						CloseWindow();
						mFeedbackToolsSuite.SwitchTool(mGetFeedbackStateAction());
						return;
				}
			}
		}

		/// <summary>
		/// For warnings "A" and "B" the result is the header line, then "A" and "B", each ending in
		/// a line break.
		/// </summary>
		private string BuildWarningNotification(IEnumerable<string> warnings)
		{
			var sb = new StringBuilder("Loading scene finished with warnings:");
			sb.AppendLine();

			foreach (var warning in warnings) {
				sb.AppendLine(warning);
			}

			return sb.ToString();
		}

		/// <summary>
		/// One-shot thumbnail job: waits for the shared lock, renders at ThumbnailSize, and waits
		/// for the scene to load first when needed. The lock stays held until
		/// TaskCompletionSource's task finishes, which also removes the load event handlers.
		/// </summary>
		class GetContextPreviewRequest
		{
			/// <summary>
			/// Every context thumbnail is rendered at 256 by 192.
			/// </summary>
			static readonly Size ThumbnailSize = new Size(256, 192);

			readonly IModelVisualizer mModelVisualizer;
			readonly IFeedbackContext mFeedbackContext;
			readonly CancellationToken mCancellation;
			readonly AsyncLock mGeneratePreviewsLock;

			/// <summary>
			/// Completed by Generate, GeneratePreview or the cancelled lock wait; the hook path
			/// leaves it open until a load event arrives.
			/// </summary>
			public readonly TaskCompletionSource<BitmapSource> TaskCompletionSource;

			public GetContextPreviewRequest(
				IFeedbackContext feedbackContext,
				IModelVisualizer modelVisualizer,
				AsyncLock generatePreviewsLock,
				CancellationToken cancellation)
			{
				mFeedbackContext = feedbackContext;
				mModelVisualizer = modelVisualizer;
				mGeneratePreviewsLock = generatePreviewsLock;
				mCancellation = cancellation;

				TaskCompletionSource = new TaskCompletionSource<BitmapSource>();
			}

			/// <summary>
			/// If waiting for the lock is cancelled, the result is cancelled. Otherwise the release
			/// is registered before Generate runs, so a result set synchronously inside Generate
			/// still unhooks events and releases the lock.
			/// </summary>
			public void Execute()
			{
				mGeneratePreviewsLock
					.AcquireLockAsync()
					.CaptureContext()
					.OnCanceled(() => TaskCompletionSource.SetCanceled())
					.WhenDone(lck =>
					{
						TaskCompletionSource.Task.CaptureContext().WhenFinishes(() =>
						{
							UnhookFromEvents();
							lck.Dispose();
						});

						Generate();
					});
			}

			private void Generate()
			{
				try {
					// Cancellation is checked once, before any work starts.
					mCancellation.ThrowIfCancellationRequested();

					if (mModelVisualizer.HasSceneLoadingFailed) {
						TaskCompletionSource.SetResult(null);
						return;
					}

					if (mModelVisualizer.IsSceneLoaded) {
						GeneratePreview();
						return;
					}

					// Neither loaded nor failed: the scene is still loading, so rendering waits
					// for the next load event.
					HookToEvents();
				}
				catch (OperationCanceledException) {
					TaskCompletionSource.SetCanceled();
				}
				catch (Exception ex) {
					TaskCompletionSource.SetException(ex);
				}
			}

			/// <summary>
			/// async void, so every exception, including cancellation, is routed into the task
			/// completion source instead of escaping.
			/// </summary>
			private async void GeneratePreview()
			{
				try {
					switch (mFeedbackContext.Type) {
						case FeedbackContextType.Entity:
							await GeneratePreviewForEntityAsync();
							break;
						case FeedbackContextType.SceneState:
							await GeneratePreviewForSceneStateContextAsync();
							break;
						default:
							TaskCompletionSource.SetResult(null);
							break;
					}
				}
				catch (OperationCanceledException) {
					TaskCompletionSource.SetCanceled();
				}
				catch (Exception ex) {
					TaskCompletionSource.SetException(ex);
				}
			}

			private async Task GeneratePreviewForEntityAsync()
			{
				// Entity previews pass no navigation state or rendering settings.
				var frame = await mModelVisualizer.GeneratePreviewAsync(ThumbnailSize, null, null);

				TaskCompletionSource.SetResult(frame);
			}

			private async Task GeneratePreviewForSceneStateContextAsync()
			{
				var context = (SceneStateFeedbackContext)mFeedbackContext;

				// Scene-state previews render with the context's own stored navigation state and
				// rendering settings.
				var frame = await mModelVisualizer.GeneratePreviewAsync(
					ThumbnailSize,
					context.SceneNavigationState,
					context.RenderingSettings);

				TaskCompletionSource.SetResult(frame);
			}

			private void HookToEvents()
			{
				// SceneLoaded and SceneLoadingFailed share one handler.
				mModelVisualizer.SceneLoaded += OnModelVisualizerSceneLoadingFinishedEventHandler;
				mModelVisualizer.SceneLoadingFailed += OnModelVisualizerSceneLoadingFinishedEventHandler;
			}

			private void UnhookFromEvents()
			{
				mModelVisualizer.SceneLoaded -= OnModelVisualizerSceneLoadingFinishedEventHandler;
				mModelVisualizer.SceneLoadingFailed -= OnModelVisualizerSceneLoadingFinishedEventHandler;
			}

			private void OnModelVisualizerSceneLoadingFinishedEventHandler(object sender, EventArgs e)
			{
				// Unhooking first means only the first load event triggers a render for this
				// request.
				UnhookFromEvents();

				GeneratePreview();
			}
		}

		public bool CanPlayAnimation
		{
			get { return mCanPlayAnimation; }
			set
			{
				if (mCanPlayAnimation == value)
					return;

				mCanPlayAnimation = value;
				OnPropertyChanged("CanPlayAnimation");
			}
		}

		public bool IsPlayingAnimation
		{
			get { return mIsPlayingAnimation; }
			set
			{
				if (mIsPlayingAnimation == value) 
					return;

				mIsPlayingAnimation = value;
				OnPropertyChanged("IsPlayingAnimation");
			}
		}

		public IModelRenderingSettings RenderingSettings
		{
			get { return mModelVisualizer.RenderingSettings; }
		}

		public bool CanSnapPreview
		{
			get { return mCanSnapPreview; }
			set
			{
				if (mCanSnapPreview == value)
					return;

				mCanSnapPreview = value;
				OnPropertyChanged("CanSnapPreview");
			}
		}

		public bool CanDrawMarkups
		{
			get { return mCanDrawMarkups; }
			set
			{
				if (mCanDrawMarkups == value)
					return;

				mCanDrawMarkups = value;
				OnPropertyChanged("CanDrawMarkups");
			}
		}

		/// <summary>
		/// Returns false if the scene failed to load and true in any non-Entity context. In an
		/// Entity context it asks the user; on Yes it first creates a context from the current
		/// preview state and returns true, on Cancel false.
		/// </summary>
		public async Task<bool> CanChangeMarkupTypeAsync()
		{
			if (mModelVisualizer.HasSceneLoadingFailed)
				return false;

			var isSceneStateContext =
				mFeedbackContextsMainViewModel != null &&
				mFeedbackContextsMainViewModel.CurrentContext != null &&
				mFeedbackContextsMainViewModel.CurrentContext.FeedbackContext.Type != FeedbackContextType.Entity;

			if (isSceneStateContext)
				return true;

			var res = await mMessageDialog.ShowInfoAsync(
				"To let you use the markups, Connecter will first create a new visual context\n" +
				"from the current state of the interactive preview.",
				"OK, Create Context",
				"Cancel");

			if (res == MessageDialogResult.Yes) {
				await mFeedbackContextsMainViewModel.AddContextFromCurrentPreviewStateAsync(true);
				return true;
			}

			return false;
		}

		#endregion

		#region View Data


		public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

		#endregion

		#region Commands

		readonly DelegateCommand mCloseNavigationInfoPanelCommand;
		public ICommand CloseNavigationInfoPanelCommand
		{
			get { return mCloseNavigationInfoPanelCommand; }
		}

		private void CloseNavigationInfoPanelAction()
		{
			ShowNavigationInfoPanel = false;

			// Persisted so the next Initialize() starts with the panel hidden.
			mSettingsProvider.ShowNavigationInfoPanel = ShowNavigationInfoPanel;
		}

		private bool CanCloseNavigationInfoPanel()
		{
			return true;
		}

		readonly DelegateCommand mResetViewCommand;
		public ICommand ResetViewCommand
		{
			get { return mResetViewCommand; }
		}

		private void ResetViewAction()
		{
			mModelVisualizer.ResetNavigationState();
		}

		DirectoryPath mSnapshotsDirectoryPath;
		readonly DelegateCommand mSnapFilePreviewCommand;
		public ICommand SnapFilePreviewCommand
		{
			get { return mSnapFilePreviewCommand; }
		}

		/// <summary>
		/// Only item contexts can snap. The frame is written to a temporary PNG and added as the
		/// item's first custom preview with full-size storage; a popup reports the outcome. The
		/// temporary file is deleted in finally on both outcomes, without awaiting.
		/// </summary>
		private async void SnapFilePreviewAction()
		{
			if (Context == null || !Context.IsItem)
				return;

			FilePath filePath = null;

			try {
				filePath = SaveCurrentFrameToFile();
			}
			catch (Exception e) {
				Log.Error(e, "Error whle saving current frame to file");
				return;
			}
			
			try {
				var result = await mItemPreviewsManager
					.AddCustomImagePreviewsAsync(
						Context.Item,
						new[] { filePath },
						ImageStorageMode.StoreFullSizePreview,
						HidePreviewsOptions.Hide,
						CustomPreviewInsertPosition.First)
					.ConfigureAwait(false);

				if (result.FailedPreviews.Any())
					mPopupNotificationsQueue.PushNotificationWithIcon("ADDING PREVIEWS FAILED", "MessageDialogErrorIconGeometry");
				else
					mPopupNotificationsQueue.PushNotificationWithIcon("PREVIEW SUCCESSFULLY ADDED", "ByPreviewsFilterIconGeometry");
			}
			catch (Exception e) {
				Log.Error(e, "Error while snapping preview");
				mPopupNotificationsQueue.PushNotificationWithIcon("ADDING PREVIEWS FAILED", "MessageDialogErrorIconGeometry");
			}
			finally {
				mFileSystem.DeleteFileAsync(filePath, false);
			}
		}

		private DirectoryPath SnapshotsDirectoryPath
		{
			get
			{
				// Computed on first use and cached.
				return mSnapshotsDirectoryPath
					?? (mSnapshotsDirectoryPath =
						mSettingsManager.TemporaryDataDirectory.GetChildDirectoryPath(@"ModelsVisualizerSnapshots"));
			}
		}

		/// <summary>
		/// Renders the current frame, creates the snapshot folder on demand, and writes a new
		/// GUID-named PNG so successive snaps never share a file.
		/// </summary>
		private FilePath SaveCurrentFrameToFile()
		{
			var image = mModelVisualizer.GeneratePreview();

			if (!mFileSystem.DirectoryExists(SnapshotsDirectoryPath))
				mFileSystem.CreateDirectory(SnapshotsDirectoryPath);

			var newSnapshotFilePath = SnapshotsDirectoryPath.GetFilePath(GuidGenerator.NewStringGuid(true) + @".png");
			using (var fileStream = mFileSystem.OpenFileStream(newSnapshotFilePath.FullPath, FileMode.Create)) {
				var encoder = new PngBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(image));
				encoder.Save(fileStream);
			}

			return newSnapshotFilePath;
		}

		public DelegateCommand PlayAnimationCommand { get; private set; }
		private async void PlayAnimationCommandAction()
		{
			try {
				// The flag covers the whole awaited playback; finally clears it even when playback
				// throws.
				IsPlayingAnimation = true;

				await mModelVisualizer.PlayAnimationAsync();
			}
			finally {
				IsPlayingAnimation = false;
			}
		}

		public DelegateCommand StopAnimationCommand { get; private set; }
		private void StopAnimationCommandAction()
		{
			mModelVisualizer.StopAnimation();
		}
		#endregion

		#region Lifecycle

		public double FeedbackZoom
		{
			get { return mFeedbackZoom; }
			set
			{
				if (mFeedbackZoom == value)
					return;

				mFeedbackZoom = value;
				OnPropertyChanged("FeedbackZoom");
			}
		}

		public bool ShowZoomPercentage
		{
			get { return mShowZoomPercentage; }
			set
			{
				if (mShowZoomPercentage == value)
					return;

				mShowZoomPercentage = value;
				OnPropertyChanged("ShowZoomPercentage");
			}
		}

		public int FeedbackZoomPercentage
		{
			get { return mFeedbackZoomPercentage; }
			set
			{
				if (mFeedbackZoomPercentage == value)
					return;

				mFeedbackZoomPercentage = value;
				OnPropertyChanged("FeedbackZoomPercentage");
			}
		}

		public bool IsModelLoaded
		{
			get { return mIsModelLoaded; }
			set
			{
				if (Equals(mIsModelLoaded, value))
					return;
				mIsModelLoaded = value;
				OnPropertyChanged("IsModelLoaded");
			}
		}

		public bool ShowNotification
		{
			get { return mShowNotification; }
			set
			{
				if (mShowNotification == value)
					return;

				mShowNotification = value;
				OnPropertyChanged("ShowNotification");
			}
		}

		public bool IsLoading
		{
			get { return mIsLoading; }
			private set
			{
				if (mIsLoading == value)
					return;

				mIsLoading = value;
				OnPropertyChanged("IsLoading");
			}
		}

		public string NotificationText
		{
			get { return mNotificationText; }
			set
			{
				if (string.Equals(mNotificationText, value))
					return;

				mNotificationText = value;
				OnPropertyChanged("NotificationText");
			}
		}

		/// <summary>
		/// Restores the stored panel setting and initializes the visualizer at the default viewport
		/// size, with the dispatcher service and overwrite frame mode.
		/// </summary>
		public void Initialize()
		{
			ShowNavigationInfoPanel = mSettingsProvider.ShowNavigationInfoPanel;

			mModelVisualizer.Initialize(
				DefaultModelRenderingSettings.ViewportSize,
				mDispatcherService,
				ModelVisualizerFrameGenerationMode.OverwriteFrame);
		}

		public bool KeyDown(KeyInputEvent keyInputEvent)
		{
			// Held keys are recorded before forwarding; the return value is the visualizer's own
			// handled flag.
			mKeyboardInputState.KeyDown(keyInputEvent.Key);
			return mModelVisualizer.KeyDown(keyInputEvent);
		}

		public bool KeyUp(KeyInputEvent keyInputEvent)
		{
			mKeyboardInputState.KeyUp(keyInputEvent.Key);
			return mModelVisualizer.KeyUp(keyInputEvent);
		}

		public bool MouseButtonDown(MouseButtonInputEvent mouseInputEvent)
		{
			// Outside the viewport a press is reported as handled without reaching the visualizer;
			// release, move and wheel events are not filtered this way.
			return !IsMouseOverViewport || mModelVisualizer.MouseButtonDown(mouseInputEvent);
		}

		public bool MouseButtonUp(MouseButtonInputEvent mouseInputEvent)
		{
			return mModelVisualizer.MouseButtonUp(mouseInputEvent);
		}

		public bool MouseMove(MouseMoveInputEvent mouseMoveInputEvent)
		{
			return mModelVisualizer.MouseMove(mouseMoveInputEvent);
		}

		public bool MouseWheel(MouseWheelInputEvent mouseWheelInputEvent)
		{
			// While markups can be drawn the wheel is not forwarded and is reported as unhandled.
			if (CanDrawMarkups)
				return false;

			return mModelVisualizer.MouseWheel(mouseWheelInputEvent);
		}

		public override void OnWindowActivated()
		{
			base.OnWindowActivated();
			// Sends the visualizer a key-up for each key still recorded as held, built with no
			// modifiers, then clears the record.
			foreach (var activeKey in mKeyboardInputState.ActiveKeys) {
				mModelVisualizer.KeyUp(KeyInputEvent.KeyDown(activeKey, ModifierKeys.None));
			}
			mKeyboardInputState.Reset();
		}

		protected override void OnCloseRequestRaised()
		{
			// Only the feedback handlers are detached here; the visualizer is torn down later in
			// OnDispose.
			base.OnCloseRequestRaised();

			UnhookFromFeedbackContextsMainViewModelEvents();
		}

		protected override void OnDispose()
		{
			base.OnDispose();

			// Unloading first cancels any load and disposes the visualizer before the feedback
			// handlers go.
			UnloadCurrentScene();

			UnhookFromFeedbackContextsMainViewModelEvents();

			// The static event would otherwise keep this instance reachable after disposal.
			InterUserMessageService.ConnecterPathProcessed -= OnConnecterPathProcessedEventHandler;
		}

		#region Utilities

		/// <summary>
		/// Called only from EnableFeedback; UnhookFromFeedbackContextsMainViewModelEvents removes
		/// the same three handlers.
		/// </summary>
		private void HookFromFeedbackContextsMainViewModelEvents()
		{
			mFeedbackContextsMainViewModel.PropertyChanging += OnFeedbackContextsMainViewModelPropertyChangingEventHandler;
			mFeedbackContextsMainViewModel.PropertyChanged += OnFeedbackContextsMainViewModelPropertyChangedEventHandler;
			mFeedbackContextsMainViewModel.AddContextFromExternalAssetRequested += OnFeedbackContextsMainViewModelAddContextFromExternalAssetRequestedEventHandler;
		}

		private void UnhookFromFeedbackContextsMainViewModelEvents()
		{
			// Feedback may never have been enabled, and both OnCloseRequestRaised and OnDispose
			// call this.
			if (mFeedbackContextsMainViewModel == null)
				return;

			mFeedbackContextsMainViewModel.PropertyChanging -= OnFeedbackContextsMainViewModelPropertyChangingEventHandler;
			mFeedbackContextsMainViewModel.PropertyChanged -= OnFeedbackContextsMainViewModelPropertyChangedEventHandler;
			mFeedbackContextsMainViewModel.AddContextFromExternalAssetRequested -= OnFeedbackContextsMainViewModelAddContextFromExternalAssetRequestedEventHandler;
		}

		#endregion

		#region Event Handlers

		private void OnConnecterPathProcessedEventHandler(object sender, SingleValueEventArgs<IConnecterPathMessage> e)
		{
			// The close request is queued on the dispatcher rather than raised directly.
			mDispatcherService.SendWorkAsync(RaiseCloseRequest);
		}

		private void OnCurrentFrameChangedEventHandler(object sender, EventArgs e)
		{
			// Re-announces CurrentFrame so bindings re-read the frame without the backing field
			// changing.
			OnPropertyChanged("CurrentFrame");
		}

		private void OnModelVisualizerSceneLoadedForCurrentContextChangeEventHandler(object sender, EventArgs e)
		{
			// Applies the current scene-state context once the deferred load completes, outside
			// the preview lock; any other context type is ignored.
			if (mFeedbackContextsMainViewModel == null || mFeedbackContextsMainViewModel.CurrentContext == null)
				return;

			var sceneStateContext = mFeedbackContextsMainViewModel.CurrentContext.FeedbackContext as SceneStateFeedbackContext;
			if (sceneStateContext == null) 
				return;

			sceneStateContext.UpdateAsync(mModelVisualizer);
		}

		private void OnModelVisualizerHideNotificationEventHandler(object sender, EventArgs e)
		{
			ShowNotification = false;
		}

		private void OnModelVisualizerShowNotificationEventHandler(
			object sender,
			Connecter.Components.ModelsVisualizer.ShowNotificationEventArgs e)
		{
			NotificationText = e.NotificationText;
			ShowNotification = true;
		}

		private void OnModelVisualizerLongRunningOperationStartedEventHandler(object sender, EventArgs e)
		{
			IsLoading = true;
		}

		private void OnModelVisualizerLongRunningOperationFinishedEventHandler(object sender, EventArgs e)
		{
			IsLoading = false;
		}

		private void OnFeedbackContextsMainViewModelPropertyChangingEventHandler(
			object sender,
			System.ComponentModel.PropertyChangingEventArgs e)
		{
			// PropertyChanging fires while the old context is still current, so a departing Entity
			// context's live view can be saved for later restoration.
			if (e.PropertyName == "CurrentContext" &&
			    mFeedbackContextsMainViewModel.CurrentContext != null) {

				var feedbackContext = mFeedbackContextsMainViewModel.CurrentContext.FeedbackContext;
				if (feedbackContext.Type == FeedbackContextType.Entity) {
					SaveLastKnownEntityStates();
				}
			}
		}

		private void OnFeedbackContextsMainViewModelPropertyChangedEventHandler(
			object sender,
			System.ComponentModel.PropertyChangedEventArgs e)
		{
			// After the switch, the new context is applied or causes a hand-over to another tool.
			if (e.PropertyName == "CurrentContext") {
				ProcessCurrentContext();
			}
		}

		private void OnFeedbackContextsMainViewModelAddContextFromExternalAssetRequestedEventHandler(
			object sender,
			SingleValueEventArgs<FilePath> e)
		{
			var filePath = e.Value;
		}

		#endregion
		#endregion
	}
}
