/*
 * Keeps two add-previews preferences, auto-hiding previews and showing a question dialog, in one
 * shared MEF-exported instance, and persists both as a single JSON setting under one id. The
 * constructor subscribes to the application-fully-initialized message, and only that handler loads
 * the stored values, falling back to AddPreviewsSettings.Default; until it runs, both flags read
 * false. A setter that actually changes a value writes both flags back through the settings
 * manager, while the load writes the backing fields directly, so it neither saves nor marks a
 * change.
 */
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using Connecter.Messaging;
using System;

namespace Connecter.Model.Items
{
    [Export(typeof(IObjectWithSettings))]
    [Export(typeof(AddPreviewsSettingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class AddPreviewsSettingManager : IObjectWithSettings
    {
        /// <summary>
        /// Key under which both flags are stored together; the save and the load must use the same
        /// id.
        /// </summary>
        private const ushort AddPreviewsSettingsId = 58;

        private readonly ISettingsManager mSettingsManager;

        public bool AutoHidePreviews
        {
            get { return mAutoHidePreviews; }

            set
            {
                if (mAutoHidePreviews == value)
                    return;
                mAutoHidePreviews = value;

                // Once set this stays true, since nothing in this class clears it, and the load
                // handler bypasses this setter, so loading alone never sets it.
                HasAutoHidePreviewsChanged = true;

                SaveSettings();
            }
        }

        public bool HasAutoHidePreviewsChanged { get; private set; }

        public bool ShowQuestionDialog
        {
            get { return mShowQuestionDialog; }
            set
            {
                if (mShowQuestionDialog == value)
                    return;
                mShowQuestionDialog = value;

                SaveSettings();
            }
        }

        private bool mAutoHidePreviews;
        private bool mShowQuestionDialog;

        [ImportingConstructor]
        public AddPreviewsSettingManager(IMessageMediator messageMediator,
            ISettingsManager settingsManager)
        {
            mSettingsManager = settingsManager;
            messageMediator.RegisterHandler("ApplicationFullyInitializedMessage",
                new Action(OnApplicationFullyInitializedMessageHandler));
        }

        private void SaveSettings()
        {
            // Serializes a fresh snapshot of both current flags, so changing one flag also
            // rewrites the other with its in-memory value.
            mSettingsManager.SetSettingValueJSON(AddPreviewsSettingsId, CreateAddPreviewsSettings());
        }

        private AddPreviewsSettings CreateAddPreviewsSettings()
        {
            return new AddPreviewsSettings(AutoHidePreviews, ShowQuestionDialog);
        }

        private void OnApplicationFullyInitializedMessageHandler()
        {
            var addPrevSettings = mSettingsManager.TryGetSettingValueJSON(AddPreviewsSettingsId, AddPreviewsSettings.Default);
            mAutoHidePreviews = addPrevSettings.AutoHidePreviews;
            mShowQuestionDialog = addPrevSettings.ShowQuestionDialog;
        }
    }

    public class AddPreviewsSettings
    {
        public static AddPreviewsSettings Default = new AddPreviewsSettings
        {
            AutoHidePreviews = false,
            ShowQuestionDialog = true,
        };

        public bool AutoHidePreviews { get; set; }

        public bool ShowQuestionDialog { get; set; }

        public AddPreviewsSettings()
        {
            // for the json deserialization
        }

        public AddPreviewsSettings(bool autoHidePreviews, bool showQuestionDialog)
        {
            AutoHidePreviews = autoHidePreviews;
            ShowQuestionDialog = showQuestionDialog;
        }
    }
}
