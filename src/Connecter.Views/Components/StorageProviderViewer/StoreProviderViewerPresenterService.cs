using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Services;
using Connecter.Views;

namespace Connecter.Components.StorageProviderViewer
{
    /// <summary>
    /// Opens the storage provider viewer window (modeless).
    /// </summary>
    [Export(typeof(IStoreProviderViewerPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class StoreProviderViewerPresenterService : DispatcherObjectBase<IStoreProviderViewerPresenterService>, IStoreProviderViewerPresenterService
    {
        [ImportingConstructor]
        public StoreProviderViewerPresenterService(IDispatcherService dispatcher) : base(dispatcher)
        {
        }

        public void Show()
        {
            var view = new StorageProviderViewerWindow
            {
                Owner = Application.Current.MainWindow
            };

            view.Show();
        }
    }
}
