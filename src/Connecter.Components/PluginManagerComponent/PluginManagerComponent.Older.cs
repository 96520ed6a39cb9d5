/*
 * Offers a plugin management menu, reached through the Ctrl+Alt+P shortcut that Initialize
 * registers. The menu buttons lead to three flows: view the active plugins, install a plugin by
 * typed name, or uninstall one picked from the installed list. Each flow asks PluginManager for
 * data or an action and reports the outcome through the injected dialogs. Asynchronous calls are
 * chained as CaptureContext, then OnError, then WhenDone, so failures are logged and shown instead
 * of reaching the result handler. A successful install or uninstall may end in a
 * RestartApplication message sent through the mediator.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Connecter.Services;
using sybelio.Diagnostics;
using Connecter.Extensibility;
using Connecter.Input;
using Connecter.Messaging;

namespace Connecter.Components.PluginManagerComponent
{
    /// <summary>
    /// MEF exports this as an IApplicationComponent, and NonShared makes the container create a
    /// separate instance for each import.
    /// </summary>
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class PluginManagerComponent : ApplicationComponentBase
    {
        private readonly IKeyboardService mKeyboardService;
        private readonly IMessageMediator mMessageMediator;
        private readonly IMessageDialog mMessageDialog;
        private readonly IMultiButtonDialog mButtonDialog;
        private readonly ITextInputDialog mTextInputDialog;

        /// <summary>
        /// MEF calls this with exports that match the five service contracts; the constructor only
        /// stores them for later use by the handlers.
        /// </summary>
        [ImportingConstructor]
        public PluginManagerComponent(IKeyboardService keyboardService, IMessageMediator messageMediator, IMessageDialog messageDialog, ITextInputDialog textInputDialog, IMultiButtonDialog buttonDialog)
        {
            mKeyboardService = keyboardService;
            mMessageMediator = messageMediator;
            mTextInputDialog = textInputDialog;
            mMessageDialog = messageDialog;
            mButtonDialog = buttonDialog;
        }

        #region ApplicationComponentBase Implementation

        /// <summary>
        /// The handler is registered after the base initialization. Success is returned whatever
        /// the base call reports, and without this registration nothing in the class can reach the
        /// menu.
        /// </summary>
        public override AppComponentInitResult Initialize()
        {
            base.Initialize();
            // Register for keyboard shortcut
            mKeyboardService.RegisterHandler(Key.P, ModifierKeys.Control | ModifierKeys.Alt, OnKeyCombinationHandler);
            return AppComponentInitResult.Success;
        }

        #endregion

        private void ViewPluginsAction()
        {
            // When no plugins are active, an info message is shown and no dialog is built.
            var plugins = PluginManager.GetActivePluginsStatus();
            if (!plugins.Any())
            {
                mMessageDialog.ShowInfo("There are not active plugins");
                return;
            }
            var options = new MultiButtonDialogOptions()
            {
                Caption = "PLUGINS"
            };
            // Each button only displays a plugin's name and status, for example "Name: X  Status:
            // Y". Its click action is empty, so the dialog serves as a read-only list.
            options.SetButtons(plugins.Select(p => new ButtonInfo(string.Format("Name: {0}  Status: {1}", p.Name, p.Status), () => {})));
            mButtonDialog.ShowDialog(options);
        }

        private void InstallPluginButtonAction()
        {
            InstallPluginButtonActionPublic();
        }
        /// <summary>
        /// Prompts for a plugin name. Cancelling, or any choice other than OK, ends the flow
        /// silently.
        /// </summary>
        private void InstallPluginButtonActionPublic()
        {
            var options = new TextInputDialogOptions("Enter plugin name");
            var result = mTextInputDialog.ShowDialog(options);
            if (result.UserChoice == DialogUserChoice.OK)
            {
                var pluginName = result.Text;
                // A name that StringUtil.IsNullOrEmpty rejects triggers an error and stops the
                // flow before any install request is made.
                if (StringUtil.IsNullOrEmpty(pluginName))
                {
                    mMessageDialog.ShowError("Enter a valid plugin name", "OK");
                    return;
                }
                InstallPlugin(pluginName);
            }
        }
        /// <summary>
        /// Fetches the available plugins and shows one button per plugin, and clicking a button
        /// installs that plugin by its name. An empty result only shows an info message.
        /// </summary>
        private void InstallPluginButtonActionInternal()
        {
            PluginManager.GetAvailablePluginsAsync().CaptureContext().OnError(ex =>
            {
                Log.Error(ex, "Error while retrieveing plugins");
                mMessageDialog.ShowError("Sorry... something went wrong", "OK");
            })
                            .WhenDone(plugins =>
                            {
                                if (!plugins.Any())
                                {
                                    mMessageDialog.ShowInfo("No plugins are available");
                                    return;
                                }
                                var options = new MultiButtonDialogOptions()
                                {
                                    Caption = "SELECT PLUGIN"
                                };
                                options.SetButtons(plugins.Select(p => new ButtonInfo(p.Name, () => InstallPlugin(p.Name))));
                                mButtonDialog.ShowDialog(options);
                            });
        }


        /// <summary>
        /// Lists the installed plugins as buttons, and each button uninstalls its own plugin. A
        /// retrieval error is logged and shown, and no dialog opens.
        /// </summary>
        private void UninstallPluginButtonAction()
        {
            PluginManager.GetInstallledPluginsAsync().CaptureContext().OnError(ex =>
            {
                Log.Error(ex, "Error while retrieveing installed plugins");
                mMessageDialog.ShowError("Sorry... something went wrong", "OK");
            })
                            .WhenDone(plugins =>
                            {
                                if (!plugins.Any())
                                {
                                    mMessageDialog.ShowInfo("No plugins are installed");
                                    return;
                                }
                                // CloseOnButtonClick makes the selection dialog close once a
                                // plugin is chosen, before the uninstall result arrives.
                                var options = new MultiButtonDialogOptions()
                                {
                                    Caption = "SELECT PLUGIN",CloseOnButtonClick = true
                                };
                                // Each lambda captures its own element p, so every button passes
                                // its own plugin's name to UninstallPlugin.
                                options.SetButtons(plugins.Select(p => new ButtonInfo(p.Name, () => UninstallPlugin(p.Name))));
                                mButtonDialog.ShowDialog(options);
                            });
        }
        /// <summary>
        /// Sends an install request by name. An exception goes to OnError, while a returned status
        /// goes to the checks in WhenDone.
        /// </summary>
        private void InstallPlugin(string pluginName)
        {
            PluginManager.InstallPluginAsync(pluginName).CaptureContext().OnError(ex =>
            {
                Log.Error(ex, "Error while installing plugin");
                mMessageDialog.ShowError("Error occured while installing plugin", "OK");
            })
                         .WhenDone(result =>
                         {
                             // Each known failure status shows its own error and returns. Any
                             // other value, including ones not tested here, falls through and is
                             // treated as success.
                             if(result == PluginInstallCommandResult.Failure)
                             {
                                 mMessageDialog.ShowError("Installation failed", "OK");
                                 return ;
                             }
                             if (result == PluginInstallCommandResult.FailureCorruptedPlugin)
                             {
                                 mMessageDialog.ShowError("Installation failed. This Plugin is corrupted", "OK");
                                 return;
                             }
                             if (result == PluginInstallCommandResult.Incompatible)
                             {
                                 mMessageDialog.ShowError("Plugin is not compatible with this version of Connecter", "OK");
                                 return;
                             }
                             if (result == PluginInstallCommandResult.FailureAlreadyInstalled)
                             {
                                 mMessageDialog.ShowError("Plugin is already installed", "OK");
                                 return;
                             }
                             if (result == PluginInstallCommandResult.FailureNotFound)
                             {
                                 mMessageDialog.ShowError("Plugin not found", "OK");
                                 return;
                             }
                             // After success, the user must answer a restart question with three
                             // possible responses.
                             var response = mMessageDialog.ShowQuestion("Plugin installed successfuly. Restart is required", "Restart", "Exit", false, "Cancel");
                             // Only the Button1 response sends RestartApplication, and the other
                             // responses leave the application running unchanged.
                             if (response == MessageDialogResult.Button1)
                             {
                                 mMessageMediator.SendMessage<string>(MediatorActionMessages.RestartApplication);
                             }
                         });

        }
        /// <summary>
        /// Mirrors InstallPlugin, except that its error dialog receives the exception object
        /// itself, not a fixed button label.
        /// </summary>
        private void UninstallPlugin(string pluginName)
        {
            PluginManager.UninstallPluginAsync(pluginName).CaptureContext().OnError(ex =>
            {
                Log.Error(ex, "Error while uninstalling plugin");
                mMessageDialog.ShowError(ex, "Error occured while uninstalling plugin");
            })
                         .WhenDone(result =>
                         {
                             // Failure is the only status checked, and every other result is
                             // handled as a successful uninstall.
                             if (result == PluginUninstallCommandResult.Failure)
                             {
                                 mMessageDialog.ShowError("Uninstall failed. Plugin is not installed", "OK");
                                 return;
                             }
                             var response = mMessageDialog.ShowQuestion("Plugin uninstalled successfuly. Restart is required", "Restart", "Exit", false, "Cancel");
                             if (response == MessageDialogResult.Button1)
                             {
                                 mMessageMediator.SendMessage<string>(MediatorActionMessages.RestartApplication);
                             }
                         });
        }
        /// <summary>
        /// Runs when Ctrl+Alt+P is pressed, and builds the top-level menu whose three buttons start
        /// the install, uninstall and view flows.
        /// </summary>
        private void OnKeyCombinationHandler()
        {
            var options = new MultiButtonDialogOptions()
            {
                Caption = "MANAGE PLUGINS"
            };
            options.SetButtons(new ButtonInfo("INSTALL PLUGIN", InstallPluginButtonAction), new ButtonInfo("UNINSTALL PLUGIN", UninstallPluginButtonAction), new ButtonInfo("VIEW PLUGINS", ViewPluginsAction));
            // This menu is opened with ShowDialogAsync, whereas the nested dialogs it leads to use
            // ShowDialog.
            mButtonDialog.ShowDialogAsync(options);
        }
    }
}
