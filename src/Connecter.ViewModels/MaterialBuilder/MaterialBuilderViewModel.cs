/*
 * Drives the material builder panel: it builds one texture slot view model per PBR slot type and
 * shows them through a filtered, sorted collection view. The interactive viewport and its material
 * visualizer are created lazily, once both Initialize and the application-initialized message have
 * arrived while the builder is shown, and only once per instance. Texture, inspection and status
 * requests from the slot view models are passed to the viewport through event cascade guards.
 * Events from the visualizer and viewport about workflow changes, scene reloads and loaded
 * materials flow back to re-associate slots and copy textures into them. Panel heights are read
 * from settings at application start and written back at shutdown.
 */
using Connecter;
using Connecter.Components.ModelsVisualizer;
using Connecter.Components.MaterialBuilder;
using Connecter.Composition;
using Connecter.Input;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Services;
using sybelio;
using sybelio.ComponentModel;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF.Commands;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Threading;

namespace Connecter.ViewModels.MaterialBuilder
{
    /// <summary>
    /// The NonShared policy makes each MEF import receive its own instance, exported under the view
    /// model name given below.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.NonShared )]
    [ExportViewModel( "MaterialBuilderViewModel" )]
    internal class MaterialBuilderViewModel : BaseViewModel, IMaterialBuilderViewModel, IMaterialBuilderViewModelBase
    {
        #region Constractors And Initialization

        [ImportingConstructor]
        public MaterialBuilderViewModel( IFileSystem fileSystem,
                                        IMessageDialog messageDialog,
                                        IMessageMediator messageMediator,
                                        ISettingsManager settingsManager,
                                        IPreviewsProvider previewsProvider,
                                        IDispatcherService dispatcherService,
                                        IPopupNotificationsQueue popupNotificationsQueue,
                                        IMaterialVisualizerFactory materialVisualizerFactory,
                                        IDragDropDataObjectManager dragDropDataObjectManager,
                                        IMaterialBuilderPresenterService materialBuilderPresenterService )
        {
            // Most dependencies are exposed as internal read-only properties; the settings
            // manager, visualizer factory and presenter service stay in private readonly fields.
            FileSystem = fileSystem;
            MessageDialog = messageDialog;
            MessageMediator = messageMediator;
            mSettingsManager = settingsManager;
            PreviewsProvider = previewsProvider;
            DispatcherService = dispatcherService;
            PopupNotificationsQueue = popupNotificationsQueue;
            mMaterialVisualizerFactory = materialVisualizerFactory;
            DragDropDataObjectManager = dragDropDataObjectManager;
            mMaterialBuilderPresenterService = materialBuilderPresenterService;

            // The slot array is built once and never replaced, so the collection view wraps a
            // fixed set; only the filter result changes as slots gain or lose association.
            mTextureSlots = CreateTextureSlots();
            mTextureSlotsCollectionView = new ListCollectionView( mTextureSlots );
            mTextureSlotsCollectionView.Filter = FilterTextureSlot;
            // A CustomSort comparer takes the place of SortDescriptions on a ListCollectionView,
            // so display order comes from OrderableComparer and not from the enum order used when
            // building the array.
            mTextureSlotsCollectionView.CustomSort = OrderableComparer.Instance;

            ResetTextureSlotsCommand = new DelegateCommand( ResetTextureSlotsCommandACtion );

            // This subscription lets a later switch of ShowMaterialBuilder to true start the scene
            // load; LoadSceneAsync removes it again.
            mUIState.PropertyChanged += OnUIStatePropertyChangedEventHandler;

            // The app-initialized handler unregisters itself on its first call, so panel heights
            // are restored at most once.
            MessageMediator.RegisterHandler( ApplicationFullyInitializedMessageName,
                                            OnAppFullyInitializedMessagehandler );
            MessageMediator.RegisterHandler( ApplicationIsShuttingDownMessageName,
                                            OnAppShuttinDownMessageHandler );
        }

        /// <summary>
        /// Only the first call has any effect, and it records the viewport size that LoadSceneAsync
        /// passes to the viewport. A load is attempted only while the builder is shown, and it
        /// still does nothing until the app-initialized message has also arrived.
        /// </summary>
        public void Initialize( int viewportWidth,
                                int viewportHeight )
        {
            if( mIsInitialized )
            {
                return;
            }

            mIsInitialized = true;

            mViewportSize = new Size( viewportWidth, viewportHeight );

            if( mUIState.ShowMaterialBuilder )
            {
                // The task is discarded; LoadSceneAsync catches and logs its own exceptions, so
                // none reach this point.
                var ignore = EnsureHasLoadedSceneIfInitializationIsCompleteAsync();
            }

            // Registered only on the first call, matching the single unregistration in OnDispose.
            MessageBus.RegistedMessageHandler<LoadMaterialInPBRViewerMessage>( OnLoadMaterialInPBRViewerMessageHandler );
        }

        /// <summary>
        /// Snapshots the state of every slot view model, associated or not, together with the
        /// current workflow, and hands them to the presenter service. The scene shown here is left
        /// untouched.
        /// </summary>
        public void OpenFullSizeViewer( MaterialSource materialSource,
                                        SceneNavigationState sceneNavigationState )
        {
            var workflow = CurrentWorkflow;

            var slotsToRestore = mTextureSlots.Select( s => s.GetState() ).ToArray();
            var newParams = new OpenMaterialBuilderParams( materialSource, workflow, sceneNavigationState, slotsToRestore );
            mMaterialBuilderPresenterService.Open( newParams );
        }

        #endregion // Constractors And Initialization

        #region Consts

        /// <summary>
        /// Each name is used both to register and to unregister a handler, so the pair stays
        /// matched.
        /// </summary>
        private const string ApplicationFullyInitializedMessageName = "ApplicationFullyInitializedMessage";
        private const string ApplicationIsShuttingDownMessageName = "ApplicationIsShuttingDownMessage";
        /// <summary>
        /// Settings key under which the panel heights are stored as JSON, read in
        /// OnAppFullyInitializedMessagehandler and written in OnAppShuttinDownMessageHandler.
        /// </summary>
        private const ushort MaterialBuilderPanelsSizeSettingId = 64;

        private readonly ISettingsManager mSettingsManager;
        private readonly IMaterialVisualizerFactory mMaterialVisualizerFactory;
        private readonly IMaterialBuilderPresenterService mMaterialBuilderPresenterService;

        #endregion // Consts

        #region Fields

        /// <summary>
        /// A scene load needs both flags: mIsInitialized is set by Initialize and
        /// mIsAppFullyInitialized by the app-initialized message, in whichever order they come.
        /// </summary>
        private bool mIsInitialized = false;
        private bool mIsAppFullyInitialized = false;

        /// <summary>
        /// Marked volatile so reads on other threads see the latest write. It is set at the very
        /// start of LoadSceneAsync, before any await, so an overlapping call to
        /// EnsureHasLoadedSceneIfInitializationIsCompleteAsync returns early instead of starting a
        /// second load. It stays true even if that load throws.
        /// </summary>
        private volatile bool mHasLoadedScene = false;

        /// <summary>
        /// Holds the rendering default until Initialize supplies the real viewport size.
        /// </summary>
        private Size mViewportSize = DefaultModelRenderingSettings.ViewportSize;

        private bool mIsLoading = false;

        protected readonly ImmutableArray<MaterialBuilderTextureSlotViewModel> mTextureSlots;
        protected ListCollectionView mTextureSlotsCollectionView;

        /// <summary>
        /// Shared singleton; its ShowMaterialBuilder flag decides whether a scene load is
        /// attempted.
        /// </summary>
        private readonly UIState mUIState = UIState.Instance;

        private double mFirstPanelHeight;
        private double mSecondPanelHeight;

        /// <summary>
        /// The workflow stored before any scene exists; LoadSceneAsync pushes it to the visualizer
        /// once the viewport is created.
        /// </summary>
        private PbrWorkflowType mCurrentWorkflow = PbrWorkflowType.MetallicRoughness;

        private MaterialBuilderInteractiveViewportViewModel mInteractiveViewportViewModel;

        /// <summary>
        /// Three separate guards, so an active inspection change, texture change or UI-state
        /// handler does not block the other two.
        /// </summary>
        private readonly EventCascadeGuard mInspectModeGuard = new EventCascadeGuard();
        private readonly EventCascadeGuard mChangeTextureGuard = new EventCascadeGuard();
        private readonly EventCascadeGuard mShowPreviewsPanelChangeGuard = new EventCascadeGuard();

        #endregion // Fields

        #region Properties

        internal IFileSystem FileSystem
        {
            get; private set;
        }

        internal IMessageDialog MessageDialog
        {
            get; private set;
        }

        internal IMessageMediator MessageMediator
        {
            get; private set;
        }

        internal IDispatcherService DispatcherService
        {
            get; private set;
        }

        internal IPreviewsProvider PreviewsProvider
        {
            get; private set;
        }

        /// <summary>
        /// Throws a NullReferenceException while no scene is loaded, because the viewport view
        /// model is null then.
        /// </summary>
        internal IMaterialVisualizer MaterialVisualizer => InteractiveViewportViewModel.MaterialVisualizer;

        internal IPopupNotificationsQueue PopupNotificationsQueue
        {
            get; private set;
        }

        internal IDragDropDataObjectManager DragDropDataObjectManager
        {
            get; private set;
        }

        public bool IsLoading
        {
            get => mIsLoading;
            set
            {
                if( mIsLoading == value )
                {
                    return;
                }

                mIsLoading = value;
                OnPropertyChanged( nameof( IsLoading ) );
            }
        }

        public System.ComponentModel.ICollectionView TextureSlots => mTextureSlotsCollectionView;

        /// <summary>
        /// The setter notifies first and then pushes the new value to the viewport. When the
        /// visualizer changes its own workflow, OnMaterialVisualizerWorkflowChanged sets this
        /// property from the visualizer, so the value pushed back is the one the visualizer already
        /// reports.
        /// </summary>
        public PbrWorkflowType CurrentWorkflow
        {
            get
            {
                return mCurrentWorkflow;
            }

            set
            {
                if( mCurrentWorkflow == value )
                {
                    return;
                }

                mCurrentWorkflow = value;
                OnPropertyChanged( nameof( CurrentWorkflow ) );

                OnCurrentWorkflowChanged();
            }
        }

        /// <summary>
        /// Uses exact double equality, so any difference, however small, raises PropertyChanged.
        /// </summary>
        public double FirstPanelHeight
        {
            get
            {
                return mFirstPanelHeight;
            }
            set
            {
                if( mFirstPanelHeight == value )
                {
                    return;
                }

                mFirstPanelHeight = value;
                OnPropertyChanged( nameof( FirstPanelHeight ) );
            }
        }

        public double SecondPanelHeight
        {
            get
            {
                return mSecondPanelHeight;
            }
            set
            {
                if( mSecondPanelHeight == value )
                {
                    return;
                }

                mSecondPanelHeight = value;
                OnPropertyChanged( nameof( SecondPanelHeight ) );
            }
        }

        public DelegateCommand ResetTextureSlotsCommand
        {
            get; private set;
        }

        /// <summary>
        /// Each slot's removal is started without being awaited, so all removals run at once and
        /// their exceptions are not observed here.
        /// </summary>
        void ResetTextureSlotsCommandACtion()
        {
            foreach( var slotVM in mTextureSlots )
            {
                var ignore = slotVM.RemoveTextureAsync();
            }
        }

        /// <summary>
        /// Set only by LoadSceneAsync and cleared by DisposeInteractiveViewportVM, so it is null
        /// before the first load and after unload. The setter raises PropertyChanged even when the
        /// value is the same.
        /// </summary>
        [SuppressMessage( "Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations" )]
        public MaterialBuilderInteractiveViewportViewModel InteractiveViewportViewModel
        {
            get
            {
                return mInteractiveViewportViewModel;
            }

            protected set
            {
                mInteractiveViewportViewModel = value;
                OnPropertyChanged( nameof( InteractiveViewportViewModel ) );
            }
        }

        /// <summary>
        /// Explicit interface implementation that returns the same viewport instance typed as an
        /// input event processor.
        /// </summary>
        IInputEventProcessor IInteractiveToolViewModel.InteractiveViewportViewModel => mInteractiveViewportViewModel;

        #endregion // Properties

        #region Methods

        private void OnCurrentWorkflowChanged()
        {
            SyncMaterialVisualzerWorkflowWithCurrentWorkflow();
        }

        /// <summary>
        /// The viewport call runs inside mChangeTextureGuard.GuardAsync, the same guard used by
        /// both ChangeTextureAsync overloads and by the material-loaded handler.
        /// </summary>
        [SuppressMessage( "Microsoft.Usage", "CA1806" )]
        internal async Task RemoveTextureAsync( IPbrTextureSlot pbrTextureSlot )
        {
            await mChangeTextureGuard.GuardAsync( async () =>
            {
                await mInteractiveViewportViewModel.RemoveTextureAsync( pbrTextureSlot );
            } );
        }

        /// <summary>
        /// Finds the slot view model by type and does nothing when there is none or when it has no
        /// associated PBR slot, for example when the current workflow does not use that slot type.
        /// </summary>
        [SuppressMessage( "Microsoft.Usage", "CA1806" )]
        internal async Task ChangeTextureAsync( PbrTextureSlotType slotType,
                                                TextureSource textureSource )
        {
            await mChangeTextureGuard.GuardAsync( async () =>
            {
                var slotVM = mTextureSlots.FirstOrDefault( s => s.SlotType == slotType );
                if( slotVM != null && slotVM.PbrSlot != null )
                {
                    await mInteractiveViewportViewModel.ChangeTextureAsync( slotVM.PbrSlot, textureSource );
                }
            } );
        }

        [SuppressMessage( "Microsoft.Usage", "CA1806" )]
        internal async Task ChangeTextureAsync( IPbrTextureSlot pbrTextureSlot,
                                                TextureSource textureSource )
        {
            await mChangeTextureGuard.GuardAsync( async () =>
            {
                await mInteractiveViewportViewModel.ChangeTextureAsync( pbrTextureSlot, textureSource );
            } );
        }

        /// <summary>
        /// Sets only the flag on the matching slot view model; the request reaches the viewport
        /// through ChangeTextureInspectionMode.
        /// </summary>
        internal void EnterInspectionMode( PbrTextureSlotType slotType )
        {
            var vm = mTextureSlots.FirstOrDefault( s => s.SlotType == slotType );
            if( vm != null )
            {
                vm.InspectTexture = true;
            }
        }

        /// <summary>
        /// Keeps inspection exclusive: every other slot's InspectTexture is cleared, and then the
        /// chosen slot's current flag is sent to the viewport without awaiting the returned task.
        /// The IsActive check comes before ActivateFor, so a call that arrives while the guard is
        /// active returns without touching any slot.
        /// </summary>
        internal void ChangeTextureInspectionMode( MaterialBuilderTextureSlotViewModel vm )
        {
            if( mInspectModeGuard.IsActive )
            {
                return;
            }

            mInspectModeGuard.ActivateFor( () =>
            {
                foreach( var slotVM in mTextureSlots )
                {
                    if( !Object.ReferenceEquals( slotVM, vm ) )
                    {
                        slotVM.InspectTexture = false;
                    }
                }

                mInteractiveViewportViewModel.ChangeTextureInspectionModeAsync( vm.PbrSlot, vm.InspectTexture );
            } );
        }

        /// <summary>
        /// Resolves the slot view model by type and returns quietly when it is missing or not
        /// associated, then defers to the overload that takes a slot.
        /// </summary>
        [SuppressMessage( "Microsoft.Usage", "CA1806" )]
        internal async Task ChangeTextureStatusAsync( PbrTextureSlotType slotType,
                                                        bool isActive )
        {
            var vm = mTextureSlots.FirstOrDefault( s => s.SlotType == slotType );

            if( vm == null || vm.PbrSlot == null )
            {
                return;
            }

            await ChangeTextureStatusAsync( vm.PbrSlot, isActive );
        }

        /// <summary>
        /// Skips the viewport call when the slot already has the requested state, so repeated
        /// requests cost nothing.
        /// </summary>
        [SuppressMessage( "Microsoft.Usage", "CA1806" )]
        internal async Task ChangeTextureStatusAsync( IPbrTextureSlot slot,
                                                        bool isActive )
        {
            if( slot.IsActive == isActive )
            {
                return;
            }

            await mInteractiveViewportViewModel.ChangeTextureStatusAsync( slot, isActive );
        }

        /// <summary>
        /// Enum.GetValues yields the values in ascending numeric order, and every value except
        /// Unknown gets a slot view model subscribed to HasTexture changes. Because the enum is
        /// enumerated, adding a member adds a slot.
        /// </summary>
        private ImmutableArray<MaterialBuilderTextureSlotViewModel> CreateTextureSlots()
        {
            var builder = ImmutableArray.CreateBuilder<MaterialBuilderTextureSlotViewModel>();

            foreach( PbrTextureSlotType slot in Enum.GetValues( typeof( PbrTextureSlotType ) ) )
            {
                if( slot == PbrTextureSlotType.Unknown )
                {
                    continue;
                }

                var vm = new MaterialBuilderTextureSlotViewModel( this, slot );
                vm.PropertyChanged += OnTextureSlotVMPropertyChangedEventHandler;
                builder.Add( vm );
            }

            return builder.ToImmutable();
        }

        /// <summary>
        /// Returns a fixed value that LoadSceneAsync passes to the viewport constructor, alongside
        /// GetRenderingQuality.
        /// </summary>
        private bool ShouldRunOnBackgrond()
        {
            return true;
        }

        private RenderingQuality GetRenderingQuality()
        {
            return RenderingQuality.Mid;
        }

        /// <summary>
        /// Before a scene exists the workflow is only stored; LoadSceneAsync calls this again after
        /// loading so the stored value is applied.
        /// </summary>
        private void SyncMaterialVisualzerWorkflowWithCurrentWorkflow()
        {
            if( mInteractiveViewportViewModel != null )
            {
                mInteractiveViewportViewModel.ChangeWorkflowAsync( CurrentWorkflow );
            }
        }

        /// <summary>
        /// Each slot view model tries to bind to one of the visualizer's texture slots. The refresh
        /// re-runs FilterTextureSlot so that slots which gained or lost a binding appear or vanish,
        /// and it runs even when no viewport exists.
        /// </summary>
        private void SyncAvailableTextureSlots()
        {
            if( mInteractiveViewportViewModel != null )
            {
                foreach( var slotVM in mTextureSlots )
                {
                    slotVM.TryAssosiateWitSlot( mInteractiveViewportViewModel.MaterialVisualizer.TextureSlots );
                }
            }

            mTextureSlotsCollectionView.Refresh();
        }

        /// <summary>
        /// Replays, one after another, the textures held by slot view models that are bound and
        /// have a source. Each texture is awaited before the next starts, so they are applied in
        /// slot order.
        /// </summary>
        private async Task LoadTexturesFromViewModelsAsync()
        {
            foreach( var slotVM in mTextureSlots.Where( s => s.IsAssociatedWithPbrSlot && s.TextureSource.IsNotNullOrNone() ) )
            {
                await InteractiveViewportViewModel.ChangeTextureAsync( slotVM.PbrSlot, slotVM.TextureSource );
            }
        }

        private void DisposeTextureSlots()
        {
            foreach( var slotVM in mTextureSlots )
            {
                slotVM.Dispose();
            }
        }

        /// <summary>
        /// Default parameters; the visualizer is created from their WorkflowType, and
        /// CurrentWorkflow is applied only after the scene has loaded.
        /// </summary>
        private Task LoadDefaultSceneAsync()
        {
            var loadSceneParams = new LoadSceneParams();
            return LoadSceneAsync( loadSceneParams );
        }

        /// <summary>
        /// The order matters. The flag and the UI-state unsubscription come before the first await
        /// so that no second load can start. The viewport loads its scene before any material is
        /// loaded into it. Workflow and slot sync need the viewport to be loaded. Event handlers
        /// are attached only after the initial scene and material loads have been awaited, and the
        /// stored slot textures are reapplied last.
        /// </summary>
        [SuppressMessage( "Microsoft.Usage", "CA1806" )]
        private async Task LoadSceneAsync( LoadSceneParams loadSceneParams )
        {
            mHasLoadedScene = true;

            // Nothing in this class subscribes the handler again, so after this point UI-state
            // changes never trigger another load.
            mUIState.PropertyChanged -= OnUIStatePropertyChangedEventHandler;
            IsLoading = true;

            try
            {
                var materialVisualizer = mMaterialVisualizerFactory.Create( loadSceneParams.WorkflowType.ToModelsVisualizerType() );

                InteractiveViewportViewModel = new MaterialBuilderInteractiveViewportViewModel( this,
                                                                                                PopupNotificationsQueue,
                                                                                                DragDropDataObjectManager,
                                                                                                materialVisualizer,
                                                                                                DispatcherService,
                                                                                                ShouldRunOnBackgrond(),
                                                                                                GetRenderingQuality(),
                                                                                                loadSceneParams.MaterialSource );
                // Uses the size from Initialize, or the default size when Initialize has not
                // supplied one.
                await InteractiveViewportViewModel.LoadSceneAsync( mViewportSize );

                if( loadSceneParams.MaterialSource.IsNotNullOrNone() )
                {
                    await InteractiveViewportViewModel.LoadMaterialAsync( loadSceneParams.MaterialSource );
                }

                SyncMaterialVisualzerWorkflowWithCurrentWorkflow();

                SyncAvailableTextureSlots();

                materialVisualizer.WorkflowChanged += OnMaterialVisualizerWorkflowChangedEventHandler;

                materialVisualizer.LongRunningOperationFinished += OnMaterialVisualizerReloadingSceneFinishedEventHandler;

                InteractiveViewportViewModel.MaterialLoaded += OnInteractiveViewportViewModelMaterialLoadedEventHandler;

                await OnSceneLoadedAsync();
            }
            catch( Exception ex )
            {
                Log.Error( ex, "Error while loading scene" );
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task OnSceneLoadedAsync()
        {
            await LoadTexturesFromViewModelsAsync();
        }

        /// <summary>
        /// Both Initialize and the app-initialized handler call this, so whichever runs second
        /// starts the load. For example, if Initialize runs first, the app flag is still false and
        /// the call returns; the later message sets the flag and loads the scene.
        /// </summary>
        private async Task EnsureHasLoadedSceneIfInitializationIsCompleteAsync()
        {
            if( mHasLoadedScene )
            {
                return;
            }

            if( !mIsInitialized || !mIsAppFullyInitialized )
            {
                return;
            }

            await LoadDefaultSceneAsync();
        }

        /// <summary>
        /// IsLoading is cleared before disposal, and both happen only when a viewport exists, so
        /// calling this repeatedly is harmless.
        /// </summary>
        private void UnloadCurrentScene()
        {
            if( mInteractiveViewportViewModel != null )
            {
                IsLoading = false;
                DisposeInteractiveViewportVM();
            }
        }

        /// <summary>
        /// The three handlers are detached before Dispose, so the disposed viewport and visualizer
        /// no longer call back into this view model.
        /// </summary>
        private void DisposeInteractiveViewportVM()
        {
            InteractiveViewportViewModel.MaterialLoaded -= OnInteractiveViewportViewModelMaterialLoadedEventHandler;
            InteractiveViewportViewModel.MaterialVisualizer.LongRunningOperationFinished -= OnMaterialVisualizerReloadingSceneFinishedEventHandler;
            InteractiveViewportViewModel.MaterialVisualizer.WorkflowChanged -= OnMaterialVisualizerWorkflowChangedEventHandler;

            InteractiveViewportViewModel.Dispose();
            InteractiveViewportViewModel = null;
        }

        /// <summary>
        /// The view only ever holds items from mTextureSlots, so the direct cast is safe; a slot is
        /// shown only while it is bound to a visualizer slot.
        /// </summary>
        private bool FilterTextureSlot( object obj )
        {
            var slotVM = (MaterialBuilderTextureSlotViewModel)obj;
            return slotVM.IsAssociatedWithPbrSlot;
        }

        /// <summary>
        /// When nothing is stored under the key, the null default leaves the panel heights
        /// unchanged.
        /// </summary>
        private void OnAppFullyInitializedMessagehandler()
        {
            MessageMediator.UnregisterHandler( ApplicationFullyInitializedMessageName,
                                            OnAppFullyInitializedMessagehandler );

            mIsAppFullyInitialized = true;

            var settings = mSettingsManager.TryGetSettingValueJSON<PanelLayoutData>( MaterialBuilderPanelsSizeSettingId, null );
            if( settings != null )
            {
                FirstPanelHeight = settings.FirstPanelSize;
                SecondPanelHeight = settings.SecondPanelSize;
            }

            if( mUIState.ShowMaterialBuilder )
            {
                var ignore = EnsureHasLoadedSceneIfInitializationIsCompleteAsync();
            }
        }

        /// <summary>
        /// The scene is unloaded before the heights are saved. Errors while saving are swallowed so
        /// that shutdown continues.
        /// </summary>
        private void OnAppShuttinDownMessageHandler()
        {
            UnloadCurrentScene();

            try
            {
                var settingValue = new PanelLayoutData()
                {
                    FirstPanelSize = FirstPanelHeight,
                    SecondPanelSize = SecondPanelHeight
                };
                mSettingsManager.SetSettingValueJSON( MaterialBuilderPanelsSizeSettingId, settingValue );
            }
            catch( Exception )
            {
                // ignore
            }
        }

        /// <summary>
        /// Showing the builder is posted to the dispatcher and may not have run yet when the load
        /// check below is awaited. If it has run, the UI-state handler may start the load instead,
        /// and the mHasLoadedScene flag keeps the load from running twice. The material is loaded
        /// only when a viewport exists, and its task is not awaited.
        /// </summary>
        private async void OnLoadMaterialInPBRViewerMessageHandler( LoadMaterialInPBRViewerMessage message )
        {
            DispatcherService.BeginInvoke( () =>
            {
                if( !mUIState.ShowMaterialBuilder )
                {
                    mUIState.ShowMaterialBuilder = true;
                }
            } );

            await EnsureHasLoadedSceneIfInitializationIsCompleteAsync();

            InteractiveViewportViewModel?.LoadMaterialAsync( message.MaterialSource );
        }

        /// <summary>
        /// The workflow is read back from the visualizer and the slot bindings are refreshed. A
        /// change caused by loading a material replays the textures held by the slot view models.
        /// Any other reason clears every slot, and those removals are started inside
        /// mChangeTextureGuard.ActivateFor without being awaited.
        /// </summary>
        private void OnMaterialVisualizerWorkflowChanged( SingleValueEventArgs<WorkflowChangeReason> e )
        {
            CurrentWorkflow = mInteractiveViewportViewModel.MaterialVisualizer.WorkflowType.ToConnecterType();

            SyncAvailableTextureSlots();

            if( e.Value == WorkflowChangeReason.LoadingMaterial )
            {
                var ignore = LoadTexturesFromViewModelsAsync();
            }
            else
            {
                mChangeTextureGuard.ActivateFor( () =>
                {
                    foreach( var slotVM in mTextureSlots )
                    {
                        var ignore = slotVM.RemoveTextureAsync();
                    }
                } );
            }
        }

        /// <summary>
        /// When the event is raised off the application dispatcher thread, the work is sent to it
        /// without awaiting. On the dispatcher thread it runs inline.
        /// </summary>
        private void OnMaterialVisualizerWorkflowChangedEventHandler( object sender,
                                                                        SingleValueEventArgs<WorkflowChangeReason> e )
        {
            if( DispatcherService.IsApplicationDispatcherThread() )
            {
                OnMaterialVisualizerWorkflowChanged( e );
            }
            else
            {
                DispatcherService.SendWorkAsync( () =>
                {
                    OnMaterialVisualizerWorkflowChanged( e );
                }, DispatcherPriority.Normal );
            }
        }

        /// <summary>
        /// For example, if the last slot holding a texture reports HasTexture false, Any returns
        /// false and the viewport's material source is cleared. While other textures remain,
        /// nothing happens.
        /// </summary>
        private void OnTextureSlotVMPropertyChangedEventHandler( object sender,
                                                                    System.ComponentModel.PropertyChangedEventArgs e )
        {
            if( e.PropertyName == nameof( MaterialBuilderTextureSlotViewModel.HasTexture ) )
            {
                // Clear model 3d material if no textures are left    
                var hasAnyTextures = mTextureSlots.Any( s => s.HasTexture );
                if( !hasAnyTextures )
                {
                    InteractiveViewportViewModel?.ClearMaterialSource();
                }
            }
        }

        /// <summary>
        /// A failed load only shows a notification and leaves the slots as they are. On success,
        /// every slot view model is updated inside mChangeTextureGuard. Slots that have a source in
        /// the result take that texture, and the others are cleared. Each slot's active state is
        /// then pushed to its PBR slot.
        /// </summary>
        [SuppressMessage( "Microsoft.Usage", "CA1806" )]
        private async void OnInteractiveViewportViewModelMaterialLoadedEventHandler( object sender,
                                                                                    SingleValueEventArgs<LoadPbrMaterialFromSourceResult> e )
        {
            var loadMaterialResult = e.Value;

            if( loadMaterialResult.HasFailed )
            {
                NotifyUserForFailedMaterialLoad( loadMaterialResult );
                return;
            }

            NotifyUserForWarningsIfAny( loadMaterialResult );

            await mChangeTextureGuard.ActivateForAsync( async () =>
            {
                foreach( var slotVM in mTextureSlots )
                {
                    // If the result lists a slot type more than once, the first matching entry is
                    // used.
                    var source = loadMaterialResult.TextureSlotSources.FirstOrDefault( d => d.SlotType == slotVM.SlotType );

                    if( source == null )
                    {
                        await slotVM.RemoveTextureAsync();
                    }
                    else
                    {
                        await slotVM.ChangeTextureAsync( source.Source );
                    }

                    await SyncIsActiveStatus( slotVM );
                }
            }, false );
        }

        /// <summary>
        /// Copies the slot view model's IsActive onto its bound PBR slot, only when a binding
        /// exists and the two values differ.
        /// </summary>
        private async Task SyncIsActiveStatus( MaterialBuilderTextureSlotViewModel slotVM )
        {
            if( slotVM.PbrSlot == null || slotVM.IsActive == slotVM.PbrSlot.IsActive )
            {
                return;
            }

            await ChangeTextureStatusAsync( slotVM.PbrSlot, slotVM.IsActive );
        }

        /// <summary>
        /// The warning is shown only when some files were ignored and the material came from
        /// texture file paths.
        /// </summary>
        private void NotifyUserForWarningsIfAny( LoadPbrMaterialFromSourceResult loadMaterialResult )
        {
            if( loadMaterialResult.Warnings.HasIgnoredFiles() && loadMaterialResult.MaterialSource.IsTextureFilePaths() )
            {
                PopupNotificationsQueue.PushSomeImagesHaveBeenIgnoredWarning();
            }
        }

        private void NotifyUserForFailedMaterialLoad( LoadPbrMaterialFromSourceResult loadMaterialResult )
        {
            switch( loadMaterialResult.Status )
            {
                // These statuses all share the same notification that no PBR textures were
                // found; any other failure status shows the generic error with the result.
                case PbrMaterialLoadStatus.MissingMaps:
                case PbrMaterialLoadStatus.MaterialNotFound:
                    PopupNotificationsQueue.PushNotPBRTexturesFound();
                    break;

                default:
                    PopupNotificationsQueue.PushErrorWhileLoadingPBRMaterial( loadMaterialResult );
                    break;
            }
        }

        /// <summary>
        /// The re-association and view refresh are posted to the dispatcher with BeginInvoke, so
        /// the raising thread does not wait for them.
        /// </summary>
        private void OnMaterialVisualizerReloadingSceneFinishedEventHandler( object sender,
                                                                                EventArgs e )
        {
            DispatcherService.BeginInvoke( () =>
            {
                SyncAvailableTextureSlots();
            } );
        }

        /// <summary>
        /// Only a change to ShowMaterialBuilder that leaves it true starts a load, and the handler
        /// runs inside mShowPreviewsPanelChangeGuard.Guard.
        /// </summary>
        private void OnUIStatePropertyChangedEventHandler( object sender,
                                                            System.ComponentModel.PropertyChangedEventArgs e )
        {
            mShowPreviewsPanelChangeGuard.Guard( () =>
            {
                if( e.PropertyName == nameof( UIState.ShowMaterialBuilder ) && mUIState.ShowMaterialBuilder )
                {
                    var ignore = EnsureHasLoadedSceneIfInitializationIsCompleteAsync();
                }
            } );
        }

        /// <summary>
        /// Slot handlers are detached before the scene is unloaded and the slots are disposed. Any
        /// HasTexture change raised during teardown therefore no longer reaches
        /// OnTextureSlotVMPropertyChangedEventHandler.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            foreach( var slotVM in mTextureSlots )
            {
                slotVM.PropertyChanged -= OnTextureSlotVMPropertyChangedEventHandler;
            }

            MessageBus.UnregistedMessageHandler<LoadMaterialInPBRViewerMessage>( OnLoadMaterialInPBRViewerMessageHandler );

            UnloadCurrentScene();

            DisposeTextureSlots();
        }

        #endregion // Methods
    }
}
