/*
 * Keeps the stacking options in step across the saved settings, a drop-down menu and the current
 * state service. When the early-initialization message arrives, the menu checkboxes are filled
 * from ISettingsManager and the settings are pushed to ICurrentStateService. After that, each
 * checkbox change rebuilds a StackingSettings from the stacking and fuzzy checkboxes and pushes it
 * again. On shutdown the same snapshot is written back to the settings manager. The group hides
 * itself while the items mode is Sequences.
 */
using System;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.UI;
using sybelio.Diagnostics;


namespace Connecter.ViewModels.Items.ItemsDropDown
{
    class StackingSettingsMenuItemGroup : MenuItemGroup
    {
        readonly ISettingsManager mSettingsManager;
        readonly ICurrentStateService mCurrentStateService;

        readonly MenuItem mEnableStakingMenuItem;
        readonly MenuItem mEnableFuzzyMatchMenuItem;
        readonly MenuItem mEnableSuffixesMenuItem;

        public StackingSettingsMenuItemGroup(ISettingsManager settingsManager, IMessageMediator messageMediator, ICurrentStateService currentStateService)
            : base(true, 60)
        {
            mSettingsManager = settingsManager;
            mCurrentStateService = currentStateService;

            mEnableStakingMenuItem = new MenuItem("Enable Stacking", true, false, true);
            mEnableStakingMenuItem.IsCheckedChanged += OnMenuItemIsCheckedChangedEventHandler;

            mEnableFuzzyMatchMenuItem = new MenuItem("Enable Fuzzy Match", true, false, false);
            mEnableFuzzyMatchMenuItem.IsCheckedChanged += OnEnableFuzzyMatchMenuItemIsCheckedChangedEventHandler;

            mEnableSuffixesMenuItem = new MenuItem("(INT) Enable Suffixes", true, false, true);
            mEnableSuffixesMenuItem.IsCheckedChanged += OnEnableSuffixesMenuItemIsCheckedChangedEventHandler;

            // Visibility follows each later mode change. The current mode is not read here, so
            // visibility only changes once a change event arrives.
            mCurrentStateService.ItemsModeChanged += OnCurrentStateServiceItemsModeChangedEventHandler;

            SetMenuItems(mEnableStakingMenuItem, mEnableFuzzyMatchMenuItem);

            // Settings are loaded on this message rather than in the constructor. Until
            // BeforeApplicationFullyInitialized is delivered, the checkboxes keep their
            // constructor defaults.
            messageMediator.RegisterHandler(MediatorNotificationMessages.BeforeApplicationFullyInitialized, OnBeforeAppInitializedMessageHandler);
            messageMediator.RegisterHandler(MediatorNotificationMessages.ApplicationIsShuttingDown, OnApplicationIsShuttingDownMessageHandler);
        }

        void OnBeforeAppInitializedMessageHandler()
        {
            var settings = mSettingsManager.StackingSettings;
            mEnableStakingMenuItem.IsChecked = settings.EnableStacking;
            mEnableFuzzyMatchMenuItem.IsChecked = settings.EnableFuzzyMatching;

            // Fuzzy matching and suffixes depend on stacking, so both items are disabled whenever
            // stacking is unchecked. The same rule is applied again on every stacking change.
            mEnableFuzzyMatchMenuItem.IsEnabled = mEnableStakingMenuItem.IsChecked;
            mEnableSuffixesMenuItem.IsEnabled = mEnableStakingMenuItem.IsChecked;

            mCurrentStateService.StackingSettings = settings;
        }

        void OnApplicationIsShuttingDownMessageHandler()
        {
            try
            {
                // A failure to save is logged and swallowed, so shutdown carries on.
                mSettingsManager.StackingSettings = CreateStackingSettings();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while saving settings");
            }
        }

        void OnMenuItemIsCheckedChangedEventHandler(object sender, EventArgs e)
        {
            // The new snapshot is pushed before the dependent items are enabled or disabled.
            mCurrentStateService.StackingSettings = CreateStackingSettings();

            mEnableFuzzyMatchMenuItem.IsEnabled = mEnableStakingMenuItem.IsChecked;
            mEnableSuffixesMenuItem.IsEnabled = mEnableStakingMenuItem.IsChecked;
        }

        void OnEnableSuffixesMenuItemIsCheckedChangedEventHandler(object sender, EventArgs e)
        {
            // Suffix use is stored in a static on SuffixesStackingSettings, not in the
            // StackingSettings snapshot. This class therefore neither pushes it to the state
            // service nor saves it at shutdown.
            SuffixesStackingSettings.UseSuffixes = mEnableSuffixesMenuItem.IsChecked;
        }

        void OnEnableFuzzyMatchMenuItemIsCheckedChangedEventHandler(object sender, EventArgs e)
        {
            mCurrentStateService.StackingSettings = CreateStackingSettings();
        }

        void OnCurrentStateServiceItemsModeChangedEventHandler(object sender, StateServiceItemsModeChangedEventArgs e)
        {
            IsVisible = e.NewValue != ItemsSupplyMode.Sequences;
        }

        StackingSettings CreateStackingSettings()
        {
            // Only the stacking and fuzzy flags are captured, in that constructor order. For
            // example, stacking checked and fuzzy unchecked gives StackingSettings(true, false).
            return new StackingSettings(mEnableStakingMenuItem.IsChecked, mEnableFuzzyMatchMenuItem.IsChecked);
        }
    }
}
