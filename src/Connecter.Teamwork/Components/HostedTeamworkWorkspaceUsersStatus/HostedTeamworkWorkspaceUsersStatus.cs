/*
 * Offers a tool, enabled when the active workspace is a hosted teamwork workspace, that lists that
 * workspace's active sessions in an info dialog. Run re-checks the active workspace, awaits the
 * session query from the workspace manager, and formats one text block per session. Failures are
 * logged and reported by dialog, and a HideInternalFeaturesMessage makes the tool unavailable.
 */
using System;
using System.Text;
using System.ComponentModel.Composition;

using sybelio.Diagnostics;

using Connecter.Extensibility;
using Connecter.Services;
using Connecter.Teamwork;


namespace Connecter.Components.HostedTeamworkWorkspaceUsersStatus
{
	class HostedTeamworkWorkspaceUsersStatus : ToolPluginBase
	{
		private readonly IMessageDialog mMessageDialog;
		private readonly ISettingsManager mSettingsManager;
		private readonly IHostedTeamworkWorkspaceManager mWorkspaceManager;

		/// <summary>
		/// Availability is fixed from the workspace type active at construction; only the message
		/// handler changes it afterwards.
		/// </summary>
		[ImportingConstructor]
		public HostedTeamworkWorkspaceUsersStatus( IMessageDialog messageDialog, ISettingsManager settingsManager, IHostedTeamworkWorkspaceManager workspaceManager )
			: base( "(INT) Workspace Users Status",
					settingsManager.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork ? PluginAvailability.Enabled : PluginAvailability.NotAvailable,
					double.MaxValue )
		{
			mMessageDialog		= messageDialog;
			mSettingsManager	= settingsManager;
			mWorkspaceManager	= workspaceManager;

			MessageBus.RegistedMessageHandler<HideInternalFeaturesMessage>( OnHideInternalFeaturesMessageHandler );
		}

		public async override void Run()
		{
			IWorkspace activeWorkspace = mSettingsManager.ActiveWorkspace;

			// The active workspace may change after construction, and the cast below relies on
			// this type check.
			if( activeWorkspace == null || 
				activeWorkspace.WorkspaceType != WorkspaceType.HostedTeamwork )
			{ 
				return;
			}

			try
			{
				GetActiveSessionsResult res = await mWorkspaceManager.GetActiveSessionsForWorkspaceAsync( (IHostedTeamworkWorkspace)activeWorkspace );

				if( !res.IsWorkspaceAccessible )
				{
					mMessageDialog.ShowError( "Workspace is not accessible", "OK" );
					return;
				}

				StringBuilder stringBuilder = new StringBuilder();
				// The count comes first; each session then follows after a blank line, so two
				// sessions give the count plus two three-line blocks.
				stringBuilder.AppendFormat( "ActiveUsers: {0}", res.ActiveSessions.Length );

				foreach( var session in res.ActiveSessions )
				{
					stringBuilder.AppendLine();
					stringBuilder.AppendLine();

					stringBuilder.AppendFormat( "Username: {0}", string.IsNullOrEmpty( session.UserInfo.UserName )	? "Not Available" : session.UserInfo.UserName );
					stringBuilder.AppendLine();

					stringBuilder.AppendFormat( "Connecter Version: {0}", session.ApplicationVersion == null	? "Not Available" : session.ApplicationVersion.ToString() );
					stringBuilder.AppendLine();

					// Stored in UTC and shown in the machine's local time.
					stringBuilder.AppendFormat( "ConnectionTime: {0}", session.ConnectionTimeUTC.ToLocalTime().ToString() );
				}

				mMessageDialog.ShowInfo( stringBuilder.ToString() );
			}
			catch( Exception ex )
			{
				// Run is async void, so exceptions from the query or formatting must be handled
				// here because no caller can observe them.
				Log.Error( ex, "Error while running tool" );
				mMessageDialog.ShowError( "Error while running tool", "OK" );
			}
		}

		private void OnHideInternalFeaturesMessageHandler( HideInternalFeaturesMessage m )
		{
			// Nothing in this class sets the tool back to Enabled.
			Availability = PluginAvailability.NotAvailable;
		}
	}
}
