using Connecter.Teamwork;
using System;
using System.Text;

namespace Connecter.ViewModels.Workspaces
{
    /// <summary>
    /// repsonsible for getting display messages related to the activation of the given workspace
    /// </summary>
    internal static class ActionMessages
    {
        /// <summary>
        /// Create a string message that is displayed in a loading dialog when a workspace is being activated
        /// </summary>
        /// <param name="workspace">The workspace being activated.</param>
        public static string GetActivatingWorkspaceDialogText(IWorkspace workspace)
        {
           // The workspace argument is not used, so every activation shows the same text.
           StringBuilder message = new StringBuilder("Activating workspace...");
           return message.ToString();
        }

        /// <summary>
        /// Generates the text to be displayed upon successful activation of the given workspace
        /// </summary>
        public static string GetTextOnSuccessfulActivation(IWorkspace workspace)
        {
            StringBuilder message = new StringBuilder("Workspace activated successfully");
            return message.ToString();
        }

        /// <summary>
        /// generates the error message to be displayed if an error occur while activation a workspace
        /// </summary>
        public static string GetErrorMessageFromException(Exception ex)
        {
            // Only the first inner exception of an AggregateException is unwrapped, and only one
            // level deep. A null InnerException leads to the generic text.
            var exception = ex is AggregateException ? ex.InnerException : ex;

            string errorMessage = null;

            // The order matters here: the specific workspace exceptions are checked before
            // UserException, and only UserException shows its own Message to the user.
            if (exception is WorkspaceNotFoundException)
                errorMessage = "Connecting to workspace failed. Workspace is missing";
            else if (exception is WorkspaceNotAccessibleException)
                errorMessage = "Connecting to workspace failed. Workspace is not accessible";
            else if (exception is UserException)
                errorMessage = exception.Message;
            else
                errorMessage = "Error occured while connecting workspace";

            return errorMessage;
        }

        /// <summary>
        /// Loading dialog message used when connecting to a serverless workspace.
        /// </summary>
        public static string GetConnectingToServerlessWorkspaceText()
        {
            return "Connecting to teamwork workspace...";
        }
    }
}
