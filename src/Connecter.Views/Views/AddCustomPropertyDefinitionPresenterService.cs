/*
 * Shows the dialogs that add or rename non-shared custom property definitions. Both public entry
 * points first check HasPermissionsToManageDefinitions; when it is false they show the
 * insufficient-permissions message and stop before any dialog opens. Otherwise a settings view
 * model is wrapped in SettingsDialogOptions and shown through the settings dialog. An OK with an
 * accepted name sends the change to the custom properties manager and then pushes a success popup.
 * The update path passes only the new name to RenameCustomPropertyDefinitionAsync.
 */
namespace Connecter.Views
{
    using System;
    using System.ComponentModel.Composition;
    using System.Threading.Tasks;
    using Connecter.UI;
    using Model.BusinessObjects;
    using Model.Items;
    using Services;

    /// <summary>
    /// Shows dialogs related to adding and updating non-shared properties.
    /// </summary>
    [Export(typeof(IAddCustomPropertyDefinitionPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class AddCustomPropertyDefinitionPresenterService : IAddCustomPropertyDefinitionPresenterService
    {
        /// <summary>
        /// Both the add and the edit dialog use this width, so changing it resizes both.
        /// </summary>
        private const int WindowWidth = 300;

        private readonly IMessageDialog mMessageDialog;
        private readonly ISettingsDialog mSettingsDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IItemCustomPropertiesManager mItemCustomPropertiesManager;

        /// <summary>
        /// Because of the Shared creation policy, the MEF container builds one instance that holds
        /// these four services for every caller.
        /// </summary>
        [ImportingConstructor]
        public AddCustomPropertyDefinitionPresenterService(
            IMessageDialog messageDialog,
            ISettingsDialog settingsDialog,
            IPopupNotificationsQueue popupNotificationsQueue,
            IItemCustomPropertiesManager itemCustomPropertiesManager)
        {
            mMessageDialog = messageDialog;
            mSettingsDialog = settingsDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mItemCustomPropertiesManager = itemCustomPropertiesManager;
        }

        /// <inheritdoc />
        public async Task ShowAsync()
        {
            // When permission is denied, no dialog opens and no definition is created.
            if (!mItemCustomPropertiesManager.HasPermissionsToManageDefinitions)
            {
                await mMessageDialog.ShowInsufficientPermissionsAync();
                return;
            }

            await ShowDialogAsync();
        }

        /// <inheritdoc />
        public async Task ShowForUpdateAsync(ICustomPropertyDefinition definition)
        {
            // This is the same gate as in ShowAsync; the passed definition is not read when
            // permission is denied.
            if (!mItemCustomPropertiesManager.HasPermissionsToManageDefinitions)
            {
                await mMessageDialog.ShowInsufficientPermissionsAync();
                return;
            }

            await ShowDialogForUpdateAsync(definition);
        }

        private async Task ShowDialogAsync()
        {
            // The view model is kept in a local because its Name and Type are read after the
            // dialog returns.
            var createViewModel = new CreateNonSharedPropertySettings();

            var settings = new SettingsDialogOptions(createViewModel)
                               {
                                   Title = "Add new non-shared property",
                                   OKButtonCaption = "ADD",
                                   CancelButtonCaption = "CANCEL",
                                   WindowWidth = WindowWidth
                               };

            var result = await mSettingsDialog.ShowDialogAsync(settings);
            // Any choice other than OK, or a name that StringUtil.IsNotNullOrEmpty rejects, ends
            // the method with no add and no notification.
            if (result.UserChoice != DialogUserChoice.OK || !StringUtil.IsNotNullOrEmpty(createViewModel.Name))
                return;

            // The popup is pushed only after this awaited call completes, so if the call throws,
            // no success message appears.
            await mItemCustomPropertiesManager.AddCustomPropertyDefinitionAsync(createViewModel.Name, createViewModel.Type);

            mPopupNotificationsQueue.PushNotification("Property added successfully");
        }

        private async Task ShowDialogForUpdateAsync(ICustomPropertyDefinition definition)
        {
            // The view model is prefilled from the existing definition, so a dialog confirmed
            // without edits returns a Name equal to definition.Name.
            var editViewModel = new EditNonSharedPropertySettings(definition.Name, definition.PropertyType);

            var settings = new SettingsDialogOptions(editViewModel)
                               {
                                   Title = "Edit non-shared property",
                                   OKButtonCaption = "SAVE",
                                   CancelButtonCaption = "CANCEL",
                                   WindowWidth = WindowWidth
                               };

            var result = await mSettingsDialog.ShowDialogAsync(settings);
            // The last condition skips renaming to the same name: a definition named "Cost"
            // returned as "Cost" gives a true ordinal string.Equals and returns here, while "cost"
            // differs by case and is renamed.
            if (result.UserChoice != DialogUserChoice.OK || !StringUtil.IsNotNullOrEmpty(editViewModel.Name) || string.Equals(definition.Name, editViewModel.Name))
                return;

            await mItemCustomPropertiesManager.RenameCustomPropertyDefinitionAsync(definition, editViewModel.Name);

            mPopupNotificationsQueue.PushNotification("Property updated successfully");
        }
    }

    /// <summary>
    /// ViewModel for managing creation of new non-shared custom property.
    /// </summary>
    internal class CreateNonSharedPropertySettings
    {
        [DynamicAttributeDescriptor("Name", 1d, -2147483648, null, double.MaxValue, default(GroupCollapseOptions), DynamicAttributeControlType.TextBox, null, "type in name", default(ParamUIMode), null, null, null, 1f, null, true, false, null)]
        public string Name { get; set; }

        [DynamicAttributeDescriptor("Type", 2d)]
        public CustomPropertyType Type { get; set; }

        public CreateNonSharedPropertySettings()
        {
            // A user who only types a name therefore creates a ShortText property.
            Type = CustomPropertyType.ShortText;
        }
    }

    /// <summary>
    /// ViewModel for managing editing of a non-shared custom property.
    /// </summary>
    internal class EditNonSharedPropertySettings
    {
        public EditNonSharedPropertySettings(string name, CustomPropertyType type)
        {
            Name = name;
            Type = type;
        }

        [DynamicAttributeDescriptor("Name", 1d, -2147483648, null, double.MaxValue, default(GroupCollapseOptions), DynamicAttributeControlType.TextBox, null, "type in name", default(ParamUIMode), null, null, null, 1f, null, true, false, null)]
        public string Name { get; set; }

        /// <summary>
        /// Type is filled from the definition but has no DynamicAttributeDescriptor, unlike Type in
        /// CreateNonSharedPropertySettings.
        /// </summary>
        public CustomPropertyType Type { get; set; }
    }
}
