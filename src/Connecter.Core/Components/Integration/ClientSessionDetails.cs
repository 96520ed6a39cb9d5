/*
 * Holds a client GUID and a session GUID as a value object, so equality and the hash code depend
 * on both GUIDs together.
 */
namespace Connecter.Components.Integration
{
	using System;
	using sybelio;

	public class ClientSessionDetails : ValueObject<ClientSessionDetails>
	{
		public Guid ClientGuid { get; private set; }
		public Guid SessionGuid { get; private set; }

		public ClientSessionDetails(Guid clientGuid, Guid sessionGuid)
		{
			ClientGuid = clientGuid;
			SessionGuid = sessionGuid;
		}

		protected override bool EqualsCore(ClientSessionDetails other)
		{
			return	ClientGuid == other.ClientGuid &&
					SessionGuid == other.SessionGuid;
		}

		protected override int GetHashCodeCore()
		{
			unchecked
			{
				var result = ClientGuid.GetHashCode();
					// Multiplying by 397 before the XOR makes swapped GUID pairs unlikely to share
					// a hash, and unchecked lets the product wrap instead of throwing.
					result = (result * 397) ^ SessionGuid.GetHashCode();

				return result;
			}
		}
	}
}
