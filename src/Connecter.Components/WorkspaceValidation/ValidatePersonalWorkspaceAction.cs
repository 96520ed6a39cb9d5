/*
 * Validates a personal workspace through the workspace manager and reports the outcome in dialogs.
 * ExecuteAsync awaits the validation and hands the result to ProcessResult. A successful result
 * shows an info message. A failed one logs the errors and shows a corruption warning when any
 * failing database is not a cache database. Any exception from validation or processing is logged
 * and shown as a generic error dialog.
 */
using Connecter.Personal;
using Connecter.Services;
using sybelio.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.WorkspaceValidation
{
    class ValidatePersonalWorkspaceAction
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IPersonalWorkspaceManager mPersonalWorkspaceManager;
        private readonly ValidatePersonalWorkspaceActionParams mParams;

        public ValidatePersonalWorkspaceAction(IMessageDialog messageDialog,
            IPersonalWorkspaceManager personalWorkspaceManager,
            ValidatePersonalWorkspaceActionParams prms)
        {
            mMessageDialog = messageDialog;
            mPersonalWorkspaceManager = personalWorkspaceManager;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            try
            {
                // Because of ConfigureAwait(false), ProcessResult and the dialog calls may run off
                // the caller's context.
                var validateWorkspaceResult = await mPersonalWorkspaceManager.ValidateWorkspaceAsync(mParams.Workspace).ConfigureAwait(false);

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

            // Errors found only in cache databases are logged but show no dialog. One cache error
            // plus one non-cache error still triggers the warning, because Any needs just one
            // match.
            var pendingChangesExist = validateWorkspaceResult.Errors.Any(e => e.DatabaseDetails.IsNotCacheDatabase);

            if (pendingChangesExist)
            {
                mMessageDialog.ShowWarnAsync(
                    "The workspace is corrupted.\n\nIf the workspace is located in a folder that is synced accross devices by applications like Google Drive or Dropbox then the synchronization is probably the reason for the corruption.\n\nIt's also possible that an antivirus software has corrupted the files.\n\nIf it's located on a device such as a NAS or a Dedicated File-Server then the device or an application running on it is responsible for the corruption.\n\nRestore it from backup if it's available. If not you need to create a new workspace.",
                    "OK");
            }
        }        
    }
}
