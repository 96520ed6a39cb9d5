/*
 * Holds the ordered main database steps 2 through 9 and the actions that follow them.
 * InitializeResources reads the highest step from here as the supported version.
 * UpdateMainDatabase hands the steps to DatabaseUpdater, then schedules the post-update actions on
 * a background task without waiting for them.
 */
using Connecter.DataAccess;
using Connecter.Model.Personal;
using sybelio.Diagnostics;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Personal
{
	internal static class WorkspaceUpdates
	{
		public static IEnumerable<IDatabaseUpdate> GetMainDatabaseUpdates()
		{
			// Adding a step here raises CurrentWorkspaceVersion automatically, since that property
			// takes the maximum Version.
			return new DatabaseUpdateBase[]
			{
				new UpdateToVer2_RemoveDBSettingsTable(),
				new UpdateToVer3_RemovePreviewThumbnailsTable(),
				new UpdateToVer4_AddGuidToTags(),
				new UpdateToVer5_AddOrderingPrioerityToTags(),
				new UpdateToVer6_AddTagAttributes(),
				new UpdateToVer7_AddGuidToItems(),
				new UpdateToVer8_AddGuidToPreviews(),
                new UpdateToVer9_AddDynamicSubsetsTable(),
            };
		}

        public static IEnumerable<PersonalWorkspacePostUpdateAction> GetPostUpdateActions()
        {
            return new PersonalWorkspacePostUpdateAction[]
            {
                new UpdateEmtpyItemGuidsPostUpdateAction(),
            };
        }

		public static void UpdateMainDatabase(IPersonalWorkspace workspace)
		{
            DatabaseUpdater.ApplyUpdates(workspace.MainDatabasePath.FullPath, GetMainDatabaseUpdates(), true);
            RunPostUpdateActions(workspace);
		}

        public static void RunPostUpdateActions(IPersonalWorkspace workspace)
        {
            // The task is neither awaited nor returned, so UpdateMainDatabase returns before the
            // actions finish and callers cannot observe their completion or errors.
            Task.Run(async () =>
            {
                try
                {
                    foreach (var postUpdateAction in GetPostUpdateActions())
                    {
                        // A failing action is logged by type name, and the loop moves on to the
                        // next one.
                        try
                        {
                            await postUpdateAction.RunAsync(workspace).ConfigureAwait(false);
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex, "Error while applying post update action {0}", postUpdateAction.GetType().Name);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Catches what the inner handler cannot, such as a failure while building the
                    // action list.
                    Log.Error(ex, "Error while applying post update actions");
                }
            });
        }
	}
}
