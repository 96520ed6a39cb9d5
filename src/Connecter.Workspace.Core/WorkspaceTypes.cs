// Written for the build: the enums and interfaces the workspace actions of 038 name and no part
// holds.
using System;
using System.Collections.Generic;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// The workspace operations an action sequence carries out.
    /// </summary>
    public enum WorkspaceOperation
    {
        Create,
        Move
    }

    /// <summary>
    /// Which of the two workspaces of an operation is meant.
    /// </summary>
    public enum WorkspaceType
    {
        CurrentWorkspace,
        NewWorkspace
    }

    public enum WorkspaceItemType
    {
        File,
        Directory
    }

    /// <summary>
    /// What a move does with a workspace item.
    /// </summary>
    public enum WorkspaceItemAction
    {
        /// <summary>Not copied; its folder is deleted only when left empty.</summary>
        None,
        /// <summary>The file, or the files directly in the folder.</summary>
        CopyItemOnly,
        /// <summary>The folder with all its files and subfolders.</summary>
        CopyItemAndSubitems
    }

    public interface IConnecterWorkspace
    {
        string FullPath { get; }

        WorkspaceItem UserDatabase { get; }

        IEnumerable<WorkspaceItem> Items { get; }

        WorkspaceItem GetItemByName(string fileName);

        /// <summary>Same workspace: same path, ignoring case.</summary>
        bool Equals(IConnecterWorkspace other);
    }

    public interface IWorkspaceManager
    {
        void CreateNewConnecterWorkspace(WorkspaceSubscription subscription, ActionContext context);

        void MoveConnecterWorkspace(WorkspaceSubscription subscription, ActionContext context);
    }

    public interface IAction
    {
        string Name { get; }

        /// <summary>What is shown while the action runs.</summary>
        string DisplayMessage { get; }
    }

    /// <summary>
    /// One step of an action sequence.
    /// </summary>
    public interface IExecutableAction : IAction
    {
        void Execute(WorkspaceOperation operation, ActionContext context);

        /// <summary>
        /// True for a failure the action can meet in normal use (reported to the subscriber);
        /// any other exception is a fault and is rethrown.
        /// </summary>
        bool IsExceptionExpected(Exception ex);
    }
}
