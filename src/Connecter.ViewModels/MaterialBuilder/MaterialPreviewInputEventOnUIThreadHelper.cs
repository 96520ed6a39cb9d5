/*
 * Sends preview events and actions straight to the viewport view model on the caller's thread. It
 * has the same interface as the queued helper, but ConsumeEvents and Stop do nothing because there
 * is no queue.
 */
namespace Connecter.ViewModels.MaterialBuilder
{
    using System;
    using System.Threading.Tasks;
    using Connecter.Services;

    internal class MaterialPreviewInputEventOnUIThreadHelper : IMaterilPreviewsInputEventHelper, IDispatcher
    {
        readonly MaterialBuilderInteractiveViewportViewModel mInteractiveViewportViewModel;

        public MaterialPreviewInputEventOnUIThreadHelper(MaterialBuilderInteractiveViewportViewModel interactiveViewportViewModel)
        {
            mInteractiveViewportViewModel = interactiveViewportViewModel;
        }

        public void Invoke(Action action)
        {
            // Wrapped in InvokeActionEvent, so the dispatcher receives the same event type the
            // queued helper sends.
            MaterialVisualizerEventDispatcher.DispatchToMaterialBuilder(mInteractiveViewportViewModel, new InvokeActionEvent(action));
        }

        public async Task AddAndWaitForConsumptionAsync(object evnt)
        {
            // Runs synchronously with no await. The returned task is already complete, and any
            // exception thrown by dispatch is stored in that task instead of being thrown to the
            // caller.
            MaterialVisualizerEventDispatcher.DispatchToMaterialBuilder(mInteractiveViewportViewModel, evnt);
        }

        public void AddRange(System.Collections.Generic.IEnumerable<object> evnts)
        {
            foreach (var evnt in evnts)
            {
                MaterialVisualizerEventDispatcher.DispatchToMaterialBuilder(mInteractiveViewportViewModel, evnt);
            }
        }

        public void ConsumeEvents() { }
        public void Stop() { }
    }
}
