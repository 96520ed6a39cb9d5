/*
 * Writes objects as XML under a Message root by reflecting over their public properties. It reads
 * two XML layouts: a DCMessage root with a ver attribute, Type, Id, Content/Version and
 * Content/Body, or a Message root with Type and optional Guid, CorrelationID, ResponseEndpoint and
 * Payload. Reading first loads an XmlDocument, then tries the DCMessage reader and then the
 * Message reader, each recording the outer serializer as the owner. Payload nodes stay raw until a
 * type is requested, and are then read by XmlSerializer instances cached per type. Load failures
 * and validation failures are logged and reported as false.
 */
namespace Connecter.Integration
{
	using System;
	using System.Collections.Concurrent;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using System.Xml;
	using sybelio.Diagnostics;

	public class XmlMessageSerializer : IIntegrationMessageSerializer
	{
		private readonly MessageSerializer mMessageSerializer;
		private readonly DCMessageSerializer mDcMessageSerializer;

		public MessageFormat MessageFormat { get { return MessageFormat.XML; } }

		public XmlMessageSerializer()
		{
			// Both inner readers get this instance, so the IntegrationMessageData they build
			// reports the XML serializer as its Serializer.
			mMessageSerializer = new MessageSerializer(this);
			mDcMessageSerializer = new DCMessageSerializer(this);
		}

		public byte[] Serialize(object message, Encoding encoding)
		{
			var sb = new StringBuilder();
			// The text writer reports the given encoding, so the XML declaration matches the
			// bytes produced by encoding.GetBytes below.
			using(var textWriter = new EncodingStringWriter(sb, encoding))
			using(XmlWriter writer = XmlWriter.Create(textWriter, new XmlWriterSettings { Encoding = encoding }))
			{
				writer.WriteStartElement("Message");
				// The message's properties become children of Message; the message object gets no
				// element of its own.
				SerializeObject(message, writer);
				writer.WriteEndElement();
				writer.Flush();
			}

			// The text is encoded only after the writers are disposed, so everything written is
			// already in the StringBuilder.
			return encoding.GetBytes(sb.ToString());
		}

		public bool TryReadMessage(Stream stream, out IntegrationMessageData messageData)
		{
			XmlDocument doc;
			if(TryLoadXmlDocument(stream, out doc))
			{
				// The DCMessage reader is tried first. The two readers check different root names,
				// so at most one of them matches a document.
				if(mDcMessageSerializer.CanDeserializer(doc))
				{
					return mDcMessageSerializer.TryReadMessage(doc, out messageData);
				}
				else if(mMessageSerializer.CanDeserializer(doc))
				{
					return mMessageSerializer.TryReadMessage(doc, out messageData);
				}
				else
				{
					// Any other root element name ends here, and the method returns false.
					Log.Warn("the new xml is not a dc message!");
				}
			}

			messageData = null;
			return false;
		}

		public bool TryReadMessage(string messageContent, out IntegrationMessageData messageData)
		{
			XmlDocument doc;
			if(TryLoadXmlDocument(messageContent, out doc))
			{
				if(mDcMessageSerializer.CanDeserializer(doc))
				{
					return mDcMessageSerializer.TryReadMessage(doc, out messageData);
				}
				else if(mMessageSerializer.CanDeserializer(doc))
				{
					return mMessageSerializer.TryReadMessage(doc, out messageData);
				}
				else
				{
					Log.Warn("the new xml is not a dc message!");
				}
			}

			messageData = null;
			return false;
		}

		private void SerializeObject(object obj, XmlWriter writer)
		{
			// Each public property becomes one element named after it, in the order reflection
			// returns the properties.
			foreach(var propInfo in obj.GetType().GetProperties())
			{
				object pObj = propInfo.GetValue(obj);

				// Value types and strings become text through Convert.ToString. Enums are written
				// by name, numbers and dates in the current culture, and a null string or null
				// nullable as an empty element.
				if(propInfo.PropertyType.IsValueType || propInfo.PropertyType == typeof(string))
				{
					writer.WriteElementString(propInfo.Name, Convert.ToString(pObj));
				}
				else if(propInfo.PropertyType.IsArray)
				{
					writer.WriteStartElement(propInfo.Name);

					var array = (System.Array)propInfo.GetValue(obj);
					// A null array still produces its empty wrapper element.
					for(int i = 0; array != null && i < array.Length; i++)
					{
						var o = array.GetValue(i);
						// Null array items are skipped, and a null array is written as an empty element.
						if(o == null) continue;
						// Each item element is named after the item's runtime type, not the
						// property, so an Items property holding two Foo objects writes Items with
						// two Foo children.
						WriteObject(writer, o.GetType().Name, o);
					}

					writer.WriteEndElement();
				}
				else
				{
					// Other reference types recurse through WriteObject, and a null value writes
					// an empty element.
					WriteObject(writer, propInfo.Name, pObj);
				}
			}
		}

		private void WriteObject(XmlWriter writer, string name, object obj)
		{
			writer.WriteStartElement(name);
			if(obj != null) SerializeObject(obj, writer);
			writer.WriteEndElement();
		}

		/// <summary>
		/// A StringWriter that reports the given encoding instead of UTF-16, because XmlWriter
		/// takes the encoding for the XML declaration from its writer.
		/// </summary>
		private sealed class EncodingStringWriter : StringWriter
		{
			private readonly Encoding mEncoding;

			public EncodingStringWriter(StringBuilder sb, Encoding encoding) : base(sb)
			{
				mEncoding = encoding;
			}

			public override Encoding Encoding { get { return mEncoding; } }
		}

		private bool TryLoadXmlDocument(Stream stream, out XmlDocument doc)
		{
			// Setting XmlResolver to null stops the document from resolving external entities or
			// DTDs while loading.
			doc = new XmlDocument { XmlResolver = null };
			try
			{
				doc.Load(stream);
			}
			catch(Exception x)
			{
				Log.Error(x, "exception while trying to read the new xml!");
				return false;
			}

			return true;
		}

		private bool TryLoadXmlDocument(string messageContent, out XmlDocument doc)
		{
			// Same loading as the stream overload, but for text, with the same logging and a false
			// result on any exception.
			doc = new XmlDocument { XmlResolver = null };
			try
			{
				doc.LoadXml(messageContent);
			}
			catch(Exception x)
			{
				Log.Error(x, "exception while trying to read the new xml!");
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// Reads documents whose root element is Message. Only a non-blank Type is required; Guid and
	/// CorrelationID fall back to empty, ResponseEndpoint to null, and the version is fixed at 1.
	/// </summary>
	internal class MessageSerializer
	{
		/// <summary>
		/// Serializers are shared per body type across all instances, because the framework does
		/// not cache XmlSerializer instances built with attribute overrides.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, System.Xml.Serialization.XmlSerializer> sSerializers = new ConcurrentDictionary<Type, System.Xml.Serialization.XmlSerializer>();

		private readonly IIntegrationMessageSerializer mParent;

		public MessageSerializer(IIntegrationMessageSerializer parent)
		{
			mParent = parent;
		}

		/// <summary>
		/// A document loads only if it has a root element, so DocumentElement is not null here.
		/// </summary>
		public bool CanDeserializer(XmlDocument doc)
		{
			// ReSharper disable once PossibleNullReferenceException
			return string.Equals(doc.DocumentElement.Name, "Message");
		}

		public bool TryReadMessage(XmlDocument doc, out IntegrationMessageData messageData)
		{
			messageData = null;

			XmlElement documentElement = doc.DocumentElement;

			// A bare name in SelectSingleNode looks only at direct children of the root.
			XmlNode guid = documentElement.SelectSingleNode("Guid");

			XmlNode type = documentElement.SelectSingleNode("Type");
			if(type == null || string.IsNullOrWhiteSpace(type.InnerText))
			{
				Log.Error("malformatted dc message xml - type node is missing or with incorrect value!");
				return false;
			}

			XmlNode correlationID = documentElement.SelectSingleNode("CorrelationID");

			XmlNode responseEndpoint = documentElement.SelectSingleNode("ResponseEndpoint");

			var metadata = new MessageMetadata(guid == null ? string.Empty : guid.InnerText, type.InnerText, string.Empty, 1,
			                                   correlationID == null ? string.Empty : correlationID.InnerText, responseEndpoint == null ? null : GetResponseEndpoint(responseEndpoint));

			// Payload is not required; a missing one is stored as null.
			XmlNode payload = documentElement.SelectSingleNode("Payload");

			messageData = new IntegrationMessageData(metadata, payload, mParent, DeserializePayload);
			return true;
		}

		private IntegrationEndpoint GetResponseEndpoint(XmlNode responseEndpointNode)
		{
			XmlNode channelType = responseEndpointNode.SelectSingleNode("ChannelType");
			XmlNode address = responseEndpointNode.SelectSingleNode("Address");
			// Both child nodes must exist or the endpoint is dropped, though their text may still
			// be empty.
			if(channelType == null || address == null)
			{
				return null;
			}

			return new IntegrationEndpoint(channelType.InnerText, address.InnerText);
		}

		private object DeserializePayload(Type bodyType, object payloadData)
		{
			using(var reader = new System.Xml.XmlNodeReader((XmlNode)payloadData))
			{
				System.Xml.Serialization.XmlSerializer serializer;
				// TryGetValue avoids building a serializer on every call. When two threads race,
				// GetOrAdd keeps one instance for both, and the other new serializer is not used.
				if(!sSerializers.TryGetValue(bodyType, out serializer))
				{
					// The root override lets an element named Payload be read as the body type,
					// whatever root name that type declares.
					var contentRootAttributes = new System.Xml.Serialization.XmlAttributes() { XmlRoot = new System.Xml.Serialization.XmlRootAttribute("Payload") };

					var xmlOverrides = new System.Xml.Serialization.XmlAttributeOverrides();
					xmlOverrides.Add(bodyType, contentRootAttributes);

					serializer = sSerializers.GetOrAdd(bodyType, new System.Xml.Serialization.XmlSerializer(bodyType, xmlOverrides));
				}
				try
				{
					return serializer.Deserialize(reader);
				}
				catch(System.InvalidOperationException x)
				{
					// Wraps XmlSerializer's InvalidOperationException, which holds the parse error
					// as its inner exception, in one that names the payload.
					throw new System.InvalidOperationException("exception while deserializing message payload's body", x);
				}
			}
		}
	}

	/// <summary>
	/// Reads DCMessage documents. Each must have a ver attribute equal to 1, a non-blank Type and
	/// Id, a Content/Version that parses as ushort, and a Content/Body node.
	/// </summary>
	internal class DCMessageSerializer
	{
		private static readonly ConcurrentDictionary<Type, System.Xml.Serialization.XmlSerializer> sSerializers = new ConcurrentDictionary<Type, System.Xml.Serialization.XmlSerializer>();

		private readonly IIntegrationMessageSerializer mParent;

		public DCMessageSerializer(IIntegrationMessageSerializer parent)
		{
			mParent = parent;
		}

		public bool CanDeserializer(XmlDocument doc)
		{
			// ReSharper disable once PossibleNullReferenceException
			return string.Equals(doc.DocumentElement.Name, "DCMessage");
		}

		public bool TryReadMessage(XmlDocument doc, out IntegrationMessageData messageData)
		{
			messageData = null;

			// ReSharper disable once PossibleNullReferenceException
			var documentElement = doc.DocumentElement;

			ushort version = 0;
			XmlAttribute versionAttribute = documentElement.Attributes["ver"];
			if(versionAttribute == null || string.IsNullOrWhiteSpace(versionAttribute.InnerText)
			   || !ushort.TryParse(versionAttribute.InnerText, out version))
			{
				Log.Error("malformatted dc message xml - version attribute is missing or with incorrect value!");
				return false;
			}
			else
			{
				// Only version 1 is accepted: ver="2" and ver="0" are logged and rejected, and
				// negative or non-numeric text has already failed TryParse above.
				if(version > 1 || version == 0)
				{
					string message = "the version ({0}) of the dc message xml is newer than the supported ones or is not valid!";
					Log.Error(string.Format(message, version));
					return false;
				}
			}

			XmlNode type = documentElement.SelectSingleNode("Type");
			if(type == null || string.IsNullOrWhiteSpace(type.InnerText))
			{
				Log.Error("malformatted dc message xml - type node is missing or with incorrect value!");
				return false;
			}

			XmlNode guid = documentElement.SelectSingleNode("Id");
			if(guid == null || string.IsNullOrWhiteSpace(guid.InnerText))
			{
				Log.Error("malformatted dc message xml - id node is missing or with incorrect value!");
				return false;
			}

			XmlNode name = documentElement.SelectSingleNode("Name");

			ushort contentVersion = 0;
			// The path is relative to the root, and this value, not the ver attribute, becomes the
			// metadata version; whitespace-only text fails TryParse.
			XmlNode versionNode = documentElement.SelectSingleNode("Content/Version");
			if(versionNode == null || string.IsNullOrEmpty(versionNode.InnerText) || !ushort.TryParse(versionNode.InnerText, out contentVersion))
			{
				Log.Error("malformatted dc message xml - content body version is missing or with incorrect value!");
				return false;
			}

			// The correlation ID is always empty and there is never a response endpoint in this
			// layout.
			var metadata = new MessageMetadata(guid.InnerText, type.InnerText, name != null ? name.InnerText : string.Empty, contentVersion, string.Empty, null);

			XmlNode payload = documentElement.SelectSingleNode("Content/Body");
			if(payload == null)
			{
				Log.Error("malformatted dc message xml - content body node is missing");
				return false;
			}

			messageData = new IntegrationMessageData(metadata, payload, mParent, DeserializePayload);
			return true;
		}

		private object DeserializePayload(Type bodyType, object payloadData)
		{
			using(var reader = new System.Xml.XmlNodeReader((XmlNode)payloadData))
			{
				System.Xml.Serialization.XmlSerializer serializer;
				if(!sSerializers.TryGetValue(bodyType, out serializer))
				{
					// Caching works as in MessageSerializer, but the body is read from a Body
					// root. The cache is separate because the overrides differ, so a type cached
					// in one reader cannot read the other layout.
					var contentRootAttributes = new System.Xml.Serialization.XmlAttributes() { XmlRoot = new System.Xml.Serialization.XmlRootAttribute("Body") };

					var xmlOverrides = new System.Xml.Serialization.XmlAttributeOverrides();
					xmlOverrides.Add(bodyType, contentRootAttributes);

					serializer = sSerializers.GetOrAdd(bodyType, new System.Xml.Serialization.XmlSerializer(bodyType, xmlOverrides));
				}
				try
				{
					return serializer.Deserialize(reader);
				}
				catch(System.InvalidOperationException x)
				{
					throw new System.InvalidOperationException("exception while deserializing message content's body", x);
				}
			}
		}
	}
}
