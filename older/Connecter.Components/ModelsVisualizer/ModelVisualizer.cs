/*
 * Drives an interactive 3D preview: it picks a scene renderer for a file or directory, loads the
 * scene asynchronously, and renders frames into a 1024x768 BGRA bitmap whenever input, renderer
 * requests or settings call for it. Input is ignored until a load completes. Each key or mouse
 * event then goes to every entry of the combined manipulator list, and one frame is rendered if
 * any entry reports a change. UnloadScene runs before every new load: it cancels a pending load,
 * detaches renderer and settings handlers, and releases the renderer. InputState separately tracks
 * which Ctrl/Alt modifiers and mouse button are held.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using sybelio.Diagnostics;

namespace Connecter.Model.ModelsVisualizer
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import, so each consumer gets its own
    /// renderer, cancellation source and frame bitmap.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.NonShared )]
    [Export( typeof( IModelVisualizer ) )]
    class ModelVisualizer : IModelVisualizer
    {
        /// <summary>
        /// Null until a load creates a renderer, and set back to null by UnloadScene.
        /// </summary>
        private ISceneRenderer mSceneRenderer;

        private readonly sybelio.IO.IFileSystem mFileSystem;
        private readonly IModelVisualizerSettingsProvider mSettingsProvider;
        private readonly ModelRenderingSettings  mModelRenderingSettings;

        /// <summary>
        /// After construction this holds the light and environment controllers plus the camera
        /// controllers, so all of them receive input and scene initialization.
        /// </summary>
        private readonly ISceneManipulator[] mSceneManipulators;
        /// <summary>
        /// ActiveCameraController takes the first of these whose IsActive is true.
        /// </summary>
        private readonly ICameraController[] mCameraControllers;

        /// <summary>
        /// Gates input handling and RenderFrame; it becomes true only as the last step of a
        /// successful load.
        /// </summary>
        private bool mIsSceneLoaded;
        /// <summary>
        /// Replaced after each Cancel, so a load already running keeps the old token, which is now
        /// cancelled, while the next load gets a fresh token.
        /// </summary>
        private CancellationTokenSource mLoadItemCancellation;
        /// <summary>
        /// Assigned from the renderer's load result; RenderFrame reads its EnvironmentRotation
        /// before every render.
        /// </summary>
        private SceneContext mSceneContext;

        /// <summary>
        /// Passed by ref to the renderer, so the renderer may swap in a different bitmap instance,
        /// which CurrentFrame then returns.
        /// </summary>
        private WriteableBitmap mCurrentFrame;

        /// <summary>
        /// Sets both the bitmap size and the viewport handed to PrepareRendering.
        /// </summary>
        public readonly Size mViewportSize = new Size( 1024, 768 );

        [ImportingConstructor]
        public ModelVisualizer( sybelio.IO.IFileSystem fileSystem, IModelVisualizerSettingsProvider settingsProvider )
        {
            mFileSystem = fileSystem;
            mSettingsProvider = settingsProvider;

            mSceneManipulators = new ISceneManipulator[]{
                                                            new LightControllerYAxis(),
                                                            new EnvironmentController(),
            };

            mCameraControllers = new ICameraController[]{
                                                            new CameraController3DsMax( true ),
                                                            new CameraControllerOrbit( false ),
                                                        };

            // Union appends the camera controllers to the manipulators, so the input loops reach
            // them too; Union also drops entries that compare equal.
            mSceneManipulators = mSceneManipulators.Union( mCameraControllers ).ToArray();

            mLoadItemCancellation = new CancellationTokenSource(); // Create a dummy cancellation token source so we can call Cancel() the first time.

            // Create a WritableBitmap to which the renderer will render the preview to
            mCurrentFrame = new WriteableBitmap( mViewportSize.Width, mViewportSize.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null );

            mModelRenderingSettings = new ModelRenderingSettings();
            // Called once per visualizer, before any load passes the provider to a renderer.
            mSettingsProvider.Initialize();
        }

        /// <summary>
        /// First throws InvalidOperationException if no camera controller reports IsActive.
        /// </summary>
        private ICameraController ActiveCameraController { get { return mCameraControllers.First( c => c.IsActive ); } }

        public Size ViewportSize { get { return mViewportSize; } }

        public WriteableBitmap CurrentFrame { get { return mCurrentFrame; } }

        public IEnumerable<ICameraControllerInfo> CameraControllers
        {
            get { return mCameraControllers; }
        }

        public IModelRenderingSettings RenderingSettings
        {
            get { return mModelRenderingSettings; }
        }

        public async Task LoadSceneAsync( Connecter.IO.FilePath filePath )
        {
            // Unloading first cancels any pending load and detaches the old renderer's handlers
            // before a new renderer is assigned.
            UnloadScene();

            // Throws NotSupportedException for an unknown extension before any loading starts,
            // leaving no renderer.
            CreateSceneRendererForFile( filePath );
            await LoadSceneCoreAsync();
        }

        public async Task LoadSceneAsync( Connecter.IO.DirectoryPath directoryPath )
        {
            UnloadScene();
            // A directory always gets the PBR material renderer at high quality, with no extension
            // check.
            mSceneRenderer = new PbrMaterialFromDirectorySceneRenderer( mFileSystem, directoryPath, PbrRenderingQuality.High );
            await LoadSceneCoreAsync();
        }

        public System.Windows.Media.Imaging.BitmapSource GeneratePreview()
        {
            // Needs a renderer from an earlier load; mSceneRenderer is null after UnloadScene.
            return mSceneRenderer.RenderPreview();
        }

        public void UnloadScene()
        {
            // Cleared first, so callbacks raised during teardown find RenderFrame and the input
            // handlers disabled.
            mIsSceneLoaded = false;

            // Cancel any task that may be running
            if( mLoadItemCancellation != null )
            {
                // Cancelling wakes a load awaiting this token; its catch block then sees a
                // different renderer and leaves the current state alone.
                mLoadItemCancellation.Cancel();
                mLoadItemCancellation = new CancellationTokenSource();
            }

            if( mSceneRenderer != null )
            {
                // Unsubscribe from renderer notifications
                mSceneRenderer.RequiresRefresh -= OnSceneRendererRequiresRefreshEventHandler;
                mSceneRenderer.ShowNotification -= OnSceneRendererShowNotificationEventHandler;
                mSceneRenderer.HideNotification -= OnSceneRendererHideNotificationEventHandler;

                // Runs after the handlers are detached, so refresh or notification events raised
                // during unload no longer reach this class.
                mSceneRenderer.UnloadScene();
                mSceneRenderer = null;
            }

            // Removing a handler that was never added has no effect, so this is harmless when no
            // load succeeded.
            mModelRenderingSettings.PropertyChanged -= OnRenderingSettingsChangedEventHandler;
        }

        public void ResetCamera()
        {
            // RenderFrame returns early when no scene is loaded, so the reset still applies but
            // nothing is drawn.
            ActiveCameraController.ResetCamera();
            RenderFrame();
        }

        public void RefreshCurrentFrame()
        {
            RenderFrame();
        }

        public void ActivateCameraController( ICameraControllerInfo controller )
        {
            // The argument must be one of the controller instances exposed by CameraControllers;
            // any other object makes the cast throw InvalidCastException.
            ActiveCameraController.Deactivate();
            ((ICameraController)controller).Activate();

            RenderFrame();
        }

        public void KeyDown( Key key )
        {
            if( !mIsSceneLoaded ) return;

            var needsRefresh = false;
            foreach( var manipulator in mSceneManipulators )
            {
                // Uses |= rather than ||, so every manipulator sees the key even after an earlier
                // one has already asked for a refresh.
                needsRefresh |= manipulator.KeyDown( key );
            }

            if( needsRefresh )
            {
                RenderFrame();
            }
        }

        public void KeyUp( Key key )
        {
            if( !mIsSceneLoaded ) return;

            var needsRefresh = false;
            foreach( var manipulator in mSceneManipulators )
            {
                // Same rule as KeyDown: all manipulators are called, and at most one frame is
                // rendered.
                needsRefresh |= manipulator.KeyUp( key );
            }

            if( needsRefresh )
            {
                RenderFrame();
            }
        }

        public void MouseWheel( int delta )
        {
            if( !mIsSceneLoaded ) return;

            var needsRefresh = false;
            foreach( var manipulator in mSceneManipulators )
            {
                // The raw wheel delta is passed to each manipulator unchanged.
                needsRefresh |= manipulator.MouseWheel( delta );

            }
            if( needsRefresh )
            {
                RenderFrame();
            }
        }

        public void MouseMove( double x, double y )
        {
            if( !mIsSceneLoaded ) return;

            var needsRefresh = false;
            foreach( var manipulator in mSceneManipulators )
            {
                // x and y are forwarded as received; each manipulator interprets them.
                needsRefresh |= manipulator.MouseMove( x, y );
            }

            if( needsRefresh )
            {
                RenderFrame();
            }
        }

        public void MouseLeftButtonDown( double x, double y )
        {
            if (!mIsSceneLoaded) return;
            // Each button method maps to a MouseButton value and shares the down or up fan-out
            // below.
            OnMouseButtonDown(MouseButton.Left, x, y);
        }

        public void MouseLeftButtonUp( double x, double y )
        {
            if( !mIsSceneLoaded ) return;
            OnMouseButtonUp( MouseButton.Left, x, y );
        }

        public void MouseRightButtonDown( double x, double y )
        {
            if( !mIsSceneLoaded ) return;
            OnMouseButtonDown( MouseButton.Right, x, y );
        }

        public void MouseRightButtonUp( double x, double y )
        {
            if( !mIsSceneLoaded ) return;
            OnMouseButtonUp( MouseButton.Right, x, y );
        }

        public void MouseMiddleButtonDown( double x, double y )
        {
            if( !mIsSceneLoaded ) return;
            OnMouseButtonDown( MouseButton.Middle, x, y );
        }

        public void MouseMiddleButtonUp( double x, double y )
        {
            if( !mIsSceneLoaded ) return;
            OnMouseButtonUp( MouseButton.Middle, x, y );
        }

        private void OnMouseButtonUp( MouseButton mouseButton, double x, double y )
        {
            var needsRefresh = false;
            foreach( var manipulator in mSceneManipulators )
            {
                // One frame at most, however many manipulators report a change.
                needsRefresh |= manipulator.MouseButtonUp( mouseButton, x, y );
            }

            if( needsRefresh )
            {
                RenderFrame();
            }
        }

        private void OnMouseButtonDown( MouseButton mouseButton, double x, double y )
        {
            var needsRefresh = false;
            foreach( var manipulator in mSceneManipulators )
            {
                needsRefresh |= manipulator.MouseButtonDown( mouseButton, x, y );
            }

            if( needsRefresh )
            {
                RenderFrame();
            }
        }

        private void CreateSceneRendererForFile( Connecter.IO.FilePath filePath )
        {
            // Assimp formats are checked first, so an extension in that set never reaches the
            // SBSAR or zip checks.
            if( AssimpSupportedExtensions.Contains( filePath.FileExtension ) )
            {
                mSceneRenderer = new AssimpSceneRenderer( filePath );
            }
            else if( Connecter.IO.FileExtensionExtensions.IsSBSAR( filePath.FileExtension ) )
            {
                mSceneRenderer = new SBSARSceneRenderer( filePath, PbrRenderingQuality.High );
            }
            else if( Connecter.IO.FileExtensionExtensions.IsZip( filePath.FileExtension ) )
            {
                mSceneRenderer = new PbrMaterialFromZipSceneRender( mFileSystem, filePath, PbrRenderingQuality.High );
            }
            else
            {
                // No renderer is assigned here; mSceneRenderer stays null from the preceding
                // UnloadScene.
                throw new NotSupportedException( "Extension not supported" );
            }
        }

        private async Task LoadSceneCoreAsync()
        {
            // Captured so the catch block can tell whether a newer load or an unload has replaced
            // the renderer during the await.
            var sceneRenderer = mSceneRenderer;
            try
            {
                mSceneRenderer.RequiresRefresh += OnSceneRendererRequiresRefreshEventHandler;
                mSceneRenderer.ShowNotification += OnSceneRendererShowNotificationEventHandler;
                mSceneRenderer.HideNotification += OnSceneRendererHideNotificationEventHandler;

                // Read before awaiting; if UnloadScene runs during the await, this token becomes
                // cancelled.
                var cancellation = mLoadItemCancellation.Token;

                // The renderer receives the viewport size, rendering settings and settings
                // provider before its scene loads.
                mSceneRenderer.PrepareRendering( mViewportSize, mModelRenderingSettings, mSettingsProvider );

                var sceneContext = await mSceneRenderer.LoadSceneAsync( cancellation );
                mSceneContext = sceneContext;

                // A load superseded during the await ends here with OperationCanceledException,
                // which the catch rethrows.
                cancellation.ThrowIfCancellationRequested();

                // Update the settings from the scene
                foreach( var manipulator in mSceneManipulators )
                {
                    // Manipulators take their starting state from the loaded scene before input is
                    // accepted.
                    manipulator.Initialize( sceneContext );
                }

                // Subscribed only after a successful load; UnloadScene detaches it.
                mModelRenderingSettings.PropertyChanged += OnRenderingSettingsChangedEventHandler;

                // Set last, so input and rendering begin only once every earlier step has
                // succeeded.
                mIsSceneLoaded = true;
            }
            catch( Exception )
            {
                // Detaches handlers and drops the half-loaded renderer before the exception is
                // rethrown to the caller, unless a newer load or unload has already replaced it.
                if( mSceneRenderer == sceneRenderer ) UnloadScene();
                throw;
            }
        }

        private void RenderFrame()
        {
            if( !mIsSceneLoaded ) return;

            try
            {
                // The environment rotation kept in the scene context is copied into the settings
                // before every render.
                mModelRenderingSettings.EnvironmentRotation = mSceneContext.EnvironmentRotation.Value;
                mSceneRenderer.Render( ref mCurrentFrame );
                RaiseCurrentFrameChanged();
            }
            catch( Exception ex )
            {
                // Render errors are logged and swallowed, and CurrentFrameChanged is not raised
                // for a frame that failed.
                Log.Error( ex, "Error while rendering frame" );
            }
        }

        #region Events

        public event System.EventHandler CurrentFrameChanged;
        private void RaiseCurrentFrameChanged()
        {
            // Copying to a local keeps an unsubscription between the null check and the call from
            // nulling the handler.
            var handler = CurrentFrameChanged;
            if( handler != null ) handler( this, EventArgs.Empty );
        }

        public event EventHandler<ShowNotificationEventArgs> ShowNotification;
        private void RaiseShowNotification( ShowNotificationEventArgs args )
        {
            var handler = ShowNotification;
            if( handler != null ) handler( this, args );
        }

        public event EventHandler HideNotification;
        private void RaiseHideNotification()
        {
            var handler = HideNotification;
            if( handler != null ) handler( this, EventArgs.Empty );
        }

        #endregion

        private void OnSceneRendererRequiresRefreshEventHandler( object sender, System.EventArgs e )
        {
            // Renderer-initiated refreshes go through the same loaded-scene check as user input.
            RenderFrame();
        }

        private void OnSceneRendererShowNotificationEventHandler( object sender, ShowNotificationEventArgs e )
        {
            // Notifications are re-raised with this visualizer as the sender.
            RaiseShowNotification( e );
        }

        void OnSceneRendererHideNotificationEventHandler( object sender, EventArgs e )
        {
            RaiseHideNotification();
        }

        private void OnRenderingSettingsChangedEventHandler( object sender, PropertyChangedEventArgs e )
        {
            if( !mIsSceneLoaded ) return;

            // Only the controller active at that moment receives the new FlipYZAxes value; every
            // other property change only triggers a render.
            if( e.PropertyName == "FlipYZAxes" )
            {
                var controller = ActiveCameraController;
                if( controller != null )
                {
                    controller.FlipYZAxes = mModelRenderingSettings.FlipYZAxes;
                }
            }

            // Any change to rendering settings produces a new frame.
            RenderFrame();
        }

    }

    /// <summary>
    /// Tracks held Ctrl and Alt from key events and ignores every other key; ActiveMouseButton is
    /// set from outside.
    /// </summary>
    class InputState
    {
        public ModifierKeys ActiveModifierKeys { get; private set; }
        public MouseButton? ActiveMouseButton { get; set; }

        public bool HasActiveModifiers
        {
            get { return ActiveModifierKeys != ModifierKeys.None; }
        }

        public bool HasActiveMouseButton
        {
            get { return ActiveMouseButton != null; }
        }

        public bool IsCtrlActive
        {
            get { return IsModifierActive( ModifierKeys.Control ); }
        }

        public bool IsAltActive
        {
            get { return IsModifierActive( ModifierKeys.Alt ); }
        }

        public void KeyDown( Key key )
        {
            if( key == Key.LeftAlt || key == Key.RightAlt )
            {
                // Left and right keys share one flag: after Left Alt down, Right Alt down, Left
                // Alt up, Alt reads as released although Right Alt is still held.
                ActiveModifierKeys = ActiveModifierKeys | ModifierKeys.Alt;
                return;
            }

            if( key == Key.LeftCtrl || key == Key.RightCtrl )
            {
                ActiveModifierKeys = ActiveModifierKeys | ModifierKeys.Control;
                return;
            }
        }

        public void KeyUp( Key key )
        {
            if( key == Key.LeftAlt || key == Key.RightAlt )
            {
                // AND with the complement clears only the Alt bit and keeps Control.
                ActiveModifierKeys = ActiveModifierKeys & ~ModifierKeys.Alt;
                return;
            }

            if( key == Key.LeftCtrl || key == Key.RightCtrl )
            {
                ActiveModifierKeys = ActiveModifierKeys & ~ModifierKeys.Control;
                return;
            }
        }

        private bool IsModifierActive( ModifierKeys key )
        {
            // HasFlag is true only when every bit of key is set in ActiveModifierKeys.
            return ActiveModifierKeys.HasFlag( key );
        }
    }
}
