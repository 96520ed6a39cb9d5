/*
 * Outcome of the new-workspace setup dialog. Successful stores the user name and password with
 * IsCanceled false, and the shared Canceled instance marks cancellation.
 */
namespace Connecter.Services
{
    public class SetupNewWorkspaceDialogResult
    {
        public readonly bool IsCanceled;
        public readonly string UserName;
        public readonly string WorkspacePassword;

        /// <summary>
        /// The argument named password is stored as WorkspacePassword.
        /// </summary>
        public static SetupNewWorkspaceDialogResult Successful(string userName, string password)
        {
            return new SetupNewWorkspaceDialogResult(userName, password, false);
        }

        /// <summary>
        /// Private, so only Successful and Canceled can create results.
        /// </summary>
        private SetupNewWorkspaceDialogResult(string userName, string workspacePassword, bool isCanceled)
        {
            UserName = userName;
            WorkspacePassword = workspacePassword;
            IsCanceled = isCanceled;
        }

        /// <summary>
        /// Holds empty strings rather than null, so reading UserName or WorkspacePassword after a
        /// cancel yields an empty string.
        /// </summary>
        public static SetupNewWorkspaceDialogResult Canceled = new SetupNewWorkspaceDialogResult(string.Empty, string.Empty, true);
    }
}
