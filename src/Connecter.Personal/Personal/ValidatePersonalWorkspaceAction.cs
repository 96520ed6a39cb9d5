/*
 * Checks a personal workspace's non-cache databases on a pool thread and reports the problems
 * found. Each database goes through ValidateSQLiteDatabaseAction with no cancellation. A database
 * with errors becomes a DatabaseValidationError holding its details, all its messages and no
 * corrective action. The result pairs the workspace with this list, which is empty when every
 * database passed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.Personal;
using sybelio.IO;
using JetBrains.Annotations;

namespace Connecter.Personal
{
   internal class ValidatePersonalWorkspaceAction
   {
      private readonly IFileSystem mFileSystem;
      private readonly ValidatePersonalWorkspaceActionParams mParams;

      public ValidatePersonalWorkspaceAction([NotNull] IFileSystem fileSystem, [NotNull] ValidatePersonalWorkspaceActionParams prms)
      {
         mFileSystem = fileSystem;
         mParams = prms;
      }


      public Task<ValidateWorkspaceResult> ExecuteAsync()
      {
         return Task.Run(() =>
            {
               return ValidateWorkspace();
            });
      }


      private ValidateWorkspaceResult ValidateWorkspace()
      {
         var errors = new List<DatabaseValidationError>();

         // Cache databases are skipped; only entries with IsNotCacheDatabase set are checked.
         foreach (var databaseDetails in mParams.Workspace.DatabaseDetailsList.Where(d => d.IsNotCacheDatabase))
         {
            ValidateDatabase(databaseDetails, errors);
         }

         return new ValidateWorkspaceResult(mParams.Workspace, errors);
      }

      private void ValidateDatabase(WorkspaceDatabaseDetails databaseDetails, List<DatabaseValidationError> errors)
      {
         var action = new ValidateSQLiteDatabaseAction(mFileSystem, new ValidateSQLiteDatabaseActionParams(databaseDetails.FilePath, CancellationToken.None));
         action.Execute();

         if (action.HasErrors)
         {
            // One entry is added per failing database, holding all of its messages, not one entry
            // per message.
            errors.Add(new DatabaseValidationError(databaseDetails, action.Errors.Select(e => e.ErrorMessage), DabaseCorrectiveActionType.None));
         }
      }
   }

   internal class ValidatePersonalWorkspaceActionParams
   {
      [NotNull]
      public IPersonalWorkspace Workspace { get; private set; }

      public ValidatePersonalWorkspaceActionParams([NotNull] IPersonalWorkspace workspace)
      {
         Workspace = workspace;
      }
   }
}
