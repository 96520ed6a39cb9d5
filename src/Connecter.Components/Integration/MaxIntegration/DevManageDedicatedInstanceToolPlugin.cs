/*
 * Offers a developer tool that asks for a new Max instance with the developer-options flag set.
 * The request goes either to every listener on the message bus or to one chosen dedicated-instance
 * user. When any users were imported, Run lets the person choose through a multi-button dialog. A
 * HideInternalFeaturesMessage marks the tool NotAvailable.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Extensibility;
using Connecter.Extensibility.Integration;
using Connecter.Services;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class DevManageDedicatedInstanceToolPlugin : IntegrationPluginBase
    {
        private const string Title = "(INT) Dedicated 3ds Max for DEVS";

        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly IEnumerable<IMaxDedicatedInstanceUser> mUsers;

        [ImportingConstructor]
        public DevManageDedicatedInstanceToolPlugin(IMultiButtonDialog multiButtonDialog,
                                                    [ImportMany] IEnumerable<IMaxDedicatedInstanceUser> users)
            : base(Title, PluginAvailability.Enabled, double.MaxValue)
        {
            // Copied once so that Run's Any check and foreach see the same users without
            // re-running the imported sequence.
            mUsers = users.ToArray();
            mMultiButtonDialog = multiButtonDialog;

            MessageBus.RegistedMessageHandler<HideInternalFeaturesMessage>(OnHideInternalFeaturesMessageHandler);
        }

        public override void Run()
        {
            if (mUsers.Any())
            {
                var options = new MultiButtonDialogOptions(Title, true);
                // AddDevOptions is the flag MaxProcessStarter checks before asking for developer
                // startup settings.
                options.AddButton("Global", () => { MessageBus.SendMessageAsync(new StartNewMax { AddDevOptions = true }); });

                foreach (var instance in mUsers)
                {
                    var sender = instance.Sender;
                    // Each button sends only to that user's own sender, not over the message bus.
                    options.AddButton(sender.Description, () => { sender.StartNewInstance(new StartNewMax { AddDevOptions = true }); });
                }

                mMultiButtonDialog.ShowDialog(options);
                return;
            }

            // With no users, the message goes straight to the bus without a dialog.
            MessageBus.SendMessageAsync(new StartNewMax { AddDevOptions = true });
        }

        private void OnHideInternalFeaturesMessageHandler(HideInternalFeaturesMessage m)
        {
            Availability = PluginAvailability.NotAvailable;
        }
    }
}
