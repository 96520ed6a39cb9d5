/*
 * Shared application component that talks to Unreal Engine client sessions through
 * IClientSessionService. GetActiveProjectsAsync fetches validated sessions for the Unreal client
 * guid. For each session it uses a GetActiveProjectResponse already stored in the session data, or
 * else sends a GetActiveProject request and waits for the reply. Errors for a session are logged
 * and turned into a failed result, so one bad session does not stop the others from being handled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

using Connecter.Extensibility;
using Connecter.Integration;
using Connecter.Messaging;

using sybelio.Diagnostics;

namespace Connecter.Components.Integration.UnrealEngine
{
	[Export( typeof( UnrealIntegrationMessageSender ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	[Export( typeof( IApplicationComponent ) )]
	internal class UnrealIntegrationMessageSender : ApplicationComponentBase
	{
		private readonly IClientSessionService mClientSessionService;

		[ImportingConstructor]
		public UnrealIntegrationMessageSender( IClientSessionService clientSessionService )
		{
			mClientSessionService = clientSessionService;
		}

		public override void Start()
		{
			// The lookup task is not awaited; Start returns at once and the sessions that are
			// found are discarded.
			GetActiveSessionsAsync();
		}

		public async Task<IEnumerable<ActiveSessionData>> GetActiveSessionsAsync()
		{
			// Only sessions for UnrealEngineIntegrationSettings.ClientGuid are requested, and with
			// the ValidateSessions option.
			var clientSessions = await mClientSessionService.GetClientSessionsAsync( UnrealEngineIntegrationSettings.ClientGuid, GetClientSessionsOptions.ValidateSessions ).ConfigureAwait( false );
			return ( clientSessions );
		}

		public Task<SendTcpRequestResponseResult<GenericResponse>> SendAsync( ActiveSessionData session, object message )
		{
			// Convenience overload for messages whose reply is a GenericResponse.
			return ( SendAsync<GenericResponse>( session, message ) );
		}

		public Task<SendTcpRequestResponseResult<TResponse>> SendAsync<TResponse>( ActiveSessionData session, object message )
		{
			return ( mClientSessionService.SendMessageAsync<TResponse>( session, message ) );
		}

		public async Task<IReadOnlyList<GetActiveProjectResult>> GetActiveProjectsAsync()
		{
			var sessions = await GetActiveSessionsAsync().ConfigureAwait( false );
			// With no sessions, no message is sent and an empty immutable array is returned.
			if ( sessions.Any() )
			{
				var activeProjectResponses = await GetActiveProjectsAsync( sessions ).ConfigureAwait( false );
				return ( activeProjectResponses );
			}

			return ( ImmutableArray<GetActiveProjectResult>.Empty );
		}

		private async Task<IReadOnlyList<GetActiveProjectResult>> GetActiveProjectsAsync( IEnumerable<ActiveSessionData> sessions )
		{
			// Holds one entry per session, in input order, whether that session succeeded or
			// failed.
			var list = new List<GetActiveProjectResult>();
			foreach ( var session in sessions )
			{
				try
				{
					GetActiveProjectResult result;
					// Stored session data is preferred, so only sessions without it cost a network
					// round trip.
					var hasResult = TryExtractFromSessionData( session, out result );
					if ( false == hasResult )
					{
						result = await SendGetActiveProjectMessageAsync( session ).ConfigureAwait( false );
					}

					list.Add( result );
				}
				catch ( Exception ex )
				{
					// An exception from sending is caught here and becomes a failed entry for that
					// session.
					Log.Error( ex, "Error while getting active project" );
					list.Add( GetActiveProjectResult.Failed( session ) );
				}
			}
			return ( list );
		}

		private bool TryExtractFromSessionData( ActiveSessionData session, out GetActiveProjectResult result )
		{
			try
			{
				// A deserialization exception is logged and treated the same as missing data,
				// which makes the caller fall back to sending a request.
				var activeProjectResponse = session.GetSessiondata<GetActiveProjectResponse>();
				if ( activeProjectResponse != null )
				{
					result = GetActiveProjectResult.Successful( session, activeProjectResponse );
					return ( true );
				}
			}
			catch ( Exception ex )
			{
				Log.Error( ex, "Error while deserializing sessionData" );
			}
			// The out parameter must be assigned on every path; this failed value is replaced
			// whenever the caller then sends a request.
			result = GetActiveProjectResult.Failed( session );
			return ( false );
		}

		private async Task<GetActiveProjectResult> SendGetActiveProjectMessageAsync( ActiveSessionData session )
		{
			var sendMessageToClientResult = await SendAsync<GetActiveProjectResponse>( session, new GetActiveProject() ).ConfigureAwait( false );
			if ( sendMessageToClientResult.IsSuccessful )
			{
				// On success the reply's Response becomes the project data. Otherwise the session
				// gets a failed result and a logged error.
				return ( GetActiveProjectResult.Successful( session, sendMessageToClientResult.Response ) );
			}

			Log.Error( "Error while sending message" );
			return ( GetActiveProjectResult.Failed( session ) );
		}
	}
}
