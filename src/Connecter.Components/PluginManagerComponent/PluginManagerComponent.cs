/*
 * Adds a plugin management menu: Ctrl+Alt+P opens a dialog whose three buttons install, uninstall
 * or list plugins through the static PluginManager. Install asks for a plugin name in a text
 * dialog, while uninstall fetches the installed plugins and offers one button per plugin. Each
 * asynchronous PluginManager call logs and shows an error on failure, and on completion turns its
 * result into a message. After a successful install or uninstall the user is asked about a
 * restart, and a Yes answer sends RestartApplicationMessage through the message mediator.
 */
using Connecter.Extensibility;
using Connecter.Input;
using Connecter.Messaging;
using Connecter.Services;
using sybelio.Diagnostics;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;

namespace Connecter.Components.PluginManagerComponent
{
    /// <summary>
    /// NonShared makes MEF create a separate instance for each import of IApplicationComponent.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IApplicationComponent))]
    internal class PluginManagerComponent : ApplicationComponentBase
    {
        private readonly IKeyboardService mKeyboardService;
        private readonly IMessageMediator mMessageMediator;
        private readonly IMessageDialog mMessageDialog;
        private readonly IMultiButtonDialog mButtonDialog;
        private readonly ITextInputDialog mTextInputDialog;

        [ImportingConstructor]
        public PluginManagerComponent(IKeyboardService keyboardService,
            IMessageMediator messageMediator,
            IMessageDialog messageDialog,
            ITextInputDialog textInputDialog,
            IMultiButtonDialog buttonDialog)
        {
            mKeyboardService = keyboardService;
            mMessageMediator = messageMediator;
            mTextInputDialog = textInputDialog;
            mMessageDialog = messageDialog;
            mButtonDialog = buttonDialog;
        }

        /// <summary>
        /// The base initialisation runs before the shortcut is registered; the Ctrl+Alt+P handler
        /// is how the shown code reaches every plugin dialog.
        /// </summary>
        public override AppComponentInitResult Initialize()
        {
            base.Initialize();
            mKeyboardService.RegisterHandler(Key.P, ModifierKeys.Alt | ModifierKeys.Control, OnKeyCombinationHandler);
            return AppComponentInitResult.Keep;
        }


        /// <summary>
        /// Shows each active plugin as a button labelled with its name and status; every button's
        /// action is empty, so the dialog only displays information. With no active plugins an info
        /// message appears instead and no dialog opens.
        /// </summary>
        private void ViewPluginsAction()
        {
            var plugins = PluginManager.GetActivePluginsStatus();
            if (!plugins.Any())
            {
                mMessageDialog.ShowInfo("There are not active plugins");
                return;
            }

            var dialogParams = new MultiButtonDialogOptions { Caption = "PLUGINS" };
            dialogParams.SetButtons(plugins.Select(p => new ButtonInfo(string.Format("Name: {0}  Status: {1}", p.Name, p.Status), () => { })));

            mButtonDialog.ShowDialog(dialogParams);
        }

        /// <summary>
        /// Handler of the INSTALL PLUGIN button; it delegates to the name-entry flow below.
        /// </summary>
        private void InstallPluginButtonAction()
        {
            InstallPluginButtonActionPublic();
        }

        private void InstallPluginButtonActionPublic()
        {
            var pluginInfo = new TextInputDialogOptions("Enter plugin name");
            var result = mTextInputDialog.ShowDialog(pluginInfo);
            // Only an Ok choice proceeds, so a cancelled dialog does nothing. After Ok, a null or
            // empty name shows an error and installs nothing; otherwise the text goes to
            // InstallPlugin exactly as typed, with no trimming.
            if (result.UserChoice == DialogUserChoice.Ok)
            {
                var pluginName = result.Text;
                if (pluginName.IsNullOrEmpty())
                {
                    mMessageDialog.ShowError("Enter a valid plugin name");
                    return;
                }

                InstallPlugin(pluginName);
            }
        }

        /// <summary>
        /// Fetches the available plugins and shows one button per plugin whose action installs that
        /// plugin by name; an empty list shows an info message, and a failure is logged and
        /// reported with a generic error.
        /// </summary>
        private void InstallPluginButtonActionInternal()
        {
            PluginManager.GetAvailablePluginsAsync()
                .CaptureContext()
                .OnError(ex =>
                {
                    Log.Error(ex, "Error while retrieveing plugins");
                    mMessageDialog.ShowError("Sorry... something went wrong");
                })
                .WhenDone(plugins =>
                    {
                        if (!plugins.Any())
                        {
                            mMessageDialog.ShowInfo("No plugins are available");
                            return;
                        }

                        var dialogParams = new MultiButtonDialogOptions { Caption = "SELECT PLUGIN" };
                        dialogParams.SetButtons(plugins.Select(p => new ButtonInfo(p.Name, () => InstallPlugin(p.Name))));

                        mButtonDialog.ShowDialog(dialogParams);
                    });
        }

        /// <summary>
        /// Fetches the installed plugins; an empty list ends with an info message, and a failure is
        /// logged and shown as a generic error.
        /// </summary>
        private void UninstallPluginButtonAction()
        {
            PluginManager.GetInstallledPluginsAsync().CaptureContext()
                .OnError(ex =>
                {
                    Log.Error(ex, "Error while retrieveing installed plugins");
                    mMessageDialog.ShowError("Sorry... something went wrong");
                })
                .WhenDone(plugins =>
                    {
                        if (!plugins.Any())
                        {
                            mMessageDialog.ShowInfo("No plugins are installed");
                            return;
                        }

                        // CloseOnButtonClick is set on this selection dialog only; each button
                        // captures its own plugin name for UninstallPlugin.
                        var dialogParams = new MultiButtonDialogOptions { Caption = "SELECT PLUGIN", CloseOnButtonClick = true };
                        dialogParams.SetButtons(plugins.Select(p => new ButtonInfo(p.Name, () => UninstallPlugin(p.Name))));

                        mButtonDialog.ShowDialog(dialogParams);
                    });
        }

        private void InstallPlugin(string pluginName)
        {
            PluginManager.InstallPluginAsync(pluginName)
            .CaptureContext()
            .OnError(ex =>
            {
                // An exception from the install task is logged and reported with a fixed message.
                Log.Error(ex, "Error occured while installing plugin");
                mMessageDialog.ShowError("Error occured while installing plugin");
            })
            .WhenDone(result =>
              {
                  // Five result values each map to a specific error and none of them offers a
                  // restart; for example PluginAlreadyInstalled shows "Plugin is already
                  // installed" and stops there.
                  if (result == PluginInstallCommandResult.Fail)
                  {
                      mMessageDialog.ShowError("Installation failed");
                  }
                  else if (result == PluginInstallCommandResult.PluginCorrupted)
                  {
                      mMessageDialog.ShowError("Installation failed. This Plugin is corrupted");
                  }
                  else if (result == PluginInstallCommandResult.PluginNotCompatible)
                  {
                      mMessageDialog.ShowError("Plugin is not compatible with this version of Connecter");
                  }
                  else if (result == PluginInstallCommandResult.PluginAlreadyInstalled)
                  {
                      mMessageDialog.ShowError("Plugin is already installed");
                  }
                  else if (result == PluginInstallCommandResult.PluginNotFound)
                  {
                      mMessageDialog.ShowError("Plugin not found");
                  }
                  else
                  {
                      // Any result not matched above counts as success; only a
                      // MessageDialogResult.Yes answer sends the restart message, and every other
                      // answer leaves the application running.
                      var dlgRes = mMessageDialog.ShowQuestion("Plugin installed successfully. Restart is required",
                                  "Restart", "Exit", false, "Cancel");
                      if (dlgRes == MessageDialogResult.Yes)
                      {
                          mMessageMediator.SendMessage<string>("RestartApplicationMessage");
                      }
                  }
              });
        }

        private void UninstallPlugin(string pluginName)
        {
            PluginManager.UninstallPluginAsync(pluginName).CaptureContext()
                .OnError(ex =>
                {
                    Log.Error(ex, "Error occured while uninstalling plugin");
                    // This error dialog also receives the exception itself, unlike the one in the
                    // install path.
                    mMessageDialog.ShowError(ex, "Error occured while uninstalling plugin");
                })
                .WhenDone(result =>
                  {
                      // Only PluginNotInstalled counts as a failure; every other uninstall result
                      // leads to the restart question.
                      if (result == PluginUninstallCommandResult.PluginNotInstalled)
                      {
                          mMessageDialog.ShowError("Uninstall failed. Plugin is not installed");
                      }
                      else
                      {
                          var dlgRes = mMessageDialog.ShowQuestion("Plugin uninstalled successfully. Restart is required",
                                        "Restart", "Exit", false, "Cancel");
                          if (dlgRes == MessageDialogResult.Yes)
                          {
                              mMessageMediator.SendMessage<string>("RestartApplicationMessage");
                          }
                      }
                  });
        }

        /// <summary>
        /// Builds the top-level menu; the value returned by ShowDialogAsync is not awaited, so the
        /// key handler does not wait for the dialog to close.
        /// </summary>
        private void OnKeyCombinationHandler()
        {
            var dialogParams = new MultiButtonDialogOptions { Caption = "MANAGE PLUGINS" };
            dialogParams.SetButtons(
                new ButtonInfo("INSTALL PLUGIN", InstallPluginButtonAction),
                new ButtonInfo("UNINSTALL PLUGIN", UninstallPluginButtonAction),
                new ButtonInfo("VIEW PLUGINS", ViewPluginsAction));

            mButtonDialog.ShowDialogAsync(dialogParams);
        }

    }
}
