/*
 * Fetches pending messages for a hosted workspace from the app API and acts only on those of type
 * "CleanAccountData": it reads an account id from the message body, deletes that account's rows
 * from four workspace tables in one transaction, and only then deletes the message through the
 * API. The public entry point logs any exception with the workspace location instead of letting it
 * propagate. Messages of other types are left in place.
 */
using System;
using System.Threading.Tasks;

namespace Connecter.Teamwork
{
	internal class InitializeWorkspaceResult
	{
		public bool IsAlreadyInitialized { get; private set; }

		public InitializeWorkspaceResult(bool isAlreadyInitialized)
		{
			IsAlreadyInitialized = isAlreadyInitialized;
		}
	}

	internal static class HostedTeamworkWorkspaceMessageProcessor
	{
		public static async Task ProcessWorkspaceMessagesAsync(HostedTeamworkWorkspaceUser user, HostedTeamworkWorkspace teamworkWorkspace)
		{
			// An exception partway through the loop ends this call: messages handled before it are
			// already deleted, and the rest are not processed.
			try
			{
                await ProcessWorkspaceMessagesAsyncCore(user, teamworkWorkspace).ConfigureAwait(false);
			}
			catch (Exception ex) 
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while pulling workspace messages {0}", teamworkWorkspace.Location);
			}
		}

		private static async Task ProcessWorkspaceMessagesAsyncCore(HostedTeamworkWorkspaceUser user, HostedTeamworkWorkspace teamworkWorkspace)
		{
			// Declared dynamic, so the type, id and body fields are resolved at runtime from
			// whatever the API returns.
			dynamic workspaceMessages = await ConnecterAppApi.GetWorkspaceMessagesAsync(user, teamworkWorkspace.ID).ConfigureAwait(false);
            foreach (var msg in workspaceMessages)
            {
                if (msg.type == "CleanAccountData")
                {
                    string id = (string)msg.id;
                    // This instance only gives DeserializeAnonymousType its shape, so a body
                    // without accountId deserializes to 0.
                    var body = new
                    {
                        accountId = 0
                    };
                    
                    body = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType((string)msg.body, body);

                    await DeleteUserDataFromWorkspaceAsync(teamworkWorkspace, body.accountId).ConfigureAwait(false);

                    // The message is deleted only after the data deletion commits, so a failed
                    // deletion leaves the message undeleted.
                    await ConnecterAppApi.DeleteWorkspaceMessageAsync(user, teamworkWorkspace.ID, id).ConfigureAwait(false);
                }
            }
		}

		private static async Task DeleteUserDataFromWorkspaceAsync(HostedTeamworkWorkspace teamworkWorkspace, long userID)
		{
            using (var connection = PostgresDbService.CreateDbConnection(teamworkWorkspace))
            {
                await connection.OpenAsync().ConfigureAwait(false);

                // The four DELETE statements succeed or fail together, because disposing an
                // uncommitted transaction rolls it back.
                using (var transaction = connection.BeginTransaction())
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = string.Format(@"
                                                DELETE FROM TagAttributes WHERE UserID = {0};
                                                DELETE FROM ItemAttributes WHERE UserID = {0};
                                                DELETE FROM RepositoryAttributes WHERE UserID = {0};
                                                DELETE FROM UserSettings WHERE UserID = {0};", userID);

                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }

                    await transaction.CommitAsync().ConfigureAwait(false);
                }
            }
		}
	}
}
