/*
 * Connects the user to a hosted teamwork workspace in four steps: pick or log in a user, fetch
 * that user's workspaces behind a loading dialog, let the user pick one from a button dialog, then
 * set it as the startup workspace and broadcast an activation message. Each step returns a result
 * object, and a cancelled step stops the chain with Canceled. Workspace fetching runs in an async
 * void method that reports through a TaskCompletionSource. This lets an invalid-password failure
 * go back through login and retry recursively while the caller keeps awaiting the same task.
 */
using Connecter.Messaging;
using Connecter.Services;
using Connecter.Teamwork;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.ViewModels.Workspaces
{
    class ActivateHostedTeamworkWorkspaceAction
    {
        /// <summary>
        /// Dependencies are set once by the constructor and never reassigned; mMessageDialog serves
        /// both blocking prompts and the fire-and-forget error at the empty-workspace check.
        /// </summary>
        readonly IMessageDialog mMessageDialog;
        readonly IMessageMediator mMessageMediator;
        readonly IMultiButtonDialog mMultiButtonDialog;
        readonly IMultiFieldTextInputDialog mMultiFieldTextInputDialog;
        readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
        readonly IHostedTeamworkWorkspaceManager mHostedTeamworkWorkspaceManager;

        public ActivateHostedTeamworkWorkspaceAction(IMessageDialog messageDialog,
                                                     IMessageMediator messageMediator,
                                                     IMultiButtonDialog multiButtonDialog,
                                                     IMultiFieldTextInputDialog multiFieldTextInputDialog,
                                                     ILoadingDialogPresenterService loadingDialogPresenter,
                                                     IHostedTeamworkWorkspaceManager hostedTeamworkWorkspaceManager)
        {
            this.mMessageDialog = messageDialog;
            this.mMessageMediator = messageMediator;
            this.mMultiButtonDialog = multiButtonDialog;
            this.mLoadingDialogPresenter = loadingDialogPresenter;
            this.mMultiFieldTextInputDialog = multiFieldTextInputDialog;
            this.mHostedTeamworkWorkspaceManager = hostedTeamworkWorkspaceManager;
        }

        /// <summary>
        /// Any exception that escapes the step chain is caught here, logged and shown to the user,
        /// and then reported as Failed. Exceptions handled inside individual steps never reach this
        /// handler.
        /// </summary>
        public async Task<WorkspaceActionResult> ExecuteAsync()
        {
            WorkspaceActionResult result = WorkspaceActionResult.None;

            try
            {
                result = await ActivateHostedTeamworkWorkspaceAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while connecting to HostedTeamworkWorkspace");
                // The user-facing text is derived from the exception by ActionMessages rather than
                // using ex.Message directly.
                mMessageDialog.ShowError(ActionMessages.GetErrorMessageFromException(ex), "OK");
                result = WorkspaceActionResult.Failed;
            }

            return result;
        }

        async Task<WorkspaceActionResult> ActivateHostedTeamworkWorkspaceAsync()
        {
            WorkspaceActionResult result = WorkspaceActionResult.None;

            UserResult userResult = await this.GetUserAsync();
            if (userResult.IsCancelled)
            {
                result = WorkspaceActionResult.Canceled;
                return result;
            }

            IHostedTeamworkWorkspaceUser user = userResult.User;

            GetWorkspacesResult getWorkspacesResult = await this.GetWorkspacesForUserAsync(user);
            if (getWorkspacesResult.IsCancelled)
            {
                result = WorkspaceActionResult.Canceled;
                return result;
            }
            else if (!getWorkspacesResult.Workspaces.Any())
            {
                // The error dialog task is not awaited, so Canceled is returned without waiting
                // for the user to dismiss the message.
                Task t = this.mMessageDialog.ShowErrorAsync("You don't have access to any workspaces");
                result = WorkspaceActionResult.Canceled;
                return result;
            }

            // Runs synchronously: the button dialog blocks until the user picks a workspace or
            // closes it.
            PickWorkspaceResult pickWorkspaceResult = this.AskUserToPickWorkspace(getWorkspacesResult.Workspaces);
            if (pickWorkspaceResult.IsCancelled)
            {
                result = WorkspaceActionResult.Canceled;
                return result;
            }

            result = await this.ActivateWorkspaceAsync(user, pickWorkspaceResult.Workspace);

            return result;
        }

        /// <summary>
        /// Offers the manager's active user first. Yes reuses it, Cancel stops the flow, and any
        /// other answer (the "Use different user" button) falls through to the login loop below.
        /// With no active user, it goes straight to login.
        /// </summary>
        async Task<UserResult> GetUserAsync()
        {
            UserResult result;

            IHostedTeamworkWorkspaceUser user = await this.mHostedTeamworkWorkspaceManager.GetActiveUserAsync();
            if (user != null)
            {
                MessageDialogResult dialogResult = this.mMessageDialog.ShowQuestion(string.Format("Active user:\n\n{0}", user.Email),
                                                                                    "Use active", "Use different user", true, "Cancel");
                if (dialogResult == MessageDialogResult.Yes)
                {
                    result = UserResult.Successful(user);
                    return result;
                }
                else if (dialogResult == MessageDialogResult.Cancel)
                {
                    result = UserResult.Canceled();
                    return result;
                }
            }

            // The loop ends only when a login is cancelled or yields a non-null user.
            bool authenticated = false;
            do
            {
                UserResult authenticateUserResult = await this.AuthenticateUserAsync();

                if (authenticateUserResult.IsCancelled)
                {
                    result = UserResult.Canceled();
                    return result;
                }
                else
                {
                    user = authenticateUserResult.User;

                    if (user == null)
                    {
                        this.mMessageDialog.ShowError("No user is active. Please login first", "OK");
                    }
                    else
                    {
                        authenticated = true;
                    }
                }
            }
            while (!authenticated);

            result = UserResult.Successful(user);

            return result;
        }

        /// <summary>
        /// Shows an email and password dialog until the credentials authenticate or the user
        /// cancels. emailFieldValue pre-fills the email, as the re-login after an invalid password
        /// does. The same options and field objects are reused on every pass of the loop.
        /// </summary>
        async Task<UserResult> AuthenticateUserAsync(string emailFieldValue = null)
        {
            UserResult result;
            IHostedTeamworkWorkspaceUser user;

            MultiFieldTextInputDialogOptions options = new MultiFieldTextInputDialogOptions();

            MultiFieldTextInputDialogFieldsList fieldsList = options.FieldsList;

            // Relies on FieldsList supplying at least two fields: index 0 serves as email and
            // index 1 as password.
            ITextField emailField = fieldsList.Fields[0];
            ITextField passwordField = fieldsList.Fields[1];

            if (emailFieldValue != null)
            {
                emailField.Text = emailFieldValue;
            }

            emailField.Caption = "email";
            emailField.IsVisible = true;

            passwordField.Caption = "password";
            passwordField.IsPasswordField = true;
            passwordField.IsVisible = true;

            bool healthyInput = false;

            string email = null;
            string password = null;
            user = null;

            do
            {
                DialogUserChoice choice = this.mMultiFieldTextInputDialog.ShowDialog(options);
                if (choice == DialogUserChoice.Cancel)
                {
                    result = UserResult.Canceled();
                    return result;
                }

                email = emailField.Text;
                password = passwordField.Text;

                // A continue inside do-while jumps to the condition; healthyInput is still false,
                // so the dialog is shown again.
                if (StringUtil.IsNullOrEmpty(email))
                {
                    this.mMessageDialog.ShowError("Email cannot be empty", "OK");
                    continue;
                }

                if (StringUtil.IsNullOrEmpty(password))
                {
                    this.mMessageDialog.ShowError("Password cannot be empty", "OK");
                    continue;
                }

                // TryAuthenticateUserAsync has already shown its own error and returns null on
                // failure, so a bad login simply repeats the dialog.
                user = await this.TryAuthenticateUserAsync(email, password);
                healthyInput = user != null;
            }
            while (!healthyInput);

            result = UserResult.Successful(user);

            return result;
        }

        /// <summary>
        /// The returned task completes only when some path in GetWorkspacesForUser calls SetResult,
        /// possibly after several re-login rounds.
        /// </summary>
        Task<GetWorkspacesResult> GetWorkspacesForUserAsync(IHostedTeamworkWorkspaceUser user)
        {
            TaskCompletionSource<GetWorkspacesResult> taskCS = new TaskCompletionSource<GetWorkspacesResult>();

            this.GetWorkspacesForUser(user, taskCS);

            return taskCS.Task;
        }

        /// <summary>
        /// Every path ends in exactly one SetResult on taskCS. These are: success, a No answer, the
        /// callback after an error message, a cancelled or failed re-login, or a hand-off to a
        /// recursive call that takes over the same taskCS.
        /// </summary>
        async void GetWorkspacesForUser(IHostedTeamworkWorkspaceUser user, TaskCompletionSource<GetWorkspacesResult> taskCS)
        {
            bool reauthenticate = false;

            ILoadingDialog loadingDialog = await this.mLoadingDialogPresenter.ShowLoadingDialogAsync("Acquiring workspaces...");

            try
            {
                IEnumerable<IHostedTeamworkWorkspace> workspaces = await this.mHostedTeamworkWorkspaceManager.GetWorkspacesForUserAsync(user);
                // The loading dialog is closed before the result is set, so the awaiting caller
                // never continues while it is still showing.
                await loadingDialog.StopLoadingAsync();
                taskCS.SetResult(GetWorkspacesResult.Successful(workspaces));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while getting workspaces for user");

                // An invalid password is handled apart from other errors because the user can
                // re-enter it. Only "No" ends the flow; both "Yes" and "Cancel"
                // set reauthenticate, so cancelling the question still leads to the login dialog.
                if (ex is InvalidPasswordExeption)
                {
                    // The dialog is stopped without a message so the password question is not
                    // stacked behind it.
                    loadingDialog.StopLoading();
                    MessageDialogResult messageResult = this.mMessageDialog.ShowQuestion(string.Format("{0}\n\nEnter new password?", ex.Message), "Yes", "No", false, "Cancel");

                    if (messageResult == MessageDialogResult.No)
                    {
                        taskCS.SetResult(GetWorkspacesResult.Canceled());
                    }
                    else
                    {
                        reauthenticate = true;
                    }
                }
                else
                {
                    // A network failure gets a generic text, an invalid username shows the
                    // exception's own text, and anything else gets a catch-all.
                    string message = null;
                    if (ex is System.Net.WebException)
                    {
                        message = "Error while connecting to server";
                    }
                    else if (ex is InvalidUsernameExeption)
                    {
                        message = ex.Message;
                    }
                    else
                    {
                        message = "Error occured";
                    }

                    // The result is set only in the callback, after the user dismisses the
                    // message, so the caller stays blocked until then. It is Canceled, not a
                    // fault, so the whole action ends as Canceled here.
                    loadingDialog.StopLoading(message, delegate { taskCS.SetResult(GetWorkspacesResult.Canceled()); });
                }
            }

            // Re-login runs after the try/catch, once the loading dialog is closed. It pre-fills
            // the email of the user whose password was rejected.
            if (reauthenticate)
            {
                try
                {
                    UserResult userResult = await this.AuthenticateUserAsync(user.Email);
                    if (userResult.IsCancelled)
                    {
                        taskCS.SetResult(GetWorkspacesResult.Canceled());
                    }
                    else
                    {
                        // The same taskCS is passed on and this invocation ends, leaving the
                        // result to the new one. For example, two wrong passwords chain three
                        // invocations, and the third sets the result.
                        this.GetWorkspacesForUser(userResult.User, taskCS);
                    }
                }
                catch (Exception exAuth)
                {
                    Log.Error(exAuth, "Error while reauthenticating user");
                    // A failure during re-login is logged and reported as Canceled rather than
                    // rethrown; the async void caller could not pass it on.
                    taskCS.SetResult(GetWorkspacesResult.Canceled());
                }
            }
        }

        /// <summary>
        /// Returns the authenticated user, or null after any exception. errorMessage stays null on
        /// success and otherwise carries the text shown when the loading dialog stops.
        /// </summary>
        async Task<IHostedTeamworkWorkspaceUser> TryAuthenticateUserAsync(string email, string password)
        {
            IHostedTeamworkWorkspaceUser user = null;

            ILoadingDialog loadingDialog = await this.mLoadingDialogPresenter.ShowLoadingDialogAsync("Authenticating...");

            string errorMessage = null;

            try
            {
                user = await this.mHostedTeamworkWorkspaceManager.AuthenticateUserAsync(email, password);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while authenticating user");

                // Network errors get a generic text; invalid username or password exceptions show
                // their own message; anything else gets a catch-all text.
                if (ex is System.Net.WebException)
                {
                    errorMessage = "Error while connecting to server";
                }
                else if (ex is InvalidUsernameExeption || ex is InvalidPasswordExeption)
                {
                    errorMessage = ex.Message;
                }
                else
                {
                    errorMessage = "Unknown error occured";
                }
            }

            // The await holds the login loop until the dialog has closed, so the credentials
            // dialog does not reopen over it.
            await loadingDialog.StopLoadingAndWaitToCloseAsync(errorMessage);

            return user;
        }

        /// <summary>
        /// Builds one button per workspace, labelled with its DisplayName. Each button's callback
        /// stores its workspace in the captured local. The dialog closes on the first click, so at
        /// most one workspace is stored. Closing it without a click leaves workspace null, which
        /// maps to Canceled.
        /// </summary>
        PickWorkspaceResult AskUserToPickWorkspace(IEnumerable<IHostedTeamworkWorkspace> workspaces)
        {
            IHostedTeamworkWorkspace workspace = null;

            MultiButtonDialogOptions options = new MultiButtonDialogOptions()
            {
                Caption = "SELECT WORKSPACE",
                CloseOnButtonClick = true,
            };

            IEnumerable<ButtonInfo> btns = workspaces.Select(w => new ButtonInfo(w.DisplayName,
                                                                       delegate
                                                                       {
                                                                           workspace = w;
                                                                       }));
            options.SetButtons(btns);

            this.mMultiButtonDialog.ShowDialog(options);

            if (workspace != null)
            {
                return PickWorkspaceResult.Successful(workspace);
            }

            return PickWorkspaceResult.Canceled();
        }

        /// <summary>
        /// Sets the chosen workspace as the user's startup workspace. It then waits for the success
        /// text to close before sending ActivateWorkspaceMessage through the mediator. The message
        /// is sent only after both steps succeed.
        /// </summary>
        async Task<WorkspaceActionResult> ActivateWorkspaceAsync(IHostedTeamworkWorkspaceUser user, IHostedTeamworkWorkspace workspace)
        {
            WorkspaceActionResult result = WorkspaceActionResult.None;

            ILoadingDialog loadingDialog = await this.mLoadingDialogPresenter.ShowLoadingDialogAsync(ActionMessages.GetActivatingWorkspaceDialogText(workspace));

            try
            {
                await this.mHostedTeamworkWorkspaceManager.SetStartupWorkspaceAsync(user, workspace);
                await loadingDialog.StopLoadingAndWaitToCloseAsync(ActionMessages.GetTextOnSuccessfulActivation(workspace));
                this.mMessageMediator.SendMessage(new ActivateWorkspaceMessage(workspace));

                result = WorkspaceActionResult.Successful;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while settings startup workspace");

                // For example, WorkspaceNotFoundException yields "Connecting to workspace
                // failed\n\nCannot find workspace", and an access exception appends its own
                // message. Other exceptions leave just the first line.
                string message = "Connecting to workspace failed";

                if (ex is WorkspaceAccessException)
                {
                    message += string.Format("\n\n{0}", ex.Message);
                }
                else if (ex is WorkspaceNotFoundException)
                {
                    message += "\n\nCannot find workspace";
                }
                else if (ex is WorkspaceNotAccessibleException)
                {
                    message += "\n\nWorkspace is not accessible";
                }

                result = WorkspaceActionResult.Failed;
                // StopLoading is not awaited, so Failed is returned while the error text may still
                // be on screen.
                loadingDialog.StopLoading(message);
            }

            return result;
        }
    }
}
