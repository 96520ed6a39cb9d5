/*
 * Carries the settings-file path, the application path and the current and new workspaces to every
 * action of one workspace operation, and lets an action announce the end of the operation through
 * an event. The constructor rejects a null or empty path but accepts null workspaces. An action
 * calls EndOperation, which raises OperationFinished with that action packed into the event
 * arguments.
 */
using Connecter.Workspace.Core;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// Holds the data shared by the actions of a workspace operation.
    /// </summary>
    public class ActionContext
    {
        #region Fields

        /// <summary>
        /// Event fired when operation is finished.
        /// </summary>
        public event System.EventHandler<WorkspaceOperationFinishedEventArgs> OperationFinished;

        #endregion

        #region properties

        /// <summary>
        /// Same literal as the user database key and subpath in ConnecterWorkspace, so both name
        /// the one database file.
        /// </summary>
        public string UserDatabaseName { get { return "default.dcdb"; } }

        public string ApplicationToRestartFullPath { get; private set; }
        
        public string ApplicationSettingsFileFullPath { get; private set; }

        public IConnecterWorkspace CurrentWorkspace { get; private set; }

        public IConnecterWorkspace NewWorkspace { get; private set; }

        #endregion

        #region Constructor

        public ActionContext(string applicationToRestartFullPath, IConnecterWorkspace currentWorkspace, IConnecterWorkspace newWorkspace, string appSettingsFileFullPath)
        {
            // Only the two paths are checked, and whitespace-only strings still pass.
            if (string.IsNullOrEmpty(applicationToRestartFullPath))
            {
                throw new System.ArgumentException("applicationToRestartFullPath is invalid!");
            }
            if (string.IsNullOrEmpty(appSettingsFileFullPath))
            {
                throw new System.ArgumentException("appSettingsFileFullPath is invalid!");
            }

            this.ApplicationToRestartFullPath = applicationToRestartFullPath;
            this.ApplicationSettingsFileFullPath = appSettingsFileFullPath;

            //null value is invalid for CurrentWorkspace
            //this case is only valid for new workspace generation
            this.CurrentWorkspace = currentWorkspace;
            this.NewWorkspace = newWorkspace;            
        }

        #endregion

        #region Public methods

        /// <summary>
        /// When nobody has subscribed, the call does nothing.
        /// </summary>
        public void EndOperation(IAction action)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            System.EventHandler<WorkspaceOperationFinishedEventArgs> handler = this.OperationFinished;
            if (handler != null)
            {
                handler(this, new WorkspaceOperationFinishedEventArgs(action));
            }
        }

        #endregion
    }
}
