/*
 * Holds a workspace together with the database validation errors found for it. Unlike the backup
 * result, it stores no status: success and failure are both derived from whether the error
 * sequence has any element.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter
{
    public class ValidateWorkspaceResult
    {
        public static ValidateWorkspaceResult Successful(IWorkspace workspace)
        {
            return new ValidateWorkspaceResult(workspace, Enumerable.Empty<DatabaseValidationError>());
        }

        public static ValidateWorkspaceResult Failed(IWorkspace workspace, IEnumerable<DatabaseValidationError> errors)
        {
            return new ValidateWorkspaceResult(workspace, errors);
        }

        public bool IsSuccessful
        {
            get
            {
                return !HasFailed;
            }
        }

        /// <summary>
        /// Any() enumerates Errors on each read, so a lazy sequence is re-evaluated every time.
        /// Failed with an empty list therefore reports IsSuccessful as true.
        /// </summary>
        public bool HasFailed
        {
            get
            {
                return Errors.Any();
            }
        }

        public IWorkspace Workspace { get; private set; }

        public IEnumerable<DatabaseValidationError> Errors { get; private set; }

        public ValidateWorkspaceResult(IWorkspace workspace, IEnumerable<DatabaseValidationError> errors)
        {
            Workspace = workspace;
            Errors = errors;
        }
    }
}
