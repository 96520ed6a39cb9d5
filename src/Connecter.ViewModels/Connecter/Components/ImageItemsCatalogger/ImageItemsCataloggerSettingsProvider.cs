/*
 * Stores and reads the image cataloguer's settings through a component settings provider scoped to
 * one component name. The constructor must initialize that provider before either property is
 * used. The catalogue settings are kept as JSON under one setting ID, and the info-dialog flag is
 * kept as a bool under another. Each has a default for when nothing is stored, and one shared
 * instance is exported.
 */
using System;
using System.ComponentModel.Composition;
using Connecter;
using Connecter.Model;

namespace Connecter.Components.ImageItemsCatalogger
{
    [Export(typeof(IImageItemsCataloggerSettingsProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ImageItemsCataloggerSettingsProvider : IImageItemsCataloggerSettingsProvider
    {
        private const string ComponentName = "ImageItemsCatalogger";

        /// <summary>
        /// Each ID selects a separate stored value, so the two IDs must stay distinct.
        /// </summary>
        private const ushort SettingsSettingID = 2;
        private const ushort ShowInfoDialogWhenStartingToolSettingID = 3;

        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IComponentSettingsProvider mSettingsProvider;

        public ImageItemsCataloggerSettings Settings
        {
            get
            {
                // When no stored value comes back, the factory builds default settings from the
                // item type system's image item type.
                return mSettingsProvider.TryGetSettingValueJSON
                (
                    SettingsSettingID,
                    () => new ImageItemsCataloggerSettings(this.mItemTypeSystem.ImageItemType)
                );
            }
            set
            {
                mSettingsProvider.SetSettingValueJSON
                (
                    SettingsSettingID,
                    value
                );
            }
        }

        public bool ShowInfoDialogWhenStartingTool
        {
            get
            {
                // The getter yields true both when no value is stored and when the read throws, so
                // a read failure still shows the dialog.
                try
                {
                    return this.mSettingsProvider.TryGetBoolValue
                    (
                        ShowInfoDialogWhenStartingToolSettingID,
                        true
                    );
                }
                catch (Exception)
                {
                    return true;
                }
            }
            set
            {
                mSettingsProvider.SetBoolValue
                (
                    ShowInfoDialogWhenStartingToolSettingID,
                    value
                );
            }
        }

        [ImportingConstructor]
        public ImageItemsCataloggerSettingsProvider
        (
            IItemTypeSystem itemTypeSystem,
            IComponentSettingsProvider settingsProvider
        )
        {
            this.mItemTypeSystem = itemTypeSystem;
            this.mSettingsProvider = settingsProvider;
            this.mSettingsProvider.Initialize(ComponentName);
        }
    }
}
