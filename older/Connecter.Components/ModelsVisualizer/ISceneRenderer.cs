/*
 * Declares a scene renderer: setup with viewport size and settings, cancellable loading that
 * yields a SceneContext, rendering into a WriteableBitmap or a preview BitmapSource, and
 * unloading. Render takes the bitmap by ref, so an implementation can replace it. Events ask for a
 * refresh and show or hide notifications.
 */
using OpenTK.Graphics;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Collections.Immutable;
using Connecter.Model;
using System.Drawing;

namespace Connecter.Model.ModelsVisualizer
{
    interface ISceneRenderer
    {
        event EventHandler RequiresRefresh;
        event EventHandler<ShowNotificationEventArgs> ShowNotification;
        event EventHandler HideNotification;

        void PrepareRendering(Size viewportSize, 
                              ModelRenderingSettings modelRenderingSettings,
                              IModelVisualizerSettingsProvider settingsProvider);
        Task<SceneContext> LoadSceneAsync(CancellationToken cancellation);
        void Render(ref WriteableBitmap image);

        BitmapSource RenderPreview();
        void UnloadScene();
    }
}
