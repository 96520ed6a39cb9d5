/*
 * Exposes a tool plugin for opening the version control sync queue. Initialize drops the plugin
 * when version control is not supported for the current workspace. Otherwise it keeps the plugin's
 * availability in step with the system's IsEnabled flag, both at start and on every
 * IsEnabledChanged event. Run only asks the presenter service to show the queue.
 */
using System;
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using Connecter.Model.Items;
using Connecter.UI.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// NonShared gives every import its own plugin instance, and each one subscribes to
    /// IsEnabledChanged separately.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IToolPlugin))]
    internal class OpenSyncQueueToolPlugin : ToolPluginBase
    {
        private readonly IVersionControlSystem mVersionControlSystem;
        private readonly IVersionControlSyncQueuePresenterService mVersionControlSyncQueuePresenter;

        [ImportingConstructor]
        public OpenSyncQueueToolPlugin(
            IVersionControlSystem versionControlSystem,
            IVersionControlSyncQueuePresenterService versionControlSyncQueuePresenter)
            : base("Version Control Sync Queue", PluginAvailability.NotAvailable, ToolPluginGroups.SyncQueues, 20)
        {
            mVersionControlSystem = versionControlSystem;
            mVersionControlSyncQueuePresenter = versionControlSyncQueuePresenter;
        }

        public override PluginInitResult Initialize()
        {
            if (!mVersionControlSystem.IsSupportedForCurrentWorkspace)
            {
                // Discarded plugins never subscribe to IsEnabledChanged.
                return PluginInitResult.Discard;
            }

            // Sets the starting availability before subscribing, so a state that is already
            // enabled is picked up without waiting for a change event.
            RefreshAvailability();

            mVersionControlSystem.IsEnabledChanged += OnVersionControlSystemIsEnabledChangedEventHandler;

            return PluginInitResult.Keep;
        }

        public override void Run()
        {
            mVersionControlSyncQueuePresenter.Show();
        }

        private void RefreshAvailability()
        {
            // Any value of IsEnabled other than true maps back to NotAvailable, so disabling
            // version control hides the tool again.
            Availability = mVersionControlSystem.IsEnabled ? PluginAvailability.Enabled : PluginAvailability.NotAvailable;
        }

        private void OnVersionControlSystemIsEnabledChangedEventHandler(object sender, EventArgs e)
        {
            RefreshAvailability();
        }
    }
}
