using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using Connecter.Services;
using Connecter.Model.Items;
using Connecter.UI;
using Connecter.Model.BusinessObjects;
using Connecter.Composition;
using System.Windows.Threading;

namespace Connecter.ViewModels
{
    /// <summary>
    /// The manage custom properties window view model.
    /// </summary>
    /// <see cref="WindowAwareViewModelBase" />
    [ExportViewModel("ManageCustomPropertiesViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ManageCustomPropertiesViewModel : WindowAwareViewModelBase
    {
        /// <summary>
        /// The custom property definitions
        /// </summary>
        private readonly ObservableCollectionEx<CustomPropertyDefinitionViewModel> mCustomPropertyDefinitions;

        /// <summary>
        /// The custom property definitions collection view
        /// </summary>
        private readonly ListCollectionView mCustomPropertyDefinitionsCollectionView;

        /// <summary>
        /// Gets the message dialog.
        /// </summary>
        /// <value>
        /// The message dialog.
        /// </value>
        internal IMessageDialog MessageDialog
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the dispatcher.
        /// </summary>
        /// <value>
        /// The dispatcher.
        /// </value>
        internal IDispatcherService Dispatcher
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the settings dialog.
        /// </summary>
        /// <value>
        /// The settings dialog.
        /// </value>
        internal ISettingsDialog SettingsDialog
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the popup notifications queue.
        /// </summary>
        /// <value>
        /// The popup notifications queue.
        /// </value>
        internal IPopupNotificationsQueue PopupNotificationsQueue
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the item custom properties manager.
        /// </summary>
        /// <value>
        /// The item custom properties manager.
        /// </value>
        internal IItemCustomPropertiesManager ItemCustomPropertiesManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the custom property definitions container.
        /// </summary>
        /// <value>
        /// The custom property definitions container.
        /// </value>
        internal ICustomPropertyDefinitionsContainer CustomPropertyDefinitionsContainer
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the add custom property definition presenter service.
        /// </summary>
        /// <value>
        /// The add custom property definition presenter service.
        /// </value>
        internal IAddCustomPropertyDefinitionPresenterService AddCustomPropertyDefinitionPresenterService
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the add shared custom property definition presenter service.
        /// </summary>
        /// <value>
        /// The add shared custom property definition presenter service.
        /// </value>
        internal IAddSharedCustomPropertyDefinitionPresenterService AddSharedCustomPropertyDefinitionPresenterService
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the custom property definitions.
        /// </summary>
        /// <value>
        /// The custom property definitions.
        /// </value>
        public ICollectionView CustomPropertyDefinitions
        {
            get { return mCustomPropertyDefinitionsCollectionView; }
        }

        /// <summary>
        /// Gets the add new custom property command.
        /// </summary>
        /// <value>
        /// The add new custom property command.
        /// </value>
        public DelegateCommand AddNewCustomPropertyCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Action for add new custom property command.
        /// </summary>
        private async void AddNewCustomPropertyCommandAction()
        {
            try
            {
                HideWindow();

                await AddCustomPropertyDefinitionPresenterService.ShowAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while adding custom property");
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
            finally
            {
                ShowWindow();
            }
        }

        /// <summary>
        /// Gets the add new shared custom property command.
        /// </summary>
        /// <value>
        /// The add new shared custom property command.
        /// </value>
        public DelegateCommand AddNewSharedCustomPropertyCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Action for add new shared custom property command.
        /// </summary>
        private async void AddNewSharedCustomPropertyCommandAction()
        {
            try
            {
                HideWindow();

                await AddSharedCustomPropertyDefinitionPresenterService.ShowAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while adding custom property");
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
            finally
            {
                ShowWindow();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManageCustomPropertiesViewModel"/> class.
        /// </summary>
        /// <param name="messageDialog">The message dialog.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <param name="settingsDialog">The settings dialog.</param>
        /// <param name="popupNotificationsQueue">The popup notifications queue.</param>
        /// <param name="itemCustomPropertiesManager">The item custom properties manager.</param>
        /// <param name="customPropertyDefinitionsContainer">The custom property definitions container.</param>
        /// <param name="addCustomPropertyDefinitionPresenterService">The add custom property definition presenter service.</param>
        /// <param name="addSharedCustomPropertyDefinitionPresenterService">The add shared custom property definition presenter service.</param>
        [ImportingConstructor]
        public ManageCustomPropertiesViewModel(IMessageDialog messageDialog,
                                             IDispatcherService dispatcher,
                                             ISettingsDialog settingsDialog,
                                             IPopupNotificationsQueue popupNotificationsQueue,
                                             IItemCustomPropertiesManager itemCustomPropertiesManager,
                                             ICustomPropertyDefinitionsContainer customPropertyDefinitionsContainer,
                                             IAddCustomPropertyDefinitionPresenterService addCustomPropertyDefinitionPresenterService,
                                             IAddSharedCustomPropertyDefinitionPresenterService addSharedCustomPropertyDefinitionPresenterService)

        {
            Dispatcher = dispatcher;
            MessageDialog = messageDialog;
            SettingsDialog = settingsDialog;
            PopupNotificationsQueue = popupNotificationsQueue;
            ItemCustomPropertiesManager = itemCustomPropertiesManager;
            CustomPropertyDefinitionsContainer = customPropertyDefinitionsContainer;
            AddCustomPropertyDefinitionPresenterService = addCustomPropertyDefinitionPresenterService;
            AddSharedCustomPropertyDefinitionPresenterService = addSharedCustomPropertyDefinitionPresenterService;

            // Rows are built from the container's contents at construction; later changes arrive
            // only through the EntitiesAdded and EntitiesRemoved handlers subscribed below. A
            // definition added between this snapshot and the subscription would not appear.
            mCustomPropertyDefinitions = new ObservableCollectionEx<CustomPropertyDefinitionViewModel>(CustomPropertyDefinitionsContainer.Select(d => new CustomPropertyDefinitionViewModel(this, d)));

            // The view is built over the observable collection, so rows added or removed later
            // show up in the bound list without rebuilding it.
            mCustomPropertyDefinitionsCollectionView = new ListCollectionView(mCustomPropertyDefinitions);

            AddNewCustomPropertyCommand = new DelegateCommand(AddNewCustomPropertyCommandAction);
            AddNewSharedCustomPropertyCommand = new DelegateCommand(AddNewSharedCustomPropertyCommandAction);

            // These handlers hold this view model alive through the container; OnDispose must
            // remove both.
            CustomPropertyDefinitionsContainer.EntitiesAdded += OnCustomPropertyDefinitionsContainerEntitiesAddedEventHandler;
            CustomPropertyDefinitionsContainer.EntitiesRemoved += OnCustomPropertyDefinitionsContainerEntitiesRemovedEventHandler;
        }

        /// <summary>
        /// To be called when the window is opened. Derived classes should override this method instead of attaching to the window's Opened event
        /// </summary>
        public override void OnWindowOpened()
        {
            base.OnWindowOpened();

            // Availability is checked before permissions, so when both fail the user sees only the
            // not-available message. The message call is not awaited, so the window closes without
            // waiting for the dialog.
            if (!ItemCustomPropertiesManager.IsAvailable)
            {
                MessageDialog.ShowCustomPropertiesNotAvailableMessageAsync();

                CloseWindow();

                return;
            }

            // Reached only when the feature is available; a user without permission to manage
            // definitions gets a message and the window closes.
            if (!ItemCustomPropertiesManager.HasPermissionsToManageDefinitions)
            {
                MessageDialog.ShowInsufficientPermissionsAync();

                CloseWindow();

                return;
            }
        }

        /// <summary>
        /// Removes the vm.
        /// </summary>
        /// <param name="vm">The vm.</param>
        private void RemoveVM(CustomPropertyDefinitionViewModel vm)
        {
            // The row is removed from the list before it is disposed, so the bound view stops
            // showing it before its NameChanged handler is detached.
            mCustomPropertyDefinitions.Remove(vm);
            vm.Dispose();
        }

        /// <summary>
        /// Event handler. Called by CustomPropertyDefinitionsContainer for entities added events.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnCustomPropertyDefinitionsContainerEntitiesAddedEventHandler(object sender, SingleValueEventArgs<System.Collections.Generic.IEnumerable<ICustomPropertyDefinition>> e)
        {
            // Container events may come from a worker thread; the collection bound to the view is
            // changed only on the dispatcher. One row is added per definition, with no check for a
            // row that already exists for the same definition.
            Dispatcher.SendWorkAsync(() =>
            {
                foreach(var definition in e.Value)
                {
                    mCustomPropertyDefinitions.Add(new CustomPropertyDefinitionViewModel(this, definition));
                }

            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Event handler. Called by CustomPropertyDefinitionsContainer for entities removed events.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnCustomPropertyDefinitionsContainerEntitiesRemovedEventHandler(object sender, SingleValueEventArgs<System.Collections.Generic.IEnumerable<ICustomPropertyDefinition>> e)
        {
            Dispatcher.SendWorkAsync(() =>
            {
                foreach(var definition in e.Value)
                {
                    // Rows are matched by reference, not by name or id, so only the same
                    // definition instance the row was built from is found. A definition with no
                    // row is skipped.
                    var vm = mCustomPropertyDefinitions.FirstOrDefault(d => ReferenceEquals(d.CustomPropertyDefinition, definition));

                    if (vm != null)
                        RemoveVM(vm);
                }
                
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Called when the <see cref="BaseViewModel.IsDisposed" /> changes to true, this method allow active classes to free up resources etc.
        /// </summary>
        /// <remarks>It is guaranteed to never be called more than once.</remarks>
        protected override void OnDispose()
        {
            base.OnDispose();

            // The container handlers are detached before the rows are disposed, so an event cannot
            // add a new row after this loop has run.
            CustomPropertyDefinitionsContainer.EntitiesAdded -= OnCustomPropertyDefinitionsContainerEntitiesAddedEventHandler;
            CustomPropertyDefinitionsContainer.EntitiesRemoved -= OnCustomPropertyDefinitionsContainerEntitiesRemovedEventHandler;

            // Each row unsubscribes from its definition's NameChanged here; the collection itself
            // is not cleared.
            foreach (var employeeViewModel in mCustomPropertyDefinitions)
                employeeViewModel.Dispose();
        }
    }
}
