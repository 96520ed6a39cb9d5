/*
 * Bundles the problems found for one workspace database: its details, the error messages as
 * strings, and the corrective action type chosen for them, all fixed at construction.
 */
using System.Collections.Generic;

namespace Connecter
{
    public class DatabaseValidationError
    {
        public WorkspaceDatabaseDetails DatabaseDetails { get; private set; }

        public DabaseCorrectiveActionType CorrectiveActionType { get; private set; }

        public IEnumerable<string> Errors { get; private set; }

        public DatabaseValidationError(WorkspaceDatabaseDetails databaseDetails,
            IEnumerable<string> errors, DabaseCorrectiveActionType correctiveActionType)
        {
            DatabaseDetails = databaseDetails;
            Errors = errors;
            CorrectiveActionType = correctiveActionType;
        }
    }
}
