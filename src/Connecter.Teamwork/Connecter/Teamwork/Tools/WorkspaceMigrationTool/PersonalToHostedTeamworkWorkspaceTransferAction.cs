/*
 * Transfers a personal workspace into a hosted teamwork workspace. It reuses the whole transfer
 * sequence of its base class and only supplies how the source data is read, through a service
 * provider built over the personal workspace.
 */
using System;
using sybelio.IO;
using Connecter.Model;
using Connecter.Model.Personal;
using Connecter.Personal;
using Connecter.Personal.DataAccess;
using Connecter.Services;
using Connecter.Teamwork.DataAccess;

namespace Connecter.Teamwork.Tools.WorkspaceMigrationTool
{
    internal class PersonalToHostedTeamworkWorkspaceTransferAction : ToHostedTeamworkWorkspaceTransferActionBase
    {
        #region Constructor

        /// <summary>
        /// The base constructor takes the source workspace before the target access data, which is
        /// the reverse of this constructor's parameter order.
        /// </summary>
        public PersonalToHostedTeamworkWorkspaceTransferAction(IFileSystem fileSystem, IMessageDialog messageDialog, IFolderBrowserDialog folderBrowserDialog,
            TeamworkWorkspaceAccessData targetWorkspaceAccessData, IPersonalWorkspace sourceWorkspace,
            IProgress<string> progress, int entityBatchCount)
            : base(fileSystem, messageDialog, folderBrowserDialog, sourceWorkspace, targetWorkspaceAccessData, progress, entityBatchCount)
        {
        }
        #endregion

        #region Methods

        protected override IWorkspaceServiceProvider CreateSourceServiceProvider()
        {
            // mSourceWorkspace is cast back to IPersonalWorkspace, and the cast throws
            // InvalidCastException if it holds another workspace type.
            return new PersonalWorkspaceServiceProvider((IPersonalWorkspace)mSourceWorkspace);
        }

        #endregion
    }
}
