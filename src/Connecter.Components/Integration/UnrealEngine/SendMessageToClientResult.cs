/*
 * Outcome of sending a message to one client session, typed by the expected response. Instances
 * are created only through Failed, which keeps the exception and leaves the send result null, or
 * Successful, which keeps the send result and leaves the exception null. Both factories store the
 * session.
 */
using System;
using Connecter.Integration;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal class SendMessageToClientResult<TResponse>
	{
		public static SendMessageToClientResult<TResponse> Failed( ActiveSessionData session, Exception ex )
		{
			return ( new SendMessageToClientResult<TResponse>( session, ex, SendMessageToClientResultStatus.Failed, null ) );
		}

		public static SendMessageToClientResult<TResponse> Successful( ActiveSessionData session, SendTcpRequestResponseResult<TResponse> sendMessageResult )
		{
			return ( new SendMessageToClientResult<TResponse>( session, null, SendMessageToClientResultStatus.Success, sendMessageResult ) );
		}

		public ActiveSessionData SessionData { get; private set; }

		public Exception Exception { get; private set; }

		/// <summary>
		/// HasFailed and IsSuccessful both read Status, so exactly one of them is true for any
		/// instance made by the two factories.
		/// </summary>
		public bool HasFailed
		{
			get { return ( Status == SendMessageToClientResultStatus.Failed ); }
		}

		public bool IsSuccessful
		{
			get { return ( Status == SendMessageToClientResultStatus.Success ); }
		}

		public SendMessageToClientResultStatus Status { get; private set; }

		/// <summary>
		/// Null for failed results, so it should be read only after IsSuccessful is checked.
		/// </summary>
		public SendTcpRequestResponseResult<TResponse> SendIntegrationMessageResult { get; private set; }

		/// <summary>
		/// The constructor is private, so the two static factories are the only way to build a
		/// result.
		/// </summary>
		private SendMessageToClientResult( ActiveSessionData sessionData, Exception exception, SendMessageToClientResultStatus status, SendTcpRequestResponseResult<TResponse> sendMessageResult )
		{
			SessionData = sessionData;
			Exception = exception;
			Status = status;
			SendIntegrationMessageResult = sendMessageResult;
		}
	}
}
