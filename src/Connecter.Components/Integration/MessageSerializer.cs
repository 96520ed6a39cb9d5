/*
 * Reads the two XML envelopes accepted by the XML serializer: a root named Message, and a
 * versioned root named DCMessage. Each reader checks only the envelope, builds MessageMetadata and
 * wraps the raw body node with a deserialization callback. The body therefore becomes an object
 * only when a caller asks for a type. Each class keeps its own static cache of one XmlSerializer
 * per body type, because the two build their serializers with different root names.
 */
using System;
using System.Collections.Concurrent;
using System.Xml;
using System.Xml.Serialization;
using Connecter.Integration;
using sybelio.Diagnostics;

namespace Connecter.Components.Integration
{
	internal class MessageSerializer
	{
		/// <summary>
		/// Shared by all instances and threads. GetOrAdd keeps one serializer per type, fixed to
		/// the Payload root.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, XmlSerializer> SerializerCache = new ConcurrentDictionary<Type, XmlSerializer>();
		public bool CanDeserializer(XmlDocument doc)
		{
			return string.Equals(doc.DocumentElement.Name, "Message");
		}

		public bool TryReadMessage(XmlDocument doc, out IntegrationMessageData messageData)
		{
			messageData = null;

			var docElement = doc.DocumentElement;
			var idNode = docElement.SelectSingleNode("Guid");
			var typeNode = docElement.SelectSingleNode("Type");
			// Type is the only mandatory metadata here. Guid and CorrelationID fall back to empty
			// strings, and the version is always 1.
			if (typeNode == null ||
				string.IsNullOrWhiteSpace(typeNode.InnerText))
			{
				Log.Error("malformatted dc message xml - type node is missing or with incorrect value!");
				return false;
			}

			var correlationIdNode = docElement.SelectSingleNode("CorrelationID");
			var metadata = new MessageMetadata(idNode == null ? string.Empty : idNode.InnerText,
								typeNode.InnerText,
								string.Empty,
								1,
								correlationIdNode == null ? string.Empty : correlationIdNode.InnerText);

			var payloadNode = docElement.SelectSingleNode("Payload");
			if (payloadNode == null)
			{
				Log.Error("malformatted message xml - payload node is missing");
				return false;
			}

			// The XmlNode itself is kept as the payload, so the body is parsed from it only when
			// DeserializePayload is invoked.
			messageData = new IntegrationMessageData(metadata, payloadNode, DeserializePayload);
			return true;
		}

		private object DeserializePayload(Type bodyType, object payloadData)
		{
			using (var bodyReader = new XmlNodeReader((XmlNode)payloadData))
			{
				// The body type is read as if its root were the Payload element. For example,
				// <Payload><Name>x</Name></Payload> maps to a type with a Name property.
				var xmlAttributes = new XmlAttributes
				{
					XmlRoot = new XmlRootAttribute("Payload")
				};

				var overrides = new XmlAttributeOverrides();
				overrides.Add(bodyType, xmlAttributes);

				// The overrides reach a serializer only when its type is first added. Later calls
				// reuse the cached one instead of constructing a new override-based XmlSerializer,
				// which XmlSerializer does not cache itself.
				var serializer = SerializerCache.GetOrAdd(bodyType, t => new XmlSerializer(t, overrides));
				try
				{
					return serializer.Deserialize(bodyReader);
				}
				catch (InvalidOperationException e)
				{
					// Wraps the serializer's error so the caller sees that it came from the
					// payload, keeping the original as the inner exception.
					throw new InvalidOperationException("exception while deserializing message payload's body", e);
				}
			}
		}
	}

	internal class DCMessageSerializer
	{
		private static readonly ConcurrentDictionary<Type, XmlSerializer> SerializerCache = new ConcurrentDictionary<Type, XmlSerializer>();
		public bool CanDeserializer(XmlDocument doc)
		{
			return string.Equals(doc.DocumentElement.Name, "DCMessage");
		}

		public bool TryReadMessage(XmlDocument doc, out IntegrationMessageData messageData)
		{
			messageData = null;

			var docElement = doc.DocumentElement;

			var versionAttr = docElement.Attributes["ver"];
			ushort version = 0;
			// ver must parse as an unsigned 16-bit number, so text such as -1 or 70000 fails here.
			if (versionAttr == null ||
				string.IsNullOrWhiteSpace(versionAttr.InnerText) ||
				!ushort.TryParse(versionAttr.InnerText, out version))
			{
				Log.Error("malformatted dc message xml - version attribute is missing or with incorrect value!");
				return false;
			}

			// Only version 1 passes: 0 is treated as invalid and anything above 1 as newer than
			// supported.
			if (version > 1 || version == 0)
			{
				var message = "the version ({0}) of the dc message xml is newer than the supported ones or is not valid!";
				Log.Error(string.Format(message, version));
				return false;
			}

			var typeNode = docElement.SelectSingleNode("Type");
			if (typeNode == null ||
				string.IsNullOrWhiteSpace(typeNode.InnerText))
			{
				Log.Error("malformatted dc message xml - type node is missing or with incorrect value!");
				return false;
			}

			var idNode = docElement.SelectSingleNode("Id");
			if (idNode == null ||
				string.IsNullOrWhiteSpace(idNode.InnerText))
			{
				Log.Error("malformatted dc message xml - id node is missing or with incorrect value!");
				return false;
			}

			var nameNode = docElement.SelectSingleNode("Name");

			ushort bodyVersion = 0;
			// Content/Version supplies the version stored in the metadata, while the envelope ver
			// attribute only gates acceptance. Name is optional and becomes an empty string when
			// missing.
			var bodyVersionNode = docElement.SelectSingleNode("Content/Version");
			if (bodyVersionNode == null ||
				string.IsNullOrEmpty(bodyVersionNode.InnerText) ||
				!ushort.TryParse(bodyVersionNode.InnerText, out bodyVersion))
			{
				Log.Error("malformatted dc message xml - content body version is missing or with incorrect value!");
				return false;
			}

			var metadata = new MessageMetadata((string)idNode.InnerText,
								(string)typeNode.InnerText,
								nameNode != null ? (string)nameNode.InnerText : string.Empty,
								(int)bodyVersion,
								string.Empty);

			var bodyNode = docElement.SelectSingleNode("Content/Body");
			if (bodyNode == null)
			{
				Log.Error("malformatted dc message xml - content body node is missing");
				return false;
			}

			messageData = new IntegrationMessageData(metadata, bodyNode, DeserializePayload);
			return true;
		}

		private object DeserializePayload(Type bodyType, object payloadData)
		{
			using (var bodyReader = new XmlNodeReader((XmlNode)payloadData))
			{
				var xmlAttributes = new XmlAttributes
				{
					XmlRoot = new XmlRootAttribute("Body")
				};

				var overrides = new XmlAttributeOverrides();
				overrides.Add(bodyType, xmlAttributes);

				var serializer = SerializerCache.GetOrAdd(bodyType, t => new XmlSerializer(t, overrides));
				try
				{
					return serializer.Deserialize(bodyReader);
				}
				catch (InvalidOperationException e)
				{
					throw new InvalidOperationException("exception while deserializing message content's body", e);
				}
			}
		}
	}
}
