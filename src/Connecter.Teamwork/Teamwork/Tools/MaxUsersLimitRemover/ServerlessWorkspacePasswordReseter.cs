/*
 * Lets a user reset the password of the active serverless workspace through the Ctrl+Alt+A
 * shortcut. The shortcut is registered only when the active workspace type is Teamwork. Pressing
 * it runs a thread-pool task that opens a settings dialog for a key and the new password entered
 * twice. When both entries match, the task asks the workspace manager to change the password. A
 * flag keeps a second press from opening another dialog while one is open, and every outcome is
 * reported through message dialogs.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;
using Connecter.Extensibility;
using Connecter.Input;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.Tools.MaxUsersLimitRemover
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IApplicationComponent))]
    internal class ServerlessWorkspacePasswordReseter : ApplicationComponentBase
    {
        [ImportingConstructor]
        public ServerlessWorkspacePasswordReseter(
            IMessageDialog messageDialog,
            ISettingsDialog settingsDialog,
            IKeyboardService keyboardService,
            ITeamworkModuleState teamworkModuleState,
            IServerlessTeamworkWorkspaceManager workspaceManager)
        {
            mMessageDialog = messageDialog;
            mSettingsDialog = settingsDialog;
            mKeyboardService = keyboardService;
            mWorkspaceManager = workspaceManager;
            mTeamworkModuleState = teamworkModuleState;
        }

        #region Methods
        /// <summary>
        /// For any other workspace type the method returns Discard before the shortcut handler is
        /// registered.
        /// </summary>
        public override AppComponentInitResult Initialize()
        {
            if (mTeamworkModuleState.ActiveWorkspace.WorkspaceType != WorkspaceType.Teamwork)
            {
                return AppComponentInitResult.Discard;
            }
            
            mKeyboardService.RegisterHandler(Key.A, ModifierKeys.Control | ModifierKeys.Alt, ChangePassword);
            return AppComponentInitResult.Keep;
        }

        /// <summary>
        /// The keyboard handler returns without waiting for the task. Failures that escape the task
        /// reach the OnError callback, which logs them and shows an error message.
        /// </summary>
        private void ChangePassword()
        {
            ChangePasswordAsync()
                .ContinueOnDefaultContext()
                .OnError(ex =>
                {
                    Log.Error(ex, "Error while trying to change password");
                    mMessageDialog.ShowErrorAsync("Error occured while changing password");
                });
        }

        private Task ChangePasswordAsync()
        {
            // Task.Run moves the dialog flow off the thread that raised the shortcut.
            return Task.Run(async () =>
            {
                // A press while the dialog is already shown returns at once, so only one reset
                // dialog is open at a time.
                if (mIsVisible)
                    return;

                var serverlessWorkspace =
                    mTeamworkModuleState.ActiveWorkspace as IServerlessTeamworkWorkspace;

                // A Teamwork workspace that does not implement the serverless interface is skipped
                // without any message.
                if (serverlessWorkspace == null)
                {
                    return;
                }

                mIsVisible = true;

                // Exceptions here are logged and then swallowed, so they never reach the OnError
                // callback in ChangePassword.
                try
                {
                    var settings = new ResetPasswordSettings();
                    var options = new SettingsDialogOptions("Reset Workspace Password", "SettingsIconGeometry", settings);
                    var result = await mSettingsDialog.ShowDialogAsync(options).ConfigureAwait(false);

                    // Any choice other than Cancel goes on to the match check. string.Equals
                    // compares ordinally, so two empty or two null entries also count as a match.
                    if (result.UserChoice != DialogUserChoice.Cancel)
                    {
                        if (string.Equals(settings.Password, settings.RepeatPassword))
                        {
                            await ChangePasswordAsync(serverlessWorkspace, settings).ConfigureAwait(false);
                        }
                        else
                        {
                            await mMessageDialog.ShowErrorAsync("Passwords do not match").ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while changing password");
                }
                finally
                {
                    // Clearing the flag in finally lets the shortcut open the dialog again after a
                    // cancel, a mismatch or an error.
                    mIsVisible = false;
                }
            });

        }

        /// <summary>
        /// When the manager returns false, the user is told the key is invalid, and no other cause
        /// is shown.
        /// </summary>
        private async Task ChangePasswordAsync(IServerlessTeamworkWorkspace workspace, ResetPasswordSettings settings)
        {
            var result = await mWorkspaceManager.ChangeWorkspacePasswordAsync(workspace, settings.Key, settings.Password).ConfigureAwait(false);

            if (result)
            {
                await mMessageDialog.ShowInfoAsync("Password changed successfully").ConfigureAwait(false);
            }
            else
            {
                await mMessageDialog.ShowErrorAsync("Invalid key").ConfigureAwait(false);
            }
        }

        #endregion

        #region Variables

        private readonly IMessageDialog mMessageDialog;
        private readonly ISettingsDialog mSettingsDialog;
        private readonly IKeyboardService mKeyboardService;

        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IServerlessTeamworkWorkspaceManager mWorkspaceManager;

        private bool mIsVisible;


        #endregion
    }

    /// <summary>
    /// Holds the values entered in the reset dialog. The attribute on each property sets its label
    /// and control type, and the password fields use password boxes.
    /// </summary>
    internal class ResetPasswordSettings
    {
        [DynamicAttributeDescriptor("Key", 1d, controlType: DynamicAttributeControlType.TextBox)]
        public string Key { get; set; }
        
        [DynamicAttributeDescriptor("Password", 2d, controlType: DynamicAttributeControlType.PasswordBox)]
        public string Password { get; set; }

        [DynamicAttributeDescriptor("Repeat password", 3d, controlType: DynamicAttributeControlType.PasswordBox)]
        public string RepeatPassword { get; set; }
    }
}
