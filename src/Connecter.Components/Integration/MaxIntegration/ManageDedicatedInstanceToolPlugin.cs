/*
 * Exports the regular tool that starts a new Max instance without developer options; it sits in
 * the Max group at order 85. If any dedicated-instance users were imported, Run shows a dialog.
 * Its Global button broadcasts StartNewMax on the message bus, and each other button, one per
 * user, sends it to that user's sender. With no users, Run broadcasts at once.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Extensibility;
using Connecter.Extensibility.Integration;
using Connecter.Services;

namespace Connecter.Components.Integration.MaxIntegration
{
    [Export(typeof(IIntegrationPlugin))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ManageDedicatedInstanceToolPlugin : IntegrationPluginBase
    {
        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly IEnumerable<IMaxDedicatedInstanceUser> mMaxInstanceUsers;

        [ImportingConstructor]
        public ManageDedicatedInstanceToolPlugin(IMultiButtonDialog multiButtonDialog,
                                                 [ImportMany] IEnumerable<IMaxDedicatedInstanceUser> maxInstanceUsers)
            : base("Dedicated 3ds Max", PluginAvailability.Enabled, IntegrationPluginGroups.Max, 85.0)
        {
            // Materialized so that Run's Any check and foreach see the same set without re-running
            // the import.
            mMaxInstanceUsers = maxInstanceUsers.ToArray();
            mMultiButtonDialog = multiButtonDialog;
        }

        public override void Run()
        {
            if (mMaxInstanceUsers.Any())
            {
                var options = new MultiButtonDialogOptions("Dedicated 3ds Max", true);
                options.AddButton("Global", () =>
                {
                    MessageBus.SendMessageAsync(new StartNewMax());
                });

                foreach (var instance in mMaxInstanceUsers)
                {
                    var sender = instance.Sender;
                    options.AddButton(sender.Description, () =>
                    {
                        // If this reaches MaxProcessStarter as its additional data, AddDevOptions
                        // is false and the type is not MaxProcessStartInfo. The default start info
                        // is then used, unless developer settings from an earlier start are still
                        // stored.
                        sender.StartNewInstance(new StartNewMax());
                    });
                }

                mMultiButtonDialog.ShowDialog(options);
                return;
            }

            MessageBus.SendMessageAsync(new StartNewMax());
        }
    }
}
