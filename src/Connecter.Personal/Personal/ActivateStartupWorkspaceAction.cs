/*
 * Activates the workspace whose folder is stored as the startup path in the personal module
 * settings. Execute builds a PersonalWorkspace for that path, validates it, locks it, initializes
 * its resources, and only then makes it the module's active workspace. An empty startup path makes
 * Execute return null without doing anything else. A validation failure throws before the lock is
 * taken, so a rejected workspace is never locked or made active.
 */
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model.Personal;
using sybelio.Diagnostics;
using sybelio.IO;
using IPCMessageChannels = Connecter.IPC.IPCMessageChannels;

namespace Connecter.Personal
{
   internal class ActivateStartupWorkspaceAction
   {
      private readonly IFileSystem mFileSystem;
      private readonly IPersonalModuleState mPersonalModuleState;
      private readonly IWorkspaceSettingsProviderFactory mWorkspaceSettingsProviderFactory;
      private readonly PersonalWorkspaceLocker mPersonalWorkspaceLocker;
      private readonly PersonalModuleSettingsProvider mPersonalSettingsProvider;
      private readonly PersonalWorkspaceInitializer mPersonalWorkspaceInitializer;

      public ActivateStartupWorkspaceAction(
         IFileSystem fileSystem,
         IPersonalModuleState personalModuleState,
         IWorkspaceSettingsProviderFactory workspaceSettingsProviderFactory,
         PersonalWorkspaceLocker personalWorkspaceLocker,
         PersonalModuleSettingsProvider personalSettingsProvider)
      {
         mFileSystem = fileSystem;
         mPersonalModuleState = personalModuleState;
         mWorkspaceSettingsProviderFactory = workspaceSettingsProviderFactory;
         mPersonalWorkspaceLocker = personalWorkspaceLocker;
         mPersonalSettingsProvider = personalSettingsProvider;
         mPersonalWorkspaceInitializer = new PersonalWorkspaceInitializer(mFileSystem);
      }

      public IWorkspace Execute()
      {
         PersonalWorkspace workspace = TryGetLastActiveWorkspace();

         if (workspace != null)
         {
            // Validation comes first and each check throws, so the later steps run only for a
            // workspace that exists and has a supported version.
            PerformValidations(workspace);
            mPersonalWorkspaceLocker.AcquireLock(workspace);
            mPersonalWorkspaceInitializer.InitializeResources(workspace);
            mPersonalModuleState.ActiveWorkspace = workspace;
         }

         return workspace;
      }

      private void PerformValidations(PersonalWorkspace presonalWorkspace)
      {
         if (IsWorkspaceMissing(presonalWorkspace))
         {
            ThrowCannotActivateWorkspaceException(presonalWorkspace);
         }

         long workspaceVersion = mPersonalWorkspaceInitializer.GetWorkspaceVersion(presonalWorkspace.WorkspacePath);

         // Only a newer version is rejected. A workspace at version 7 fails when the supported
         // version is 6, while version 6 or lower passes.
         if (workspaceVersion > mPersonalWorkspaceInitializer.CurrentWorkspaceVersion)
         {
            // This call only writes the error to the log. The UserException on the next line is
            // what stops activation.
            ThrowWorkspaceVersionIsNewerThenTheSupportedOneException(presonalWorkspace, workspaceVersion);
            throw new UserException("This workspace is not supported.\nCheck for Connecter updates and try again");
         }
      }

      private bool IsWorkspaceMissing(PersonalWorkspace workspace)
      {
         // A workspace counts as missing if either its folder or its main database file is absent;
         // an existing folder alone is not enough.
         return (!mFileSystem.DirectoryExists(workspace.WorkspacePath) || !mFileSystem.FileExists(workspace.MainDatabasePath));
      }

      private PersonalWorkspace TryGetLastActiveWorkspace()
      {
         // A null or empty startup path means no workspace was remembered, and Execute reports
         // this by returning null.
         DirectoryPath workspacePath = mPersonalSettingsProvider.StartupWorkspacePath;

         if (workspacePath.IsNullOrEmpty())
         {
            return null;
         }

         return CreateWorkspace(workspacePath);
      }

      private PersonalWorkspace CreateWorkspace(DirectoryPath workspacePath)
      {
         // Each workspace gets a newly created settings provider from the factory.
         IWorkspaceSettingsProvider workspaceSettingsProvider = mWorkspaceSettingsProviderFactory.CreateProvider();

         return new PersonalWorkspace(workspaceSettingsProvider, workspacePath);
      }

      private void ThrowCannotActivateWorkspaceException(PersonalWorkspace presonalWorkspace)
      {
         throw new WorkspaceNotFoundException(string.Format("Cannot activate workspace {0}. It's missing", presonalWorkspace.WorkspacePath));
      }

      private void ThrowWorkspaceVersionIsNewerThenTheSupportedOneException(PersonalWorkspace presonalWorkspace, long workspaceVersion)
      {
         Log.Error("Update of workspace {0} failed. It's version {1} is newer than the supported one {2}",
            presonalWorkspace.WorkspacePath, workspaceVersion, mPersonalWorkspaceInitializer.CurrentWorkspaceVersion);
      }
   }
}
