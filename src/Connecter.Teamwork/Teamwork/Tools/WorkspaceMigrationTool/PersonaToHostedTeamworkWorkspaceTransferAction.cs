/*
 * Configures the hosted-workspace transfer base for a personal source workspace. It passes a new
 * ToNetworkPathConverter, so source paths outside the cloud folder are rewritten as network paths,
 * and builds a PersonalWorkspaceServiceProvider over the source when the base asks for one.
 */
namespace Connecter.Teamwork.Tools.WorkspaceMigrationTool
{
    using Connecter.DataAccess;
    using Connecter.Model;
    using Connecter.Model.Personal;
    using Connecter.Personal.DataAccess;
    using sybelio.IO;
    using System;

    internal class PersonaToHostedTeamworkWorkspaceTransferAction : ToHostedTeamworkWorkspaceTransferActionBase
    {
        public PersonaToHostedTeamworkWorkspaceTransferAction(
            IFileSystem fileSystem,
            TeamworkWorkspaceAccessData targetWorkspaceAccessData,
            IPersonalWorkspace sourceWorkspace,
            IProgress<string> progress,
            int entityBatchCount)
            : base(
                fileSystem,
                sourceWorkspace,
                targetWorkspaceAccessData,
                new ToNetworkPathConverter(),
                progress,
                entityBatchCount)
	    {
		}

        protected override IWorkspaceServiceProvider CreateSourceServiceProvider()
        {
            // The cast matches the constructor, which only accepts an IPersonalWorkspace as the
            // source it passes to the base.
            return new PersonalWorkspaceServiceProvider((IPersonalWorkspace)mSourceWorkspace);
        }  
    }
}
