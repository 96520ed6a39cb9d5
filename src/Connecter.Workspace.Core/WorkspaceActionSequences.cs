/*
 * Defines the names of the workspace actions and the ordered list of actions that moves the
 * current workspace to a new location. The move validates, locks the new workspace with a sync
 * file, closes Connecter, locks the current workspace, copies items, updates connecter.cfg and
 * finally deletes the old items. Each read of Actions builds fresh action instances.
 */
using System.Collections.Generic;
using Connecter.IPC;
using Connecter.IPC.Contracts;
using sybelio;
using sybelio.IO;
using System.Windows;

namespace Connecter.Workspace.Core
{
    #region IWorkspaceActions

    /// <summary>
    /// Each constant is the Name an action reports; for example, CopyWorkspaceAction returns
    /// CopyWorkspace.
    /// </summary>
    public static class WorkspaceActions
    {
        public static readonly string InitializeWorkspace = "InitializeWorkspace";
        public static readonly string WorkspaceSync = "WorkspaceSync";
        public static readonly string CopyWorkspace = "CopyWorkspace";
        public static readonly string UpdateConnecterConfig = "UpdateConnecterConfig";
        public static readonly string DeleteOldWorkspace = "DeleteOldWorkspace";
        public static readonly string ValidateWorkspace = "ValidateWorkspace";
        public static readonly string CloseConnecterAction = "CloseConnecterAction";
        public static readonly string RestartApplicationAction = "RestartApplicationAction";
        public static readonly string ExtractDB = "ExtractDB";
    }

    #endregion

    #region MoveWorkspaceActionSequence

    /// <summary>
    /// Set of actions required to move current workspace to new location
    /// </summary>
    class MoveWorkspaceActionSequence : ActionSequenceBase
    {
        public override WorkspaceOperation WorkspaceOperation
        {
            // Under Move, SyncWorkspaceAction creates a missing workspace folder instead of
            // throwing WorkspaceNotFoundException.
            get { return WorkspaceOperation.Move;  }
        }

        public override IEnumerable<IExecutableAction> Actions
        {
            get
            {
                // The order matters: the current workspace can be locked only once Connecter is
                // closed, and old items are deleted only after the copy and the config update have
                // succeeded.
                var result = new List<IExecutableAction>()
                    {
                        new ValidateWorkspacesAction(),
                        // Synchronize new workspace
                        new SyncWorkspaceAction(WorkspaceType.NewWorkspace),
                        // Close connecter
                        new CloseConnecterAction(),
                        // Synchronize current workspace now that connecter was closed
                        new SyncWorkspaceAction(WorkspaceType.CurrentWorkspace),
                        // Copy workspace files
                        new CopyWorkspaceAction(),
                        // Update connecter.cfg
                        new UpdateConnecterCfgAction(),
                        // Delete old workspace
                        new DeleteOldWorkspaceAction()
                    };

                return result;
            }
        }
    }

    #endregion
}
