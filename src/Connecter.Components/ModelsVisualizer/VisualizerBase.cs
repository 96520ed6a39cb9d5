/*
 * Base for an interactive model viewer that routes keyboard and mouse input to a set of scene
 * manipulators and asks the derived class to redraw when any of them reports a change. It tracks
 * whether a scene has loaded or failed to load, and raises events on those changes. Input is
 * ignored until IsSceneLoaded is true. Derived classes create the manipulators through
 * InitializeSceneManipulators once a scene context exists, keep the initial navigation state for
 * resets, and implement the frame refresh and scene reload. Changes to rendering settings are
 * sorted into a scene reload, a switch of geometry source type, or a plain redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Connecter.Input;
using Connecter.Controls;
using Connecter.Services;
using Sybelio.Graphics;
using System.Drawing;
using sybelio;

namespace Connecter.Components.ModelsVisualizer
{
    internal abstract class VisualizerBase : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and handed to every manipulator in
        /// InitializeSceneManipulators, so all of them read the same settings object.
        /// </summary>
        protected readonly ModelRenderingSettings mModelRenderingSettings;

        /// <summary>
        /// Holds an empty sequence rather than null at construction and after DisposeManipulators,
        /// so the input loops and NavigationState can iterate before manipulators exist or after
        /// they are disposed.
        /// </summary>
        protected IEnumerable<ISceneManipulator> mSceneManipulators;
        protected Services.IDispatcher mDispatcher;
        /// <summary>
        /// Read by ResetNavigationState. This class never assigns it, so derived classes set it
        /// before a reset is requested.
        /// </summary>
        protected SceneNavigationState mInitialNavigationState;

        protected bool mIsDisposed;

        private bool mIsSceneLoaded;
        public bool IsSceneLoaded
        {
            get { return mIsSceneLoaded; }
            // SceneLoaded is raised only on the change from false to true. Setting the same value
            // again, or setting false, raises nothing.
            protected set
            {
                if (mIsSceneLoaded == value)
                {
                    return;
                }

                mIsSceneLoaded = value;

                if (mIsSceneLoaded)
                {
                    RaiseSceneLoaded();
                }
            }
        }

        private bool mHasSceneLoadingFailed;
        public bool HasSceneLoadingFailed
        {
            get { return mHasSceneLoadingFailed; }
            // Unlike IsSceneLoaded, this raises SceneLoadingFailed on every change, both when
            // failure is set and when it is cleared, so handlers must read the property to know
            // which happened.
            protected set
            {
                if (mHasSceneLoadingFailed == value)
                {
                    return;
                }

                mHasSceneLoadingFailed = value;
                RaiseSceneLoadingFailed();
            }
        }

        public Size ViewportSize
        {
            get;
            protected set;
        }

        protected WriteableBitmap mCurrentFrame;
        public WriteableBitmap CurrentFrame
        {
            get { return mCurrentFrame; }
        }

        /// <summary>
        /// Each read builds a new state object and lets every manipulator write its part into it.
        /// With no manipulators, the result is an empty state.
        /// </summary>
        public SceneNavigationState NavigationState
        {
            get
            {
                var state = new SceneNavigationState();
                foreach (var manipulator in mSceneManipulators)
                {
                    manipulator.SaveState(state);
                }

                return state;
            }
        }

        public event SingleValueArgsEventHandler<BitmapSource> CurrentFrameChanged;

        public event EventHandler LongRunningOperationStarted;
        public event EventHandler LongRunningOperationFinished;

        public event EventHandler<ShowNotificationEventArgs> ShowNotification;
        public event EventHandler HideNotification;

        public event EventHandler SceneLoaded;
        public event EventHandler SceneLoadingFailed;

        public VisualizerBase()
        {
            mModelRenderingSettings = new ModelRenderingSettings();
            mSceneManipulators = Enumerable.Empty<ISceneManipulator>();
        }

        protected abstract void OnRefreshFrameRequired();
        protected abstract Task ReloadSceneAsync();

        #region IViewport

        public bool KeyDown(KeyInputEvent keyInputEvent)
        {
            // Before a scene is loaded, the event is reported as unhandled and no manipulator sees
            // it.
            if (!IsSceneLoaded)
            {
                return false;
            }

            // The flags are combined with |= rather than a short-circuiting operator, so every
            // manipulator sees the event even after one has asked for a redraw. At most one
            // refresh follows each event.
            var isViewportUpdateRequired = default(bool);
            foreach (var manipulator in mSceneManipulators)
            {
                isViewportUpdateRequired |= manipulator.KeyDown(keyInputEvent);
            }

            if (isViewportUpdateRequired)
            {
                OnRefreshFrameRequired();
            }
            return true;
        }

        public bool KeyUp(KeyInputEvent keyInputEvent)
        {
            if (!IsSceneLoaded)
            {
                return true;
            }

            var isViewportUpdateRequired = default(bool);
            foreach (var manipulator in mSceneManipulators)
            {
                isViewportUpdateRequired |= manipulator.KeyUp(keyInputEvent);
            }

            if (isViewportUpdateRequired)
            {
                OnRefreshFrameRequired();
            }
            return true;
        }

        public bool MouseWheel(MouseWheelInputEvent mouseWheelInputEvent)
        {
            if (!IsSceneLoaded)
            {
                return false;
            }

            var isViewportUpdateRequired = default(bool);
            foreach (var manipulator in mSceneManipulators)
            {
                isViewportUpdateRequired |= manipulator.MouseWheel(mouseWheelInputEvent);
            }

            if (isViewportUpdateRequired)
            {
                OnRefreshFrameRequired();
            }
            return true;
        }

        public bool MouseMove(MouseMoveInputEvent mouseMoveInputEvent)
        {
            if (!IsSceneLoaded)
            {
                return false;
            }

            var isViewportUpdateRequired = default(bool);
            foreach (var manipulator in mSceneManipulators)
            {
                isViewportUpdateRequired |= manipulator.MouseMove(mouseMoveInputEvent);
            }

            if (isViewportUpdateRequired)
            {
                OnRefreshFrameRequired();
            }
            return true;
        }

        public bool MouseButtonDown(MouseButtonInputEvent mouseInputEvent)
        {
            if (!IsSceneLoaded)
            {
                return false;
            }

            var isViewportUpdateRequired = default(bool);
            foreach (var manipulator in mSceneManipulators)
            {
                isViewportUpdateRequired |= manipulator.MouseButtonDown(mouseInputEvent);
            }

            if (isViewportUpdateRequired)
            {
                OnRefreshFrameRequired();
            }
            return true;
        }

        public bool MouseButtonUp(MouseButtonInputEvent mouseInputEvent)
        {
            if (!IsSceneLoaded)
            {
                return false;
            }

            var isViewportUpdateRequired = default(bool);
            foreach (var manipulator in mSceneManipulators)
            {
                isViewportUpdateRequired |= manipulator.MouseButtonUp(mouseInputEvent);
            }

            if (isViewportUpdateRequired)
            {
                OnRefreshFrameRequired();
            }
            return true;
        }

        #endregion IViewport

        /// <summary>
        /// Applies the state to every manipulator and then always requests a refresh, even when
        /// nothing changed.
        /// </summary>
        public void SetNavigationState(SceneNavigationState navigationState)
        {
            foreach (var manipulator in mSceneManipulators)
            {
                manipulator.SetState(navigationState);
            }

            OnRefreshFrameRequired();
        }

        public void ResetNavigationState()
        {
            SetNavigationState(mInitialNavigationState);
        }

        protected WriteableBitmap CreateFrameBitmap()
        {
            var size = ViewportSize;
            // Bgra32 uses 4 bytes per pixel at 96 DPI, so an 800x600 viewport gives a stride of
            // 3,200 bytes and 1,920,000 bytes of pixel data.
            return new WriteableBitmap(size.Width, ViewportSize.Height, 96.0, 96.0, PixelFormats.Bgra32, null);
        }

        protected void InitializeSceneManipulators(SceneContext sceneContext)
        {
            // The order is light, environment, camera. The two loops that follow make every
            // Initialize call finish before the first Start call.
            mSceneManipulators = new ISceneManipulator[]
            {
                new LightController(),
                new EnvironmentController(),
                new CameraController()
            };
            foreach (var manipulator in mSceneManipulators)
            {
                manipulator.Initialize(mModelRenderingSettings, sceneContext);
            }

            foreach (var manipulator in mSceneManipulators)
            {
                manipulator.Start();
            }
        }

        /// <summary>
        /// After each manipulator is disposed, the field is reset to an empty sequence. Later
        /// input, NavigationState reads and a second call then touch no disposed object.
        /// </summary>
        protected void DisposeManipulators()
        {
            foreach (var manipulator in mSceneManipulators)
            {
                manipulator.Dispose();
            }
            mSceneManipulators = Enumerable.Empty<ISceneManipulator>();
        }

        #region Raise events

        protected void RaiseCurrentFrameChanged(WriteableBitmap frame)
        {
            // The delegate is copied to a local before the null check, so an unsubscribe on
            // another thread between the check and the call cannot cause a NullReferenceException.
            var handler = CurrentFrameChanged;
            if (handler != null)
            {
                handler(this, new SingleValueEventArgs<BitmapSource>(frame));
            }
        }

        protected void RaiseLongRunningOperationStarted()
        {
            var handler = LongRunningOperationStarted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected void RaiseLongRunningOperationFinished()
        {
            var handler = LongRunningOperationFinished;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected void RaiseShowNotification(ShowNotificationEventArgs args)
        {
            var handler = ShowNotification;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected void RaiseHideNotification()
        {
            var handler = HideNotification;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseSceneLoaded()
        {
            var handler = SceneLoaded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseSceneLoadingFailed()
        {
            var handler = SceneLoadingFailed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion Raise events

        #region Handle settings changes
        
        /// <summary>
        /// Setting changes are ignored until a scene is loaded.
        /// </summary>
        protected void HandleRenderingSettingsParamValueChanged(ParamValueChangedEventArgs e)
        {
            if (!IsSceneLoaded)
            {
                return;
            }

            // A new custom geometry path reloads the scene only when custom geometry is already
            // the source. Otherwise the source type is switched to Custom on the dispatcher, and
            // the method returns without reloading.
            if (ModelRenderingSettingsParams.IsCustomGeometryFilePath(e.ParamDescriptor))
            {
                if (ModelRenderingSettingsParams.GeometrySourceType(mModelRenderingSettings) == GeometrySourceType.Custom)
                {
                    // The returned task is not awaited, so this handler returns while the reload
                    // is still running.
                    ReloadSceneAsync();
                    return;
                }

                mDispatcher.Invoke(() =>
                {
                    ModelRenderingSettingsParams.SetGeometrySourceType(mModelRenderingSettings, GeometrySourceType.Custom);
                });
                return;
            }
            else if (ModelRenderingSettingsParams.IsBuildInGeometryType(e.ParamDescriptor))
            {
                // With built-in geometry already selected, only a switch to or from the shader
                // ball reloads the scene. A change between two other built-in types ends the
                // method with neither a reload nor a refresh.
                if (ModelRenderingSettingsParams.GeometrySourceType(mModelRenderingSettings) == GeometrySourceType.BuildIn)
                {
                    if (ModelRenderingSettingsParams.BuildInGeometryType(mModelRenderingSettings) == BuildInGeometryType.ConnecterShaderball
                        || e.OldValueAs<BuildInGeometryType>() == BuildInGeometryType.ConnecterShaderball)
                    {
                        ReloadSceneAsync();
                        return;
                    }
                }
                else
                {
                    mDispatcher.Invoke(() =>
                    {
                        ModelRenderingSettingsParams.SetGeometrySourceType(mModelRenderingSettings, GeometrySourceType.BuildIn);
                    });
                    return;
                }
            }
            else if (ModelRenderingSettingsParams.IsGeometrySourceType(e.ParamDescriptor))
            {
                // A change of the geometry source type itself always reloads the scene.
                ReloadSceneAsync();
                return;
            }
            else
            {
                // Any other setting only needs the current scene redrawn.
                OnRefreshFrameRequired();
            }
        }
        
        #endregion Handle settings changes
        
        #region IDisposable overrides
        
        /// <summary>
        /// Empty here; overrides release their resources when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            // The flag turns repeated Dispose calls into no-ops. It is set only after
            // Dispose(true) returns, so if an override throws, the flag stays false.
            if (mIsDisposed)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
            mIsDisposed = true;
        }
        #endregion
    }
}
