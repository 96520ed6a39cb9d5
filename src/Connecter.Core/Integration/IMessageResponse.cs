namespace Connecter.Integration
{
	/// <summary>
	/// Marks an object that a message handler sends back as the reply to a message; it is
	/// serialized with the serializer the request came in with.
	/// </summary>
	public interface IMessageResponse
	{
	}
}
