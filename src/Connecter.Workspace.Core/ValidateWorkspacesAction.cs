/*
 * Checks, before a workspace is created or moved, that the current workspace (if any) exists
 * together with its database and that the new path is usable. A usable path has no '=' or ';',
 * differs from the current one, exists or can be created, passes the write-permission test on its
 * access rules and holds none of the workspace's files yet. Each failure is reported by throwing,
 * and UnauthorizedAccessException and SecurityException are declared expected through
 * OnIsExceptionExpected. A null current workspace skips the first check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Security.AccessControl;

namespace Connecter.Workspace.Core
{
    class ValidateWorkspacesAction : ActionBase
    {
        #region Properties

        public override string Name
        {
            get { return WorkspaceActions.ValidateWorkspace; }
        }      

        public override string DisplayMessage
        {
            get { return ActionMessages.ValidatingWorkspaces; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The current workspace is checked first, so its absence is reported before any problem
        /// with the new path.
        /// </summary>
        protected override void OnExecute(WorkspaceOperation operation, ActionContext context)
        {
            IConnecterWorkspace currentWorkspace = context.CurrentWorkspace;
            //if currentWorkspace is null the validation will not proceed
            if (currentWorkspace != null)
            {
                ValidateCurrentWorkspace(operation, currentWorkspace);
            }

            ValidateNewWorkspace(operation, context);
        }

        /// <summary>
        /// The "is" tests also match types derived from these two exceptions.
        /// </summary>
        protected override bool OnIsExceptionExpected(Exception ex)
        {
            return (ex is UnauthorizedAccessException || ex is SecurityException);
        }

        #endregion

        #region private methods

        private void ValidateCurrentWorkspace(WorkspaceOperation operation, IConnecterWorkspace workspace)
        {
            if (workspace == null)
            {
                throw new System.ArgumentException("CurrentWorkspace cannot be null");
            }

            // The characters are checked before any file system query on the path.
            ValidateWorkspacePath(workspace.FullPath);   
            
            if (!FileSystem.DirectoryExists(workspace.FullPath) ||
                !FileSystem.FileExists(workspace.UserDatabase.FullPath))
            { 
                // The WorkspaceType argument tells the catcher that the current workspace, not the
                // new one, was missing.
                throw new WorkspaceNotFoundException(WorkspaceType.CurrentWorkspace, "Current workspace not found! " + workspace.FullPath);                
            }

            if (!FileSystem.FileExists(workspace.UserDatabase.FullPath))
            { 
                throw new DatabaseNotFoundException(string.Format("Cannot find current workspace main database {0}", workspace.UserDatabase.FullPath));
            }
        }

        private void ValidateNewWorkspace(WorkspaceOperation operation, ActionContext context)
        {
            IConnecterWorkspace newWorkspace = context.NewWorkspace;

            // NewWorkspace must be set; a null value fails on FullPath.
            ValidateWorkspacePath(newWorkspace.FullPath);

            IConnecterWorkspace currentWorkspace = context.CurrentWorkspace;
            //check if currentWorkspace and new workspace are same path
            if (currentWorkspace != null && newWorkspace.Equals(currentWorkspace))
            {
                // Equality here is the case-insensitive path comparison of the workspace.
                throw new CurrentWorkspaceEqualsNewWorkspaceException("Current workspace equals new workspaces! " + currentWorkspace.FullPath + " " + newWorkspace.FullPath);
            }

            //check if directory exists
            bool exists = FileSystem.DirectoryExists(newWorkspace.FullPath);
            if (!exists)
            {
                //try to create it
                exists = FileSystem.CreateDirectory(newWorkspace.FullPath);
            }
            // Reached when the folder was absent and CreateDirectory reported failure.
            if (!exists)
            {
                throw new System.IO.DirectoryNotFoundException("Cannot find workspace directory");
            }

            //check if folder id writeable
            if (!HasWritePermissionOnDirectory(newWorkspace.FullPath))
            { 
                throw new System.UnauthorizedAccessException("No access to " + newWorkspace.FullPath);
            }

            // Only file items count, directories do not; any one existing file, such as
            // settings.xml or a cache under Media, aborts with FolderContainsWorkspaceException.
            IEnumerable<WorkspaceItem> userDatabases = newWorkspace.Items.Where(wsitem => wsitem.Type == WorkspaceItemType.File);
            foreach (var db in userDatabases)
            {
                exists = FileSystem.FileExists(db.FullPath);
                if (exists)
                {
                    throw new FolderContainsWorkspaceException("Workspace found in " + context.NewWorkspace.FullPath);
                }
            }
        }

        /// <summary>
        /// Rejects null, "" and any '=' or ';' anywhere: "C:\a;b" fails on ';'.
        /// </summary>
        private void ValidateWorkspacePath(string workspacePath)
        {
            if (string.IsNullOrEmpty(workspacePath))
            {
                throw new InvalidWorkspacePathException("New workspace path cannot be null or empty!");
            }

            foreach (char architem in workspacePath)
            {
                if (architem == '=' || architem == ';')
                {
                    throw new InvalidWorkspacePathException("Workspace path cannot contain character ' " + architem + " '");
                }
            }
        }

        /// <summary>
        /// Reads the explicit and inherited rules with identities given as SIDs; the rules of every
        /// listed identity count the same way.
        /// </summary>
        private bool HasWritePermissionOnDirectory(string path)
        {
            bool allow = false;
            bool deny = false;
            bool requiredAllowFullControl = false;
            bool requiredDenyFullControl = false;

            DirectorySecurity security = System.IO.Directory.GetAccessControl(path);
            // No security descriptor is treated as no write access.
            if (security == null) return false;

            //get current user access rules
            AuthorizationRuleCollection rules = security.GetAccessRules(true, true, typeof(SecurityIdentifier));

            if (rules == null)
            {
                return false;
            }

            foreach (FileSystemAccessRule rule in rules)
            {
                // A rule counts here when its rights include Delete, whether or not it grants
                // anything else.
                if ((FileSystemRights.Delete & rule.FileSystemRights) == FileSystemRights.Delete)
                {
                    if (rule.AccessControlType == AccessControlType.Allow)
                    {
                        requiredAllowFullControl = true;
                    }
                    if (rule.AccessControlType == AccessControlType.Deny)
                    {
                        requiredDenyFullControl = true;
                    }
                }

                // All three rights must be in the one rule: a rule granting only Write is ignored.
                if (((FileSystemRights.CreateFiles | FileSystemRights.Write | FileSystemRights.CreateDirectories) & rule.FileSystemRights)
                    == (FileSystemRights.CreateFiles | FileSystemRights.Write | FileSystemRights.CreateDirectories))
                {
                    if (rule.AccessControlType == AccessControlType.Allow)
                    {
                        allow = true;
                    }
                    else if (rule.AccessControlType == AccessControlType.Deny)
                    {
                        deny = true;
                    }
                }
            }

            // True only when some Allow rule covers Delete, some Allow rule covers all three write
            // rights, and no Deny rule covers either set.
            return allow && !deny && requiredAllowFullControl != false && !requiredDenyFullControl;
        }

        #endregion
    }
}
