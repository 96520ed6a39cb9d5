using Connecter.Composition;
using Connecter.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Views {
    internal class ContextMenuElementDataTemplateSelector : DataTemplateSelector {
        /// <summary>
        /// The checks run in order and the first match wins, so a type deriving from one tested
        /// later must be tested earlier. A missing resource or an unmatched item returns null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            if (item is SeparatorViewModel) {
                return Application.Current.TryFindResource("SeparatorViewModelDataTemplate") as DataTemplate;
            }
            if (item is CheckBoxViewModelCommand) {
                return Application.Current.TryFindResource("CheckBoxViewModelCommandDataTemplate") as DataTemplate;
            }
            if (item is CheckableCommandViewModel) {
                return Application.Current.TryFindResource("CheckableCommandViewModelDataTemplate") as DataTemplate;
            }
            if (item is CommandGroupViewModel) {
                return Application.Current.TryFindResource("CommandGroupViewModelDataTemplate") as DataTemplate;
            }
            if (item is CommonCommandViewModelBase) {
                return Application.Current.TryFindResource("CommandViewModelDataTemplate") as DataTemplate;
            }
            if (item is CommandSectiionViewModel) {
                return Application.Current.TryFindResource("CommandSectiionDataTemplate") as DataTemplate;
            }
            if (item is ViewModelCommandGroup) {
                return Application.Current.TryFindResource("ViewModelCommandGroupTemplate") as DataTemplate;
            }
            if (item is IViewModelCommand) {
                return Application.Current.TryFindResource("ViewModelCommandDataTemplate") as DataTemplate;
            }
            // The items context menu's elements (their classes are internal to the view models)
            // tell their kind by ElementType.
            if (item is IItemsContextMenuElementViewModel) {
                switch (((IItemsContextMenuElementViewModel)item).ElementType) {
                    case ItemsContextMenuElementType.Command:
                        return Application.Current.TryFindResource("ItemsContextMenuCommandDataTemplate") as DataTemplate;
                    case ItemsContextMenuElementType.CommandGroup:
                        return Application.Current.TryFindResource("ItemsContextMenuCommandGroupDataTemplate") as DataTemplate;
                    case ItemsContextMenuElementType.VisualCommand:
                        return Application.Current.TryFindResource("ItemsContextMenuVisualCommandDataTemplate") as DataTemplate;
                }
            }
            return null;
        }
    }

    public partial class ContextMenuView : UserControl {
        public ContextMenuView(string contextMenuViewModelName) {
            // The view model is set in the constructor, so DataContext exists before
            // ContextMenuBase subscribes to its CloseRequest.
            InitializeComponent();
            SetViewModel(contextMenuViewModelName);
        }

        public IContextMenuViewModel<TTarget> ContextMenuViewModel<TTarget>() {
            // A DataContext of another type throws InvalidCastException. A null DataContext
            // returns null.
            return (IContextMenuViewModel<TTarget>)DataContext;
        }

        /// <summary>
        /// Only a DataContext deriving from BaseViewModel is disposed. Anything else is left as it
        /// is.
        /// </summary>
        public void DisposeViewModel() {
            (DataContext as BaseViewModel)?.Dispose();
        }

        private void SetViewModel(string contextMenuViewModelName) {
            ViewModelLocator.SetNonSharedViewModel(this, contextMenuViewModelName);
        }
    }
}
