/*
 * Adds a plugin management menu to the application, opened with Ctrl+Alt+P, from which the user
 * installs, uninstalls and lists plugins through PluginManager. MEF exports it as an
 * IApplicationComponent. Initialize fills the main dialog with its three buttons and registers the
 * key handler. Each action starts a PluginManager call, logs errors and shows them through the
 * message mediator, and after a successful install or uninstall offers a restart. A second dialog
 * is reused for every plugin list: each caller sets its caption and buttons and clears the buttons
 * after ShowDialog returns.
 */
using Connecter.Extensibility;
using Connecter.Input;
using Connecter.Messaging;
using Connecter.Services;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace Connecter.Model.Components
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import instead of reusing one.
    /// </summary>
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class PluginManagerComponent : ApplicationComponentBase
    {
        readonly IKeyboardService mKeyboardService;
        readonly IMessageMediator mMessageMediator;
        readonly IDispatcherService mDispatcherService;
        readonly ITextInputDialog mTextInputDialog;
        readonly IMultiButtonDialog mButtonDialog;
        readonly IMultiButtonDialog mInstalledPluginsButtonDialog;

        [ImportingConstructor]
        public PluginManagerComponent(IKeyboardService keyboardService,
                            IMessageMediator messageMediator,
                            IDispatcherService dispatcherService,
                            ITextInputDialog textInputDialog,
                            IMultiButtonDialog buttonDialog,
                            IMultiButtonDialog installedPluginsButtonDialog)
        {
            mKeyboardService = keyboardService;
            mDispatcherService = dispatcherService;
            mMessageMediator = messageMediator;
            mTextInputDialog = textInputDialog;
            mButtonDialog = buttonDialog;
            mInstalledPluginsButtonDialog = installedPluginsButtonDialog;
        }

        /// <summary>
        /// Always reports Success. The menu is built once here and shown only later, from the key
        /// handler.
        /// </summary>
        public override AppComponentInitResult Initialize()
        {
            base.Initialize();

            mButtonDialog.Caption = "MANAGE PLUGINS";
            
            mButtonDialog.SetButtons(new List<ButtonInfo>() {
               new ButtonInfo("INSTALL PLUGIN", InstallPluginButtonAction)
                ,new ButtonInfo("UNINSTALL PLUGIN",UninstallPluginButtonAction)
                ,new ButtonInfo("VIEW PLUGINS",ViewPluginsAction)

            });
            // Ctrl+Alt+P opens the menu; see OnKeyCombinationHandler.
            mKeyboardService.RegisterHandler(Key.P, ModifierKeys.Control | ModifierKeys.Alt, OnKeyCombinationHandler);

            return AppComponentInitResult.Success;
        }

        /// <summary>
        /// GetActivePluginsStatus is called synchronously. Each status becomes a button with an
        /// empty action, for example "Name: X  Status: Y", so the list only displays information.
        /// </summary>
        void ViewPluginsAction()
        {
            IEnumerable<PluginStatus> statuses = PluginManager.GetActivePluginsStatus();
            if (!statuses.Any())
            {
                mMessageMediator.SendShowInfoMessage("There are not active plugins");
                return;
            }

            mInstalledPluginsButtonDialog.Caption = "PLUGINS";
            mInstalledPluginsButtonDialog.SetButtons(statuses.Select(p => new ButtonInfo(string.Format("Name: {0}  Status: {1}", p.Name,p.Status), () => { })));
            mInstalledPluginsButtonDialog.ShowDialog();
            // Clears the buttons once ShowDialog returns, so the next caller of the reused dialog
            // starts with no buttons.
            mInstalledPluginsButtonDialog.ClearButtons();
        }

        void InstallPluginButtonAction()
        {
            InstallPluginButtonActionPublic();
        }

        /// <summary>
        /// Text is cleared so the previous entry does not reappear. Only OK with non-empty text
        /// goes on to install; cancelling does nothing. A name of only spaces passes the
        /// IsNullOrEmpty check.
        /// </summary>
        void InstallPluginButtonActionPublic()
        {
            mTextInputDialog.Text = string.Empty;
            mTextInputDialog.Caption = "Enter plugin name";

            if (mTextInputDialog.ShowDialog() == TextInputDialogResult.OK)
            {
                string name = mTextInputDialog.Text;
                if (string.IsNullOrEmpty(name))
                {
                    mMessageMediator.SendShowErrorMessage("Enter a valid plugin name");
                    return;
                }

                InstallPlugin(name);
            }
        }
        void InstallPluginButtonActionInternal()
        {
            PluginManager.GetAvailablePluginsAsync()
                      .CaptureContext()
                      .OnError(ex =>
                      {
                          sybelio.Diagnostics.Log.Error(ex, "Error while retrieveing plugins");
                          mMessageMediator.SendShowErrorMessage("Sorry... something went wrong");
                      })
                      .WhenDone(plugins =>
                      {
                          if (!plugins.Any())
                          {
                              mMessageMediator.SendShowInfoMessage("No plugins are available");
                              return;
                          }

                          mInstalledPluginsButtonDialog.Caption = "SELECT PLUGIN";
                          mInstalledPluginsButtonDialog.SetButtons(plugins.Select(p => new ButtonInfo(p.Name, () => InstallPlugin(p.Name))));
                          mInstalledPluginsButtonDialog.ShowDialog();
                          mInstalledPluginsButtonDialog.ClearButtons();
                      });
        }

        /// <summary>
        /// Lists installed plugins as buttons, each of which uninstalls that plugin by name. An
        /// empty list produces an info message instead of a dialog.
        /// </summary>
        void UninstallPluginButtonAction()
        {
            PluginManager.GetInstallledPluginsAsync()
                 .CaptureContext()
                 .OnError(ex =>
                 {
                     sybelio.Diagnostics.Log.Error(ex, "Error while retrieveing installed plugins");
                     mMessageMediator.SendShowErrorMessage("Sorry... something went wrong");
                 })
                 .WhenDone(plugins =>
                 {
                     if (!plugins.Any())
                     {
                         mMessageMediator.SendShowInfoMessage("No plugins are installed");
                         return;
                     }

                     mInstalledPluginsButtonDialog.Caption = "SELECT PLUGIN";
                     // Picking a plugin closes the list. The flag stays set on this reused dialog
                     // after the uninstall flow ends.
                     mInstalledPluginsButtonDialog.CloseOnButtonClick = true;
                     mInstalledPluginsButtonDialog.SetButtons(plugins.Select(p => new ButtonInfo(p.Name, () => UninstallPlugin(p.Name))));
                     mInstalledPluginsButtonDialog.ShowDialog();
                     mInstalledPluginsButtonDialog.ClearButtons();

                 });

        }

        /// <summary>
        /// Each PluginInstallCommandResult failure value is mapped to its own message. Any other
        /// value, including success, falls through to the restart question. An exception from the
        /// call itself goes to OnError and produces a generic message.
        /// </summary>
        void InstallPlugin(string pluginName)
        {
            PluginManager.InstallPluginAsync(pluginName)
                         .CaptureContext()
                         .OnError(ex =>
                         {
                             sybelio.Diagnostics.Log.Error(ex, "Error while installing plugin");
                             mMessageMediator.SendShowErrorMessage("Error occured while installing plugin");
                         })
                         .WhenDone(result =>
                         {
                             if (result == PluginInstallCommandResult.Failed)
                                 mMessageMediator.SendShowErrorMessage("Installation failed");
                             else if (result == PluginInstallCommandResult.PluginIsCorrupted)
                                 mMessageMediator.SendShowErrorMessage("Installation failed. This Plugin is corrupted");
                             else if (result == PluginInstallCommandResult.PluginIsNotCompatible)
                                 mMessageMediator.SendShowErrorMessage("Plugin is not compatible with this version of Connecter");
                             else if (result == PluginInstallCommandResult.PluginIsInstalled)
                                 mMessageMediator.SendShowErrorMessage("Plugin is already installed");
                             else if (result == PluginInstallCommandResult.PluginNotFound)
                                 mMessageMediator.SendShowErrorMessage("Plugin not found");
                             else
                             {
                                 var response = mMessageMediator.SendShowQuestionMessage("Plugin installed successfuly. Restart is required", "Restart", "Exit", false, "Cancel");
                                 // Only an OK answer sends the restart message through the
                                 // mediator; any other answer leaves the application running.
                                 if (response == MessageDialogResult.OK)
                                 {
                                     mMessageMediator.SendMessage<string>(MediatorActionMessages.RestartApplication);
                                 }
                             }
                         });
        }

        /// <summary>
        /// Only PluginNotInstalled counts as a failure; every other result is reported as a
        /// successful uninstall. Unlike install, the error path passes the exception on to the
        /// mediator.
        /// </summary>
        void UninstallPlugin(string pluginName)
        {
            PluginManager.UninstallPluginAsync(pluginName)
                          .CaptureContext()
                          .OnError(ex =>
                          {
                              sybelio.Diagnostics.Log.Error(ex, "Error while uninstalling plugin");
                              mMessageMediator.SendShowErrorMessage(ex,"Error occured while uninstalling plugin");
                          })
                         .WhenDone(result =>
                         {
                             if (result == PluginUninstallCommandResult.PluginNotInstalled)
                                 mMessageMediator.SendShowErrorMessage("Uninstall failed. Plugin is not installed");
                             else
                             {
                                 var response = mMessageMediator.SendShowQuestionMessage("Plugin uninstalled successfuly. Restart is required", "Restart", "Exit", false, "Cancel");
                                 if (response == MessageDialogResult.OK)
                                 {
                                     mMessageMediator.SendMessage<string>(MediatorActionMessages.RestartApplication);
                                 }
                             }
                         });
        }


        /// <summary>
        /// BeginInvoke at ApplicationIdle queues the menu to open after pending dispatcher work.
        /// The key handler therefore returns at once instead of waiting while the dialog is shown.
        /// </summary>
        void OnKeyCombinationHandler()
        {
            mDispatcherService.BeginInvoke(() => mButtonDialog.ShowDialog(),DispatcherPriority.ApplicationIdle);
        }
    }
}
