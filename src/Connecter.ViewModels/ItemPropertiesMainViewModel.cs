/*
 * Shows or hides the property panels for the selected items, in step with the file-details panel.
 * A change to the shared UIState's IsFileDetailsPanelVisible switches between two handlers. On
 * show, the panel subscribes to selection changes and ItemExtensionChanged messages. On hide, it
 * unsubscribes from both, resets the flags and clears every imported properties view model. Each
 * refresh passes the current selection to all imported view models. It then folds their IsVisible
 * values into two bindable flags, grouped by PropertiesCategory.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Services;
using Connecter.Model;
using System.ComponentModel.Composition;
using Connecter.Composition;
using Connecter.Model.Items;

namespace Connecter.ViewModels
{
    /// <summary>
    /// With the MEF Shared policy there is one instance per container, so the constructor's
    /// subscriptions are also made once per container.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportViewModel("ItemPropertiesMainViewModel")]
    class ItemPropertiesMainViewModel : BaseViewModel
    {
        private readonly UIState mUIState;
        private readonly IDispatcherService mDispatcher;
        private readonly ICurrentStateService mStateService;
        /// <summary>
        /// These are all exported properties view models. Every one receives the selection, and its
        /// PropertiesCategory decides which flag, if any, its visibility feeds.
        /// </summary>
        private readonly IEnumerable<IItemPropertiesViewModel> mViewModels;

        private bool mIsModelOrImageViewModelVisible;
        public bool IsModelOrImageViewModelVisible
        {
            get
            {
                return this.mIsModelOrImageViewModelVisible;
            }

            private set
            {
                // PropertyChanged is raised only when the value really changes.
                if (this.mIsModelOrImageViewModelVisible == value) return;

                this.mIsModelOrImageViewModelVisible = value;

                this.OnPropertyChanged("IsModelOrImageViewModelVisible");
            }
        }

        private bool mIsExternalFilesViewModelVisible;
        public bool IsExternalFilesViewModelVisible
        {
            get
            {
                return this.mIsExternalFilesViewModelVisible;
            }

            private set
            {
                if (this.mIsExternalFilesViewModelVisible == value) return;

                this.mIsExternalFilesViewModelVisible = value;

                this.OnPropertyChanged("IsExternalFilesViewModelVisible");
            }
        }

        [ImportingConstructor]
        public ItemPropertiesMainViewModel(
            IDispatcherService dispatcher,
            ICurrentStateService stateService,
            [ImportMany] IEnumerable<IItemPropertiesViewModel> viewModels
            )
        {
            this.mUIState = UIState.Instance;
            this.mDispatcher = dispatcher;
            this.mStateService = stateService;
            this.mViewModels = viewModels;

            // This subscription is never removed here. It drives every show and hide transition
            // that follows.
            this.mUIState.PropertyChanged += this.OnUIStatePropertyChangedEventHandler;

            // The selection is subscribed here only if the panel starts out visible. Otherwise
            // HandleFileDetailsPanelShown subscribes it later.
            if (this.mUIState.IsFileDetailsPanelVisible)
                this.mStateService.ItemsSelection.ItemsSelectionChanged += this.OnItemsSelectionChangedEventHandler;

            MessageBus.RegisterEventHandler<ItemExtensionChanged>(this.OnItemExtensionChangedDomainEventHandler);
        }

        /// <summary>
        /// Both flags are reset, then each matching view model's IsVisible is ORed in. For example,
        /// with a hidden model view model and a visible image view model, the flag goes false ||
        /// false = false, then false || true = true. A flag can raise a change to false just before
        /// being set back to true.
        /// </summary>
        private void RefreshSelectedItems()
        {
            this.IsExternalFilesViewModelVisible = false;
            this.IsModelOrImageViewModelVisible = false;

            foreach (IItemPropertiesViewModel vm in this.mViewModels)
            {
                // The selection is passed on before IsVisible is read, so each flag reflects
                // visibility after that view model has updated.
                vm.ShowProperties(this.mStateService.ItemsSelection);

                if (vm.PropertiesCategory == ItemPropertiesCategories.ModelItemProperties
                    || vm.PropertiesCategory == ItemPropertiesCategories.ImageItemProperties)
                {
                    this.IsModelOrImageViewModelVisible = this.IsModelOrImageViewModelVisible
                        || vm.IsVisible;
                }

                if (vm.PropertiesCategory == ItemPropertiesCategories.ExternalFiles)
                {
                    this.IsExternalFilesViewModelVisible = this.IsExternalFilesViewModelVisible
                        || vm.IsVisible;
                }
            }
        }

        /// <summary>
        /// Both event sources are unsubscribed first, so no refresh runs while the panel is hidden.
        /// </summary>
        private void HandleFileDetailsPanelHidden()
        {
            MessageBus.UnregisterEventHandler<ItemExtensionChanged>(this.OnItemExtensionChangedDomainEventHandler);
            this.mStateService.ItemsSelection.ItemsSelectionChanged -= this.OnItemsSelectionChangedEventHandler;

            this.IsExternalFilesViewModelVisible = false;
            this.IsModelOrImageViewModelVisible = false;

            foreach (IItemPropertiesViewModel vm in this.mViewModels)
            {
                vm.ClearProperties();
            }
        }

        private void HandleFileDetailsPanelShown()
        {
            // With an empty selection no refresh runs, and the view models are not asked to show
            // anything.
            if (this.mStateService.ItemsSelection.SelectedItems.Any())
                RefreshSelectedItems();

            this.mStateService.ItemsSelection.ItemsSelectionChanged += this.OnItemsSelectionChangedEventHandler;

            MessageBus.RegisterEventHandler<ItemExtensionChanged>(this.OnItemExtensionChangedDomainEventHandler);
        }

        void OnItemsSelectionChangedEventHandler(object sender, ItemsSelectionChangedEventArgs e)
        {
            this.RefreshSelectedItems();
        }

        void OnItemExtensionChangedDomainEventHandler(ItemExtensionChanged evnt)
        {
            // The refresh is queued on the dispatcher. Panel visibility and the selection are
            // checked when it runs, because either may change after the message arrives.
            this.mDispatcher.BeginInvoke(() =>
            {
                if (this.mUIState.IsFileDetailsPanelVisible
                    && this.mStateService.ItemsSelection.HasSelectedItems)
                {
                    this.RefreshSelectedItems();
                }
            });
        }

        void OnUIStatePropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // nameof gives "IsFileDetailsPanelVisible", which matches the property name that
            // UIState reports.
            if(e.PropertyName == nameof(this.mUIState.IsFileDetailsPanelVisible))
            {
                if(this.mUIState.IsFileDetailsPanelVisible == true)
                {
                    this.HandleFileDetailsPanelShown();
                }
                else
                {
                    this.HandleFileDetailsPanelHidden();
                }
            }
        }
    }
}
