/*
 * Non-shared MEF part that records workspace events for serverless workspaces. It stamps each
 * event with the application GUID and gives no originator name. Its double.MaxValue priority puts
 * its SavingChanges hook after every other provider's.
 */
using System.ComponentModel.Composition;


namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{

	[Export(typeof(IWorkspaceEventsDataProvider))]
	[Export(typeof(IReadOnlyWorkspaceEventsDataProvider))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal class ServerlessWorkspaceEventsDataProvider : WorkspaceEventsDataProviderBase
	{
		public override double SavingChangesOrderingPriority
		{
			get { return double.MaxValue; }
		}


		protected override string GetOriginatorID()
		{
			return TeamworkAccessData.ApplicationGUID;
		}

		protected override string GetOriginatorName()
		{
			return null;
		}

		protected override WorkspaceEventOriginator CreateOriginator(WorkspaceEventEntryEntity entry)
		{
			// The stored originator ID is turned back into a GUID by StringUtil.ToGuid and rebuilt
			// as an application originator.
			return WorkspaceEventOriginator.Application(StringUtil.ToGuid(entry.OriginatorID));
		}
	}

}
