/*
 * A tool plugin labelled "(INT) Version Control" whose Run shows the injected VersionControlView.
 * MEF builds it through the importing constructor. It starts enabled and switches itself to
 * disabled when a HideInternalFeaturesMessage is received from the message bus.
 */
using System;
using System.ComponentModel.Composition;
using Connecter.Extensibility;

namespace Connecter.Teamwork.Components.VersionControlSystem
{

	class VersionControlSystemToolPlugin : ToolPluginBase
	{

        [ImportingConstructor]
        public VersionControlSystemToolPlugin(VersionControlView versionControlView) : base("(INT) Version Control", PluginAvailability.Enabled)
        {
            mVersionControlView = versionControlView;
            MessageBus.RegistedMessageHandler<HideInternalFeaturesMessage>(OnHideInternalFeaturesMessageHandler);
        }

        public override void Run()
        {
            mVersionControlView.Show();
        }

        private void OnHideInternalFeaturesMessageHandler(HideInternalFeaturesMessage m)
        {
            this.Availability = Extensibility.PluginAvailability.Disabled;
        }


        private readonly VersionControlView mVersionControlView;
	}

}
