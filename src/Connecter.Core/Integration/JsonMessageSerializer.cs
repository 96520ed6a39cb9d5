/*
 * Reads JSON integration messages from a stream or from text into a JSONMessage envelope. Both
 * read paths meet in the private TryReadMessage, which accepts an envelope only when its Type is
 * not empty. That method builds metadata from the envelope fields and keeps the Payload JObject
 * for typed deserialization later. Serialize writes any object to bytes through the shared JSON
 * serializer instance.
 */
namespace Connecter.Integration
{
	using System.IO;
	using System.Text;
	using Newtonsoft.Json.Linq;

	public class JsonMessageSerializer : IIntegrationMessageSerializer
	{
		public MessageFormat MessageFormat { get { return MessageFormat.JSON; } }

		public byte[] Serialize(object message, Encoding encoding)
		{
			return JSONSerializer.Instance.SerializeToBytes(message, encoding);
		}

		public bool TryReadMessage(Stream stream, out IntegrationMessageData messageData)
		{
			var jsonMessage = GetJsonMessageFromStream(stream);
			return TryReadMessage(jsonMessage, out messageData);
		}

		public bool TryReadMessage(string messageContent, out IntegrationMessageData messageData)
		{
			var jsonMessage = GetJsonMessageFromText(messageContent);
			return TryReadMessage(jsonMessage, out messageData);
		}

		private bool TryReadMessage(JSONMessage jsonMessage, out IntegrationMessageData messageData)
		{
			// jsonMessage is null when the text is empty or is the JSON literal null, and then
			// this returns false.
			if(jsonMessage != null && jsonMessage.Type.IsNotNullOrEmpty())
			{
				// The name argument is always empty for JSON messages, and a missing
				// ResponseEndpoint becomes a null endpoint.
				var metadata = new MessageMetadata(jsonMessage.Guid, jsonMessage.Type, string.Empty, jsonMessage.Version, jsonMessage.CorrelationID,
				                                   jsonMessage.ResponseEndpoint == null ? null : jsonMessage.ResponseEndpoint.ToResponseEndpoint());

				// DeserializePayload is passed as the delegate, so the JObject is converted only
				// when a caller later asks for a type.
				messageData = new IntegrationMessageData(metadata, jsonMessage.Payload, this, DeserializePayload);
				return true;
			}

			messageData = null;
			return false;
		}

		private object DeserializePayload(System.Type bodyType, object payload)
		{
			// A payload that is not a JObject reaches the deserializer as null.
			return JSONSerializer.Instance.DeserializeFromJObject(bodyType, payload as JObject);
		}

		private JSONMessage GetJsonMessageFromText(string text)
		{
			return JSONSerializer.Instance.DeserializeFromString<JSONMessage>(text);
		}

		private JSONMessage GetJsonMessageFromStream(Stream stream)
		{
			JSONMessage jsonMessage = null;
			// Disposing the StreamReader also closes the stream the caller passed in.
			using(var sr = new StreamReader(stream))
			{
				jsonMessage = JSONSerializer.Instance.DeserializeFromString<JSONMessage>(sr.ReadToEnd());
			}

			return jsonMessage;
		}
	}

	/// <summary>
	/// The envelope that message JSON is read into; Payload stays a JObject until a type is
	/// requested.
	/// </summary>
	internal class JSONMessage
	{
		public string Guid { get; set; }
		public int Version { get; set; }
		public string Type { get; set; }
		public string CorrelationID { get; set; }
		public JObject Payload { get; set; }
		public JSONResponseEndpointData ResponseEndpoint { get; set; }
	}

	internal class JSONResponseEndpointData
	{
		public string ChannelType { get; set; }
		public string Address { get; set; }

		public IntegrationEndpoint ToResponseEndpoint()
		{
			return new IntegrationEndpoint(ChannelType, Address);
		}
	}
}
