namespace Connecter.Integration
{
	/// <summary>
	/// What a reader learns about an incoming message before its body is deserialized: handlers
	/// choose by Type (and Name), replies go to ResponseEndpoint, answers carry Guid back as their
	/// correlation id.
	/// </summary>
	public class MessageMetadata
	{
		public string Guid { get; private set; }
		public string Type { get; private set; }
		public string Name { get; private set; }
		public int Version { get; private set; }
		public string CorrelationID { get; private set; }

		/// <summary>
		/// Null when the message asks for no reply.
		/// </summary>
		public IntegrationEndpoint ResponseEndpoint { get; private set; }

		public MessageMetadata(string guid, string type, string name, int version, string correlationID)
			: this(guid, type, name, version, correlationID, null)
		{
		}

		public MessageMetadata(string guid, string type, string name, int version, string correlationID, IntegrationEndpoint responseEndpoint)
		{
			Guid = guid;
			Type = type;
			Name = name;
			Version = version;
			CorrelationID = correlationID;
			ResponseEndpoint = responseEndpoint;
		}

	}
}
