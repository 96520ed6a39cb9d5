/*
 * Opens the batch rename window as a modal dialog owned by the main application window, for
 * whatever assets it receives. Both the context-menu command and the tool plugin share this one
 * service.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Diagnostics;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Views;

namespace Connecter.Components.BatchRenameAssets
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBatchRenameAssetsPresenterService))]
    internal class BatchRenameAssetsPresenterService : DispatcherObjectBase<IBatchRenameAssetsPresenterService>, IBatchRenameAssetsPresenterService
    {
        [ImportingConstructor]
        public BatchRenameAssetsPresenterService(IDispatcherService dispatcherService) : base(dispatcherService)
        {
        }

        public void Show(IEnumerable<IBaseItem> assets)
        {
            // Setting Owner to the main window keeps the dialog tied to it. ShowDialog blocks
            // until the window closes.
            var window = new BatchRenameAssetsWindow(assets) { Owner = Application.Current.MainWindow };
            window.ShowDialog();
        }
    }
}
