using Newtonsoft.Json.Linq;

namespace Connecter.Components.Integration
{
	/// <summary>
	/// Shape of a JSON message. The payload stays a JObject so the body can be deserialized later
	/// into a type chosen from the Type field.
	/// </summary>
	internal class JSONMessage
	{

		/// <summary>Gets or sets the unique identifier of the message.</summary>
		/// <value>The unique identifier of the message.</value>
		public string ID { get; set; }

		/// <summary>Gets or sets the version of the format on which the message implemented.</summary>
		/// <value>The version of the format on which the message implemented.</value>
		public int Version { get; set; }

		/// <summary>Gets or sets the type of the incoming message.</summary>
		/// <value>The message type.</value>
		public string Type { get; set; }

		/// <summary>Gets or sets the correlation id of the message.</summary>
		/// <value>The message correlationID.</value>
		/// <remarks>Clients can use this value to link/correlate different messages to the same message</remarks>
		public string CorrelationID { get; set; }

		/// <summary>Gets or sets the payload of the message.</summary>
		/// <value>The message payload.</value>
		public JObject Payload { get; set; }
	}
}
