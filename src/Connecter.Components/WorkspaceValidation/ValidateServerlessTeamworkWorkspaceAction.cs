/*
 * Validates a serverless teamwork workspace and turns the result into a user message. ExecuteAsync
 * awaits the manager's validation and passes the result to ProcessResult. A success shows an info
 * dialog, while a failure is logged and then narrowed to errors in non-cache databases. Those
 * errors produce either a cannot-be-fixed message or step-by-step instructions that list the files
 * to delete from the workspace folder. Exceptions anywhere in this path are logged and shown as a
 * generic error.
 */
using Connecter.Services;
using Connecter.Teamwork;
using sybelio.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Connecter.Components.WorkspaceValidation
{
    class ValidateServerlessTeamworkWorkspaceAction
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IServerlessTeamworkWorkspaceManager mServerlessTeamworkWorkspaceManager;
        private readonly ValidateServerlessTeamworkWorkspaceActionParams mParams;

        public ValidateServerlessTeamworkWorkspaceAction(IMessageDialog messageDialog,
            IServerlessTeamworkWorkspaceManager serverlessTeamworkWorkspaceManager,
            ValidateServerlessTeamworkWorkspaceActionParams prms)
        {
            mMessageDialog = messageDialog;
            mServerlessTeamworkWorkspaceManager = serverlessTeamworkWorkspaceManager;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            try
            {
                var validateWorkspaceResult = await mServerlessTeamworkWorkspaceManager.ValidateWorkspaceAsync(mParams.Workspace).ConfigureAwait(false);

                ProcessResult(validateWorkspaceResult);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error while validating workspace");

                mMessageDialog.ShowErrorAsync("Unexpected error occured");
            }
        }

        private void ProcessResult(ValidateWorkspaceResult validateWorkspaceResult)
        {
            if (validateWorkspaceResult.IsSuccessful)
            {
                mMessageDialog.ShowInfoAsync("The workspace is valid");

                return;
            }

            ErrorLogger.LogErrors(validateWorkspaceResult);

            // ToArray materializes the filter once, so the Any checks and the file list below all
            // enumerate the same fixed set.
            var errors = validateWorkspaceResult.Errors.Where(e => e.DatabaseDetails.IsNotCacheDatabase).ToArray();

            if (errors.Any())
            {
                ProcessErrorsInNonCacheDatabases(errors);
            }
        }

        private void ProcessErrorsInNonCacheDatabases(System.Collections.Generic.IEnumerable<DatabaseValidationError> errors)
        {
            // A single error without a corrective action makes the whole workspace count as
            // unfixable, so no file list is offered even if the other errors have one.
            if (errors.Any(e => e.CorrectiveActionType == DabaseCorrectiveActionType.None))
            {
                mMessageDialog.ShowErrorAsync("The workspace is corrupted and cannot be fixed.");

                return;
            }

            mMessageDialog.ShowErrorAsync(BuildErrorMessageWithCorrectiveActions(errors));
        }

        private string BuildErrorMessageWithCorrectiveActions(System.Collections.Generic.IEnumerable<DatabaseValidationError> errors)
        {
            var sb = new StringBuilder("The workspace is corrupted.");

            sb.Append(" To fix the workspace:");
            sb.AppendLine();
            sb.AppendLine();
            
            sb.AppendLine("1. Stop all Connecter instances using the workspace.");

            sb.AppendFormat("2. Delete the following files from this folder {0}:", mParams.Workspace.WorkspacePath);
            sb.AppendLine();
            sb.AppendLine();

            // Only the file name of each failing database is listed, relative to the folder named
            // in step 2. Two errors for databases with the same file name would list that name
            // twice.
            foreach (var error in errors)
            {
                sb.AppendFormat(" - {0}", error.DatabaseDetails.FilePath.FileName);
                sb.AppendLine();
            }

            return sb.ToString();
        }
    }
}
