/*
 * Contract for a disposable scene renderer: it is prepared with a viewport size and model
 * settings, and loads the scene either synchronously or as a task, with cancellation. It then
 * renders frames into a WriteableBitmap passed by ref, so an implementation may replace the
 * caller's bitmap, or it returns a preview image. Its events ask the host to refresh and to show
 * or hide notifications.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter.Components.ModelsVisualizer
{
    internal interface ISceneRenderer : IDisposable
    {
        SceneContext SceneContext { get; }
        event EventHandler RequiresRefresh;
        event EventHandler<ShowNotificationEventArgs> ShowNotification;
        event EventHandler HideNotification;
        void PrepareRendering(Size viewportSize, ModelRenderingSettings modelRenderingSettings);
        void LoadScene(CancellationToken cancellation);
        Task LoadSceneAsync(CancellationToken cancellation);
        void Render(int timeValue, ref WriteableBitmap image);
        BitmapSource RenderPreview(int timeValue);
    }
}
