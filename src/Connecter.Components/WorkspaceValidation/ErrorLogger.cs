/*
 * Turns the per-database errors of a failed workspace validation into one text block and writes it
 * to the error log; both validation actions call this before choosing what to show the user.
 */
using sybelio.Diagnostics;
using System.Collections.Generic;
using System.Text;

namespace Connecter.Components.WorkspaceValidation
{
    static class ErrorLogger
    {
        public static void LogErrors(ValidateWorkspaceResult validateWorkspaceResult)
        {
            Log.Error("Workspace {0} is invalid. Error: {1}", validateWorkspaceResult.Workspace.ToString(), ErrorLogger.GetErrorText(validateWorkspaceResult.Errors));
        }

        public static string GetErrorText(IEnumerable<DatabaseValidationError> errors)
        {
            var sb = new StringBuilder();

            // Each database adds a header line and then one line per error string, so an empty
            // sequence yields an empty string.
            foreach (var error in errors)
            {
                sb.AppendFormat("Database: {0}", error.DatabaseDetails);
                sb.AppendLine();
                foreach (var sqliteError in error.Errors)
                {
                    sb.AppendLine(sqliteError);
                }
            }

            return sb.ToString();
        }
    }
}
