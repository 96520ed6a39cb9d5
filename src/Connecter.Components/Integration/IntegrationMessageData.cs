using System;
using Connecter.Integration;

namespace Connecter.Components.Integration
{
	/// <summary>
	/// Represents a data structure that holds the metadata and the whole payload of an <see cref="IntegrationMessage"/> message before it is being deserialized.
	/// </summary>
	/// <remarks>
	/// This structure can be used to check the type of an incoming message, it can even be used
	/// to skip messages based on their types.
	/// To deserialize the payload, you need to call its <see cref="DeserializePayload(Type)"/> or its <see cref="DeserializePayload{T}"/> method.
	/// </remarks>
	/// <seealso cref="Connecter.Integration.MessageMetadata" />
	internal class IntegrationMessageData
	{
		private readonly object mPayloadData;
		/// <summary>
		/// The deserializer comes from the serializer that read the message, so the payload object
		/// must be the kind that function expects: a JObject for JSON, an XmlNode for XML.
		/// </summary>
		private Func<Type, object, object> mDeserializePayload;

		/// <summary>
		/// Gets the metadata.
		/// </summary>
		/// <value>
		/// The metadata.
		/// </value>
		/// <remarks>The metadata holds important information about the message.</remarks>
		public MessageMetadata Metadata { get; private set; }

		/// <summary>Initializes a new instance of the <see cref="IntegrationMessageData"/> class.</summary>
		/// <param name="metadata">The metadata of the message. This data structure holds important informations about the message.</param>
		/// <param name="payloadData">
		/// This object can be used as an input parameter for the <paramref name="deserializePayload" /> function to actually deserialize the body of the message.
		/// </param>
		/// <param name="deserializePayload">
		/// The function used to deserialize the actually the message.
		/// </param>
		/// <remarks>
		/// This class is an entry point for processing messages before the body of the message is deserialized. Usually you procceed the first handling
		/// of an incoming message by using this class. You can check the type of the message, or even the any other metadata,
		/// or you can filter out the clients. To do so is crucial to be able to determine whether you want to proceed the deserialization of the
		/// whole message and then if yes to proceed the whole deserialization.
		/// It does not handle the deserialization on itself but uses the given <paramref name="deserializePayload" />
		/// function to perform the actual deserialization of the body.
		/// </remarks>
		public IntegrationMessageData(MessageMetadata metadata, object payloadData, Func<Type, object, object> deserializePayload)
		{
			Metadata = metadata;
			mPayloadData = payloadData;
			mDeserializePayload = deserializePayload;
		}

		/// <summary>
		/// This method can be used to deserialize the body of an incoming message.
		/// </summary>
		public object DeserializePayload(Type type)
		{
			// Each call deserializes again and nothing is cached, so callers needing the body more
			// than once should keep the result.
			return mDeserializePayload.Invoke(type, mPayloadData);
		}

		public T DeserializePayload<T>()
		{
			// The cast throws if the deserializer returns an object that is not a T.
			return (T)DeserializePayload(typeof(T));
		}
	}
}
