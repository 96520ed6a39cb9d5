/*
 * Launches the executable at the context's restart path as a new process, as one step of a
 * workspace action sequence.
 */
using Connecter.IPC;
using Connecter.IPC.Contracts;
using sybelio;
using sybelio.IO;
using System.Diagnostics;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// Restarts Connecter
    /// </summary>
    class RestartApplicationAction : ActionBase
    {
        #region ActionBase override

        public override string Name
        {
            get { return WorkspaceActions.RestartApplicationAction; }
        }

        public override string DisplayMessage
        {
            get { return ActionMessages.RestartingConnecter; }
        }

        protected override void OnExecute(WorkspaceOperation operation, ActionContext context)
        {
            var process = new Process();
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = context.ApplicationToRestartFullPath;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            // With shell execution off, the path is started directly as an executable rather than
            // opened through file associations.
            startInfo.UseShellExecute = false;
            process.StartInfo = startInfo;
            // Start is not waited on: the action finishes as soon as the process has been
            // launched, and the new process runs on its own.
            process.Start();
        }

        #endregion
    }
}
