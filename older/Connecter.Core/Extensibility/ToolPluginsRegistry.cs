/*
 * Collects the exported tool plugins when the registry is composed and initializes them once the
 * mediator sends ApplicationInitializing. Plugins are initialized one at a time in list order. A
 * plugin whose Initialize reports Failure is removed from the list. A plugin that throws is logged
 * and kept.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Connecter.Messaging;

namespace Connecter.Extensibility
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IToolPluginsRegistry))]
    internal class ToolPluginsRegistry : IToolPluginsRegistry
    {
        private ImmutableList<IToolPlugin> mPlugins;

        public IEnumerable<IToolPlugin> Plugins
        {
            get { return mPlugins; }
        }

        [ImportingConstructor]
        public ToolPluginsRegistry(IMessageMediator messageMediator, [ImportMany] IEnumerable<IToolPlugin> plugins)
        {
            mPlugins = plugins.ToImmutableList();
            // Until this message arrives, Plugins also lists plugins that have not been
            // initialized yet.
            messageMediator.RegisterHandler(MediatorNotificationMessages.ApplicationInitializing, OnApplicationInitializingMessageHandler);
        }

        private void InitializeToolPlugins()
        {
            // foreach reads the list once at the start, and Remove returns a new list. Dropping a
            // failed plugin from mPlugins during the loop therefore does not disturb the
            // enumeration.
            foreach (IToolPlugin plugin in mPlugins)
            {
                try
                {
                    ToolPluginInitResult result = plugin.Initialize();
                    switch (result)
                    {
                        case ToolPluginInitResult.Failure:
                            mPlugins = mPlugins.Remove(plugin);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while initializing tool plugin {0}", plugin.DisplayName);
                }
            }
        }

        private void OnApplicationInitializingMessageHandler()
        {
            InitializeToolPlugins();
        }
    }
}
