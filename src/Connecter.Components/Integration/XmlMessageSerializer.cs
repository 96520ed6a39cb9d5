using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using Connecter.IO;
using sybelio.Diagnostics;

namespace Connecter.Components.Integration
{
	/// <summary>Provides methods for serializing or deserializing <see cref="IntegrationMessage"/> messages using XML.</summary>
	/// <seealso cref="IIntegrationMessageSerializer" />
	internal class XmlMessageSerializer : IIntegrationMessageSerializer
	{
		/// <summary>
		/// There is one reader per accepted XML root element name, "Message" and "DCMessage".
		/// </summary>
		private readonly MessageSerializer mMessageSerializer = new MessageSerializer();
		private readonly DCMessageSerializer mDcMessageSerializer = new DCMessageSerializer();

		/// <summary>Gets the type of the message formatting.</summary>
		/// <value>The type of the message formatting.</value>
		/// <remarks>Clients of are usually configurable with the message format
		/// because it can be choosed from the UI or a config file. Implementations of this
		/// interface will be used by clients having the same message format exactly so the user
		/// can write generic code for message serializing/deserializing based on the order formats.</remarks>
		public MessageFormat MessageFormat
		{
			get { return MessageFormat.XML; }
		}

		/// <summary>
		/// Serializes an <see cref="IntegrationMessage"/> object.
		/// </summary>
		/// <param name="message">The message to serialize.</param>
		/// <returns>The XML serialized type and payload of an <see cref="IntegrationMessage"/> in a form of <see cref="byte"/> array.</returns>
		/// <remarks>The per client serializers should provide a valid serialization under socket communication constraints e.g. message body should not exceed the maximum allowed size.</remarks>
		public byte[] Serialize(IntegrationMessage message)
		{
			var ms = new MemoryStream();
			// The root element "Message" is the one MessageSerializer accepts, so messages written
			// here can be read back by that reader.
			using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
			{				
				writer.WriteStartElement("Message");
				SerializeObject(message, writer);
				writer.WriteEndElement();

				writer.Flush();
			}

			// Return the UTF-8 bytes written to the stream
			return ms.ToArray();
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
			XmlDocument doc = null;
			if (TryLoadXmlDocument(stream, out doc))
			{
				// The DCMessage root is checked first. Any other root name is logged and rejected
				// with false.
				if (mDcMessageSerializer.CanDeserializer(doc))
					return mDcMessageSerializer.TryReadMessage(doc, out messageData);
				else if (mMessageSerializer.CanDeserializer(doc))
					return mMessageSerializer.TryReadMessage(doc, out messageData);

				Log.Warn("the new xml is not a dc message!");
			}

			messageData = null;
			return false;
		}

		/// <summary>
		/// Writes each public property by reflection. Value types and strings become text elements,
		/// arrays become a wrapper element with one child per item named after the item's runtime
		/// type, and other objects become nested elements written recursively.
		/// </summary>
		private void SerializeObject(object obj, XmlWriter writer)
		{
			var properties = obj.GetType().GetProperties();
			foreach (var item in properties)
			{
				var value = item.GetValue(obj);
				if (item.PropertyType.IsValueType || item.PropertyType == typeof(string))
				{
					// Convert.ToString formats numbers and dates with the current culture, and a
					// null value becomes an empty element.
					writer.WriteElementString(item.Name, Convert.ToString(value));
				}
				else if (item.PropertyType.IsArray)
				{
					writer.WriteStartElement(item.Name);
					var arr = (System.Array)item.GetValue(obj);
					for (int i = 0; arr != null && i < arr.Length; i++)
					{
						var arrayItem = arr.GetValue(i);
						WriteObject(writer, arrayItem != null ? arrayItem.GetType().Name : item.PropertyType.GetElementType().Name, arrayItem);
					}
					writer.WriteEndElement();
				}
				else
				{
					WriteObject(writer, item.Name, value);
				}
			}
		}

		private void WriteObject(XmlWriter writer, string name, object obj)
		{
			writer.WriteStartElement(name);
			if (obj != null)
				SerializeObject(obj, writer);
			writer.WriteEndElement();
		}

		private bool TryLoadXmlDocument(Stream stream, out XmlDocument doc)
		{
			// A null XmlResolver stops the document from resolving external entities or DTDs while
			// loading.
			doc = new XmlDocument { XmlResolver = null };
			try
			{
				// Any load failure is logged and reported as false rather than thrown.
				doc.Load(stream);
			}
			catch (Exception e)
			{
				Log.Error(e, "exception while trying to read the new xml!");
				return false;
			}

			return true;
		}
	}
}
