/*
 * Describes one workspace backup failure by type, message and exception. The constructor is
 * private, so instances come only from OtherError and ValidationError, which differ only in the
 * type they set. Both pass null for Exception, so no instance carries one.
 */
using System;

namespace Connecter
{
    public class WorkspaceBackupError
    {
        public static WorkspaceBackupError OtherError(string errorMessage)
        {
            return new WorkspaceBackupError(WorkspaceBackupErrorType.Other, errorMessage, null);
        }

        public static WorkspaceBackupError ValidationError(string errorMessage)
        {
            return new WorkspaceBackupError(WorkspaceBackupErrorType.ValidationError, errorMessage, null);
        }

        public string ErrorMessage { get; private set; }

        public Exception Exception { get; private set; }

        public WorkspaceBackupErrorType Type { get; private set; }

        private WorkspaceBackupError(WorkspaceBackupErrorType type, string errorMessage, Exception exception)
        {
            Type = type;
            ErrorMessage = errorMessage;
            Exception = exception;
        }
    }
}
