/*
 * Carries the identity, message format, endpoint and encoding of an active integration session.
 * Its raw session data becomes a typed object only on request, through a deserializer that the
 * caller supplies.
 */
namespace Connecter.Integration
{
	using System;
	using System.Text;

	public class ActiveSessionData
	{
		private readonly Func<Type, object, object> mDeserializeSessionData;
		private readonly object mSessionData;

		public Guid ClientGuid { get; private set; }
		public Guid SessionGuid { get; private set; }
		public MessageFormat MessageFormat { get; private set; }
		public IntegrationEndpoint Endpoint { get; private set; }
		public Encoding Encoding { get; set; }

		public ActiveSessionData(Guid clientGuid, Guid sessionGuid, MessageFormat messageFormat, IntegrationEndpoint endpoint, Encoding encoding, object sessionData,
		                         Func<Type, object, object> deserializeSessionData)
		{
			ClientGuid = clientGuid;
			SessionGuid = sessionGuid;
			MessageFormat = messageFormat;
			Endpoint = endpoint;
			Encoding = encoding;

			mSessionData = sessionData;
			mDeserializeSessionData = deserializeSessionData;
		}

		/// <summary>
		/// Returns null when no session data was given; otherwise it runs the deserializer and also
		/// returns null when the result is not a T.
		/// </summary>
		public T GetSessiondata<T>() where T : class
		{
			if(mSessionData == null)
			{
				return null;
			}

			return mDeserializeSessionData(typeof(T), mSessionData) as T;
		}
	}
}
