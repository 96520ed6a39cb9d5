/*
 * Turns any object into a byte array through BinaryFormatter and an in-memory stream, and turns it
 * back again. The string methods are thin Base64 wrappers over the byte methods. The generic
 * overloads only cast the untyped result.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Connecter
{
	public class BinarySerializer
		: ISerializer
	{
		public Encoding Encoding { get; private set; }

		public BinarySerializer()
			: this(Encoding.UTF8)
		{
		}

		public BinarySerializer(Encoding encoding)
		{
			this.Encoding = encoding;
		}

		public byte[] SerializeToBytes(object obj)
		{
			byte[] bytes;
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream ms = new MemoryStream())
			{
				formatter.Serialize(ms, obj);
				// ToArray copies the written bytes out before the using block disposes the stream.
				bytes = ms.ToArray();
			}
			return bytes;
		}

		public string SerializeToString(object obj)
		{
			return Convert.ToBase64String(this.SerializeToBytes(obj));
		}

		public object DeserializeFromBytes(byte[] data)
		{
			object obj = null;
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream ms = new MemoryStream(data))
			{
				obj = formatter.Deserialize(ms);
			}
			return obj;
		}

		public object DeserializeFromString(string data)
		{
			return this.DeserializeFromBytes(Convert.FromBase64String(data));
		}

		public T DeserializeFromBytes<T>(byte[] data)
		{
			// If the deserialized object is of another type, this cast throws.
			return (T) this.DeserializeFromBytes(data);
		}

		public T DeserializeFromString<T>(string data)
		{
			return this.DeserializeFromBytes<T>(Convert.FromBase64String(data));
		}
	}
}
