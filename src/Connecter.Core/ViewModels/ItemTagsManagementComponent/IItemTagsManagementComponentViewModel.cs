/*
 * Tag management for a set of items. It is initialized with the items, handles keys with
 * modifiers, raises close and search-box focus requests, and has calls for window closing and
 * disposal.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    public interface IItemTagsManagementComponentViewModel : ICloseRequestViewModel
    {
        IViewModelRequest FocusSearchBoxRequest { get; }
        void Initialize(IEnumerable<IBaseItem> items);
        void OnKeyDown(Key key, ModifierKeys activeModifiers);
        void OnClosingWindow();
        void Dispose();
    }
}
