/*
 * Opens a modal tag-management window for a given set of items. Show has CreateWindow build a new
 * window each call, parented to the application's main window, and then waits in ShowDialog until
 * the user closes it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;

using Connecter.Common;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Views;

namespace Connecter.Components.ItemTagsManagement
{
    /// <summary>
    /// Shared means the container hands every importer the same instance. That is harmless because
    /// the class keeps no state between calls.
    /// </summary>
    [Export(typeof(IItemTagsManagementComponentPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ItemTagsManagementComponentPresenterService : DispatcherObjectBase<IItemTagsManagementComponentPresenterService>, IItemTagsManagementComponentPresenterService
    {
        [ImportingConstructor]
        public ItemTagsManagementComponentPresenterService(IDispatcherService dispatcher)
            : base(dispatcher)
        { }

        public void Show(IEnumerable<IBaseItem> items)
        {
            var window = CreateWindow(items);
            window.ShowDialog();
        }

        ItemTagsManagementComponentWindow CreateWindow(IEnumerable<IBaseItem> items)
        {
            // Setting Owner to the main window keeps the dialog above it and ties the dialog to
            // the main window's lifetime.
            var window = new ItemTagsManagementComponentWindow(items)
            {
                Owner = Application.Current.MainWindow
            };

            return window;
        }
    }
}
