/*
 * A WPF dialog view model that either creates a new shared custom property definition or edits an
 * existing one. Initialize checks that custom properties are available and that the user may
 * manage definitions, and switches to edit mode when given a definition. Values are typed into
 * NewValueViewModel and moved into the entry list by AddValueCommand, and each entry can remove
 * itself through its parent. SaveCommand validates the input and then either sends the whole value
 * list as a new definition or sends the list of changes collected for the existing definition. It
 * then closes the window, and the result of the save is reported through popup notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using Connecter.Composition;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    /// <summary>
    /// NonShared makes MEF create a new instance for every import, so each dialog gets its own
    /// state.
    /// </summary>
    [ExportViewModel("AddSharedCustomPropertyDefinitionViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class AddSharedCustomPropertyDefinitionViewModel : WindowAwareViewModelBase, IInitializableViewModel<ISharedCustomPropertyDefinition>
    {
        /// <summary>
        /// Collects the edits to send in edit mode: RemoveValue adds removals as they happen, and
        /// UpdateDefinition adds the rename, additions and updates at save time.
        /// </summary>
        readonly List<CustomPropertyDefinitionChange> mChanges = new List<CustomPropertyDefinitionChange>();
        /// <summary>
        /// A null value means add mode; only InitializeForUpdate sets it.
        /// </summary>
        ISharedCustomPropertyDefinition mDefinition;
        string mTitle = "Add new shared property";
        string mName;
        SupportedSharedCustomPropertyType mCustomPropertyType = SupportedSharedCustomPropertyType.ShortText;
        bool mCanChangePropertyType = true;
        SharedCustomDefinitionValueViewModel mNewValueViewModel;
        string mSaveButtonCaption = "ADD";

        ObservableCollectionEx<SharedCustomDefinitionValueEntryViewModel> mValues;
        ListCollectionView mValuesCollectionView;

        [ImportingConstructor]
        public AddSharedCustomPropertyDefinitionViewModel(IMessageDialog messageDialog, IPopupNotificationsQueue popupNotificationsQueue,
                                                          IItemCustomPropertiesManager itemCustomPropertiesManager)
        {
            MessageDialog = messageDialog;
            PopupNotificationsQueue = popupNotificationsQueue;
            ItemCustomPropertiesManager = itemCustomPropertiesManager;

            mValues = new ObservableCollectionEx<SharedCustomDefinitionValueEntryViewModel>();
            mValuesCollectionView = new ListCollectionView(mValues);
            AddValueCommand = new DelegateCommand(AddValueCommandAction);
            SaveCommand = new DelegateCommand(SaveCommandAction);

            // The input view model is replaced after every added value and on every type change,
            // so each new value starts from a new instance of the current type.
            mNewValueViewModel = new SharedCustomDefinitionValueViewModel(mCustomPropertyType, AddValueCommand);
        }

        internal IMessageDialog MessageDialog { get; private set; }
        internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }
        internal IItemCustomPropertiesManager ItemCustomPropertiesManager { get; private set; }

        bool IsInEditMode { get { return mDefinition != null; } }

        public string Title
        {
            get { return mTitle; }
            set
            {
                if (string.Equals(mTitle, value))
                    return;

                mTitle = value;

                OnPropertyChanged(nameof(Title));
            }
        }

        public string Name
        {
            get { return mName; }
            set
            {
                if (string.Equals(mName, value))
                    return;

                mName = value;

                OnPropertyChanged(nameof(Name));
            }
        }

        public SupportedSharedCustomPropertyType CustomPropertyType
        {
            get { return mCustomPropertyType; }
            set
            {
                if (mCustomPropertyType == value)
                    return;

                mCustomPropertyType = value;

                OnPropertyChanged(nameof(CustomPropertyType));

                OnCustomPropertyTypeChanged();
            }
        }

        /// <summary>
        /// Values already entered were built for the old type, so they are disposed and dropped,
        /// and the input is rebuilt for the new type.
        /// </summary>
        private void OnCustomPropertyTypeChanged()
        {
            ClearValues();
            NewValueViewModel = new SharedCustomDefinitionValueViewModel(CustomPropertyType, AddValueCommand);
        }

        public bool CanChangePropertyType
        {
            get { return mCanChangePropertyType; }
            set
            {
                if (mCanChangePropertyType == value)
                    return;

                mCanChangePropertyType = value;

                OnPropertyChanged(nameof(CanChangePropertyType));
            }
        }

        public SharedCustomDefinitionValueViewModel NewValueViewModel
        {
            get { return mNewValueViewModel; }
            set
            {
                mNewValueViewModel = value;

                OnPropertyChanged(nameof(NewValueViewModel));
            }
        }

        public string SaveButtonCaption
        {
            get { return mSaveButtonCaption; }
            set
            {
                if (string.Equals(mSaveButtonCaption, value))
                    return;

                mSaveButtonCaption = value;

                OnPropertyChanged(nameof(SaveButtonCaption));
            }
        }

        public ICollectionView Values { get { return mValuesCollectionView; } }
		public DelegateCommand AddValueCommand { get; private set; }
        private void AddValueCommandAction()
        {
            if (NewValueViewModel.Value != null)
            {
                // For ShortText an empty or null string is rejected; other types only need a
                // non-null value. The cast relies on ShortText values being strings.
                if (NewValueViewModel.PropertyType == SupportedSharedCustomPropertyType.ShortText && ((string)NewValueViewModel.Value).IsNullOrEmpty())
                    return;

                // The input view model itself becomes the entry's value, and a new one replaces
                // it, so the entry keeps what was typed.
                mValues.Add(new SharedCustomDefinitionValueEntryViewModel(this, NewValueViewModel));
                NewValueViewModel = new SharedCustomDefinitionValueViewModel(CustomPropertyType, AddValueCommand);
            }
        }

        public DelegateCommand SaveCommand { get; private set; }
        private void SaveCommandAction()
        {
            // The name is checked before the values. The warning is not awaited, and the window
            // stays open so the user can correct the input.
            if (Name.IsNullOrEmpty())
            {
                MessageDialog.ShowWarnAsync("Name cannot be empty");
                return;
            }

            if (mValues.Count == 0)
            {
                MessageDialog.ShowWarnAsync("Add at least one value");
                return;
            }

            // Used only by the add path; the update path reads the entries directly.
            var array = mValues.Select(v => v.Value.Value).ToArray();

            if (IsInEditMode)
                UpdateDefinition();
            else
                AddNewDefinition(array);

            // The save methods are async void, so this line runs as soon as they reach their first
            // await, and the window closes before the outcome is known.
            CloseWindow();
        }

        async void UpdateDefinition()
        {	
			try
			{
				// A rename change is added only when the name differs from the stored one.
				if (!string.Equals(Name, mDefinition.Name))
					mChanges.Add(new RenameCustomPropertyDefinitionChange(Name));

				// Each entry yields at most one change: an add for a new value, or an update that
				// points at the original shared value when it was modified. Unchanged existing
				// values add nothing.
				foreach (var a in mValues.Select(e => e.Value))
				{
					if (a.IsInAddMode)
						mChanges.Add(new AddSharedCustomPropertyValue(a.Value));
					else if (a.IsInUpdateMode && a.HasValueChanged)
					{
						mChanges.Add(new UpdateSharedCustomPropertyValue(a.SharedPropertyValue, a.Value));
					}
				}

				// Removals recorded earlier by RemoveValue count here, so removing a value with no
				// other edits still sends an update.
				if (!mChanges.Any())
					return;

				await ItemCustomPropertiesManager.UpdateSharedCustomPropertyDefinitionAsync(mDefinition, mChanges);

				PopupNotificationsQueue.PushNotification("Property successfully updated.");
			}
			catch(Exception e)
			{
				Log.Error(e, "Error while updatng definition");
				PopupNotificationsQueue.PushUnexpectedErrorOccured();
			}
        }

        async void AddNewDefinition(IEnumerable<object> values)
        {	
			try
			{
				// The dialog's supported type is converted to the manager's property type before
				// the call.
				await ItemCustomPropertiesManager.AddSharedCustomPropertyDefinitionAsync(Name, CustomPropertyType.ToPropertyType(), values);

				PopupNotificationsQueue.PushNotification("Property successfully added.");
			}
			catch(Exception e)
			{
				Log.Error(e, "Error while adding definiton");
				PopupNotificationsQueue.PushUnexpectedErrorOccured();
			}
        }

        public void Initialize(ISharedCustomPropertyDefinition definition)
        {
            // If custom properties are unavailable or the user lacks permission, a message is
            // shown and the window closes. Otherwise a null definition leaves the add-mode
            // defaults in place.
            if (!ItemCustomPropertiesManager.IsAvailable)
            {
                MessageDialog.ShowCustomPropertiesNotAvailableMessageAsync();
                CloseWindow();
                return;
            }

            if (!ItemCustomPropertiesManager.HasPermissionsToManageDefinitions)
            {
                MessageDialog.ShowInsufficientPermissionsAync();
                CloseWindow();
                return;
            }

            if (definition != null)
                InitializeForUpdate(definition);
        }

        internal void RemoveValue(SharedCustomDefinitionValueEntryViewModel vm)
        {
            // The entry is disposed, which also disposes its value view model. For a value that
            // came from the existing definition, a removal change is queued for the next save.
            mValues.Remove(vm);
            vm.Dispose();

            if (vm.Value.IsInUpdateMode)
                mChanges.Add(new RemovedSharedCustomPropertyValue(vm.Value.SharedPropertyValue));
        }

        /// <summary>
        /// The type is locked before it is set. The setter only rebuilds the input when the type
        /// differs from the current one, so the input is rebuilt explicitly afterwards. Existing
        /// values are wrapped with the constructor that takes a stored value. The cast assumes the
        /// two enums share numeric values.
        /// </summary>
        void InitializeForUpdate(ISharedCustomPropertyDefinition definition)
        {
            mDefinition = definition;

            CanChangePropertyType = false;
            CustomPropertyType = (SupportedSharedCustomPropertyType)definition.PropertyType;
            Name = definition.Name;
            NewValueViewModel = new SharedCustomDefinitionValueViewModel(CustomPropertyType, AddValueCommand);

            foreach (var v in definition.Values)
                mValues.Add(new SharedCustomDefinitionValueEntryViewModel(this, 
                    new SharedCustomDefinitionValueViewModel(v, AddValueCommand)));

            Title = "Edit shared property";
            SaveButtonCaption = "SAVE";
        }

        /// <summary>
        /// Each entry is disposed, and with it its value view model, before the list is emptied.
        /// </summary>
        void ClearValues()
        {
            foreach (var value in mValues)
                value.Dispose();

            mValues.Clear();
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            // Disposing the dialog also disposes every remaining entry.
            ClearValues();
        }
    }

    /// <summary>
    /// A row in the values list that wraps one value view model and passes its remove request to
    /// the owning dialog.
    /// </summary>
    class SharedCustomDefinitionValueEntryViewModel : BaseViewModel
    {
        DelegateCommand mRemoveCommand;
        readonly AddSharedCustomPropertyDefinitionViewModel mParent;

        public SharedCustomDefinitionValueViewModel Value { get; private set; }

        public DelegateCommand RemoveCommand
        {
            // The command is created on first access and then reused.
            get { return mRemoveCommand = mRemoveCommand ?? new DelegateCommand(RemoveCommandAction); }
        }

        void RemoveCommandAction()
        {
            mParent.RemoveValue(this);
        }

        public SharedCustomDefinitionValueEntryViewModel(AddSharedCustomPropertyDefinitionViewModel parent, SharedCustomDefinitionValueViewModel value)
        {
            Value = value;
            mParent = parent;
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            // The entry owns its value view model, so it disposes it together with itself.
            Value.Dispose();
        }
    }
}
