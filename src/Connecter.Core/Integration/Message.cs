namespace Connecter.Integration
{
	/// <summary>
	/// An incoming message as a handler gets it: the metadata and the body deserialized into the
	/// type the handler asked for (null when it asked for none).
	/// </summary>
	public class Message
	{
		public MessageMetadata Metadata { get; private set; }
		public object Content { get; private set; }

		public Message(MessageMetadata metadata, object content)
		{
			Metadata = metadata;
			Content = content;
		}
	}
}
