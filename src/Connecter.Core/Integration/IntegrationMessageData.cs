/*
 * Pairs parsed message metadata with a raw payload and the delegate that converts it, so the body
 * is deserialized only when a caller asks for a type.
 */
namespace Connecter.Integration
{
	using System;

	public class IntegrationMessageData
	{
		private readonly object mPayloadData;
		private Func<Type, object, object> mDeserializePayload;

		public MessageMetadata Metadata					{ get; private set; }
		public IIntegrationMessageSerializer Serializer	{ get; private set; }

		public IntegrationMessageData(MessageMetadata metadata, object payloadData, IIntegrationMessageSerializer serializer, Func<Type, object, object> deserializePayload)
		{
			Metadata = metadata;

			mPayloadData = payloadData;
			Serializer = serializer;
			mDeserializePayload = deserializePayload;
		}

		public object DeserializePayload(Type type)
		{
			return mDeserializePayload(type, mPayloadData);
		}

		public T DeserializePayload<T>()
		{
			// The cast throws when the delegate returns an object of another type.
			return (T)DeserializePayload(typeof(T));
		}
	}
}
