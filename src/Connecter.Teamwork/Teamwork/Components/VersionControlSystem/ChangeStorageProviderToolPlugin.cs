/*
 * A tool plugin labelled "(DEV) Version Control Storage" that opens the storage provider dialog of
 * the injected VersionControlView when run. MEF builds it through the importing constructor. It
 * starts enabled and switches itself to disabled when a HideInternalFeaturesMessage arrives on the
 * message bus.
 */
using System;
using System.ComponentModel.Composition;
using Connecter.Extensibility;

namespace Connecter.Teamwork.Components.VersionControlSystem
{

	class ChangeStorageProviderToolPlugin : ToolPluginBase
	{

        [ImportingConstructor]
        public ChangeStorageProviderToolPlugin(VersionControlView versionControlView) : base("(DEV) Version Control Storage", PluginAvailability.Enabled)
        {
            mVersionControlView = versionControlView;
            MessageBus.RegistedMessageHandler<HideInternalFeaturesMessage>(OnHideInternalFeaturesMessageHandler);
        }

        public override void Run()
        {
            mVersionControlView.ShowChangeStorageProviderDialog();
        }

        private void OnHideInternalFeaturesMessageHandler(HideInternalFeaturesMessage m)
        {
            this.Availability = Extensibility.PluginAvailability.Disabled;
        }

        private readonly VersionControlView mVersionControlView;
	}

}
