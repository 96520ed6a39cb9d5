using System.IO;
using Newtonsoft.Json.Linq;
using Connecter.Integration;

namespace Connecter.Components.Integration
{
	/// <summary>
	/// Provides methods for serializing or deserializing <see cref="IntegrationMessage" /> messages using JSON.
	/// </summary>
	/// <seealso cref="IIntegrationMessageSerializer" />
	internal class JsonMessageSerializer : IIntegrationMessageSerializer
	{
		/// <summary>
		/// Gets the type of the message formatting.
		/// </summary>
		/// <value>The type of the message formatting.</value>
		/// <remarks>Clients of are usually configurable with the message format
		/// because it can be choosed from the UI or a config file. Implementations of this
		/// interface will be used by clients having the same message format exactly so the user
		/// can write generic code for message serializing/deserializing based on the order formats.</remarks>
		public MessageFormat MessageFormat
		{
			get { return MessageFormat.JSON; }
		}

		/// <summary>
		/// Serializes an <see cref="IntegrationMessage"/> object.
		/// </summary>
		/// <param name="message">The message to serialize.</param>
		/// <returns>The JSON serialized type and payload of an <see cref="IntegrationMessage"/> in a form of <see cref="byte"/> array.</returns>
		/// <remarks>The per client serializers should provide a valid serialization under socket communication constraints e.g. message body should not exceed the maximum allowed size.</remarks>
		public byte[] Serialize(IntegrationMessage message)
		{
			return JSONSerializer.Instance.SerializeToBytes(message);

		}

		/// <summary>Tries to deserialize data to a format that we can read its metadata.</summary>
		/// <param name="stream">Stream with data to deserialize.</param>
		/// <param name="messageData">
		/// It will contain all available data from the incoming message.
		/// It represents the raw data (metadata and payload data) of an incoming message without actual deserialization.
		/// </param>
		/// <returns><c>true</c> if deserialization succeeded otherwise <c>false</c></returns>
		/// <remarks>
		/// This method intentionally aims to have the minimal necessary logic to deserialize data from the provided stream and even to try to do so.
		/// It is used when we want to check some metadata information about an incoming message and then perform actual deserialization of the
		/// body of the message if we want or don't perform any at all.
		/// </remarks>
		public bool TryReadMessage(Stream stream, out IntegrationMessageData messageData)
		{
			JSONMessage jsonMessage;
			try
			{
				jsonMessage = GetJsonMessageFromStream(stream);
			}
			catch (Newtonsoft.Json.JsonException)
			{
				messageData = null;
				return false;
			}
			// A message is readable only with a non-empty type and a payload object. Otherwise the
			// method returns false and messageData is null.
			if (jsonMessage != null && StringUtil.IsNotNullOrEmpty(jsonMessage.Type) && jsonMessage.Payload != null)
			{
				// JSON messages carry no name, so the metadata name is empty. The version and
				// correlation id are taken from the message itself.
				var metadata = new MessageMetadata(jsonMessage.ID, jsonMessage.Type, string.Empty, jsonMessage.Version, jsonMessage.CorrelationID);
				messageData = new IntegrationMessageData(metadata, jsonMessage.Payload, DeserializePayload);
				return true;
			}

			messageData = null;
			return false;
		}

		private object DeserializePayload(System.Type bodyType, object payload)
		{
			// Payload data always reaches this method from TryReadMessage as JSONMessage.Payload,
			// so for data created here it is a JObject.
			var jpayload = (JObject)payload;
			return jpayload.ToObject(bodyType);
		}

		private JSONMessage GetJsonMessageFromStream(Stream stream)
		{
			JSONMessage jsonMsg = null;
			// The whole stream is read as text. Disposing the reader also closes the stream, so
			// the caller cannot read it again afterwards.
			using (var reader = new StreamReader(stream))
				jsonMsg = JSONSerializer.Instance.DeserializeFromString<JSONMessage>(reader.ReadToEnd());

			return jsonMsg;
		}
	}
}
