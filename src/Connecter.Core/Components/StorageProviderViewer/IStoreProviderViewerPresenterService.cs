/*
 * Contract for showing the storage provider viewer window, tied to a dispatcher.
 */
namespace Connecter.Components.StorageProviderViewer
{
    public interface IStoreProviderViewerPresenterService : IDispatcherObject<IStoreProviderViewerPresenterService>
    {
        void Show();
    }
}
