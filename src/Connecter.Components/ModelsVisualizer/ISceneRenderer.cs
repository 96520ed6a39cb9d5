/*
 * Contract for the renderer that prepares a viewport, loads a scene synchronously or
 * asynchronously with cancellation, renders frames into a WriteableBitmap or previews as a
 * BitmapSource, switches animation mode and saves settings. Its events ask the host to refresh, to
 * show or hide notifications, and mark long-running work.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using OpenTK;
using System.Drawing;
using System.Windows.Media.Imaging;
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer
{                                        
    internal interface ISceneRenderer : System.IDisposable
    {
        #region Events
        event EventHandler RequiresRefresh;

        event EventHandler<ShowNotificationEventArgs> ShowNotification;
        event EventHandler HideNotification;

        event EventHandler LongRunningOperationStarted;
        event EventHandler LongRunningOperationFinished;
        #endregion

        #region Properties
        SceneContext SceneContext { get; }
        AnimationInfo AnimationInfo { get; }
        ISceneState SceneState { get; }
        #endregion

        #region Methods
        void PrepareRendering(System.Drawing.Size viewportSize, ModelRenderingSettings modelRenderingSettings);
        LoadSceneVisualizerResult LoadScene(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation);
        Task<LoadSceneVisualizerResult> LoadSceneAsync(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation);

        /// <summary>
        /// Entering returns a bool while exiting returns nothing, so only entry reports a result.
        /// </summary>
        bool EnterAnimationMode();
        void ExitAnimationMode();

        /// <summary>
        /// image is passed by ref, so the implementation may assign a different bitmap to the
        /// caller's variable.
        /// </summary>
        void Render(int timeValue, ref WriteableBitmap image);
        BitmapSource RenderPreview(int timeValue, Size previewSize);

        void SaveSettings();
        #endregion
    }
}
