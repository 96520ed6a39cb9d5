// Written for the build: the error text the workspace actions show (no part of this project holds
// it; 020's ActionMessages gives the same text to the view models' own actions).
using System;

namespace Connecter.Workspaces
{
    internal static class WorkspacesActionMessages
    {
        /// <summary>
        /// The text shown when activating a workspace failed: the missing or inaccessible
        /// workspace is named as such, a UserException shows its own message, anything else a
        /// general one. An AggregateException is read by its inner exception.
        /// </summary>
        public static string GetErrorMessageFromException(Exception ex)
        {
            var exception = ex is AggregateException ? ex.InnerException : ex;

            if (exception is WorkspaceNotFoundException)
                return "Connecting to workspace failed. Workspace is missing";
            if (exception is WorkspaceNotAccessibleException)
                return "Connecting to workspace failed. Workspace is not accessible";
            if (exception is UserException)
                return exception.Message;
            return "Error occured while connecting workspace";
        }
    }
}
