using System;
using System.Threading.Tasks;
using sybelio.Presentation.WPF.Commands;
using Connecter.Model.Items;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.UI;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
    /// <summary>
    /// The shared custom property definition view model.
    /// </summary>
    /// <seealso cref="Connecter.ViewModels.BaseViewModel" />
    internal class CustomPropertyDefinitionViewModel : BaseViewModel
    {
        /// <summary>
        /// The parent VM
        /// </summary>
        private readonly ManageCustomPropertiesViewModel mParent;

        /// <summary>
        /// The name
        /// </summary>
        private string mName;

        /// <summary>
        /// The custom property definition
        /// </summary>
        internal ICustomPropertyDefinition CustomPropertyDefinition
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the message dialog.
        /// </summary>
        /// <value>
        /// The message dialog.
        /// </value>
        internal IMessageDialog MessageDialog
        {
            // Forwarded from the parent screen so every row uses the same dialog service instance
            // the screen was composed with; the row holds no service of its own.
            get { return mParent.MessageDialog; }
        }

        /// <summary>
        /// Gets the dispatcher.
        /// </summary>
        /// <value>
        /// The dispatcher.
        /// </value>
        internal IDispatcherService Dispatcher
        {
            get { return mParent.Dispatcher; }
        }

        /// <summary>
        /// Gets the settings dialog.
        /// </summary>
        /// <value>
        /// The settings dialog.
        /// </value>
        internal ISettingsDialog SettingsDialog
        {
            get { return mParent.SettingsDialog; }
        }

        /// <summary>
        /// Gets the popup notifications queue.
        /// </summary>
        /// <value>
        /// The popup notifications queue.
        /// </value>
        internal IPopupNotificationsQueue PopupNotificationsQueue
        {
            get { return mParent.PopupNotificationsQueue; }
        }

        /// <summary>
        /// Gets the item custom properties manager.
        /// </summary>
        /// <value>
        /// The item custom properties manager.
        /// </value>
        internal IItemCustomPropertiesManager ItemCustomPropertiesManager
        {
            get { return mParent.ItemCustomPropertiesManager; }
        }

        /// <summary>
        /// Gets the add custom property definition presenter service.
        /// </summary>
        /// <value>
        /// The add custom property definition presenter service.
        /// </value>
        internal IAddCustomPropertyDefinitionPresenterService AddCustomPropertyDefinitionPresenterService
        {
            get { return mParent.AddCustomPropertyDefinitionPresenterService;  }
        }

        /// <summary>
        /// Gets the add shared custom property definition presenter service.
        /// </summary>
        /// <value>
        /// The add shared custom property definition presenter service.
        /// </value>
        internal IAddSharedCustomPropertyDefinitionPresenterService AddSharedCustomPropertyDefinitionPresenterService
        {
            get { return mParent.AddSharedCustomPropertyDefinitionPresenterService; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return mName; }
            set
            {
                // Ordinal comparison; an unchanged name raises no change notification, so an
                // echoed rename from the definition does not refresh the binding again.
                if (string.Equals(mName, value))
                    return;

                mName = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets the edit command.
        /// </summary>
        /// <value>
        /// The edit command.
        /// </value>
        public DelegateCommand EditCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Action for the edit command.
        /// </summary>
        private async void EditCommandAction()
        {
            try
            {
                // The manage window is hidden while the edit dialog is open and restored in the
                // finally block, so it comes back even when the shared edit throws.
                mParent.HideWindow();

                // Shared definitions go to the shared presenter; every other definition uses the
                // plain presenter. A failure in the shared edit is logged and reported below,
                // because this method is async void.
                if (CustomPropertyDefinition is ISharedCustomPropertyDefinition)
                    await AddSharedCustomPropertyDefinitionPresenterService.ShowForUpdateAsync((ISharedCustomPropertyDefinition) CustomPropertyDefinition);
                else
                    await EditNonSharedPropertyAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while editing shared property");
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
            finally
            {
                mParent.ShowWindow();
            }             
        }

        /// <summary>
        /// Edits the non shared property asynchronous.
        /// </summary>
        /// <returns></returns>
        private async Task EditNonSharedPropertyAsync()
        {
            try
            {
                // Failures are logged and reported as a popup instead of propagating, because the
                // caller is an async void command handler.
                await AddCustomPropertyDefinitionPresenterService.ShowForUpdateAsync(CustomPropertyDefinition);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while editing non shared property");
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        /// <summary>
        /// Gets the delete command.
        /// </summary>
        /// <value>
        /// The delete command.
        /// </value>
        public DelegateCommand DeleteCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Action for the delete command.
        /// </summary>
        private async void DeleteCommandAction()
        {
            try
            {
                // Only a Yes result deletes; Cancel or closing the dialog leaves the definition
                // untouched. The warning text tells the user the delete removes the property from
                // every asset and cannot be undone.
                var restult = await MessageDialog.ShowQuestionWithWarningAsync("When you delete a property, it disappears from all assets using it.\nThere’s no undo!", "OK, Proceed", "Cancel");

                if (restult == MessageDialogResult.Yes)
                {
                    // The row itself is not removed here; it leaves the list when the container
                    // raises EntitiesRemoved and the parent drops the matching view model.
                    await ItemCustomPropertiesManager.DeleteCustomPropertyDefinitionAsync(CustomPropertyDefinition);

                    PopupNotificationsQueue.PushNotification("Property successfully deleted.");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while deleting property defintion");
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomPropertyDefinitionViewModel"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="customPropertyDefinition">The custom property definition.</param>
        public CustomPropertyDefinitionViewModel(ManageCustomPropertiesViewModel parent, ICustomPropertyDefinition customPropertyDefinition)
        {
            mParent = parent;
            // The name is copied once at construction and afterwards kept in step only through
            // NameChanged.
            mName = customPropertyDefinition.Name;
            CustomPropertyDefinition = customPropertyDefinition;

            EditCommand = new DelegateCommand(EditCommandAction);
            DeleteCommand = new DelegateCommand(DeleteCommandAction);

            // This subscription keeps the row reachable from the definition, so it must be removed
            // in OnDispose; the parent disposes each row when it removes it or when it is disposed
            // itself.
            CustomPropertyDefinition.NameChanged += OnCustomPropertyDefinitionNameChangedEventHandler;
        }

        /// <summary>
        /// Called when the <see cref="BaseViewModel.IsDisposed"/> changes to true, this method allow active classes to free up resources etc.
        /// </summary>
        /// <remarks>It is guaranteed to never be called more than once.</remarks>
        protected override void OnDispose()
        {
            base.OnDispose();

            CustomPropertyDefinition.NameChanged -= OnCustomPropertyDefinitionNameChangedEventHandler;
        }

        /// <summary>
        /// Event handler. Called by CustomPropertyDefinition for name changed events.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnCustomPropertyDefinitionNameChangedEventHandler(object sender, EventArgs e)
        {
            // NameChanged may be raised on another thread, so the bound Name is set through the
            // dispatcher rather than directly.
            Dispatcher.BeginInvoke(() =>
            {
                Name = CustomPropertyDefinition.Name;
            });
        }
    }
}
