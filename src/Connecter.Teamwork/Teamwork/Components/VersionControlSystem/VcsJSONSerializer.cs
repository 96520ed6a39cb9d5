using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;
namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal static class VcsJSONSerializer
	{
		public static string Serialize( object obj, string type = null )
		{
			// With no explicit type, the short class name is recorded, for example
			// "FileContentChanged" rather than the namespace-qualified name.
			var temp = new SerializationData { Type = ( type.IsNullOrEmpty() ? obj.GetType().Name : type ), Data = obj };
			return JsonConvert.SerializeObject( temp, Formatting.None );
		}

		public static object Deserialize( string value )
		{
			var obj = JsonConvert.DeserializeObject( value );

			// Returns Data as Json.NET produced it, usually a JObject, and not as a typed
			// instance.
			return ( (dynamic) obj ).Data;
		}

		public static object ChangeType( object obj, Type type )
		{
			// Only works when obj came out of Deserialize as a JObject, while a primitive Data
			// value makes the cast throw.
			return ( (JObject) obj ).ToObject( type );
		}

		public static T ChangeType<T>( object obj ) where T : class
		{
			return ( (JObject) obj ).ToObject<T>();
		}

		/// <summary>
		/// Deserializes a sub instance of an SerializationData instance.
		/// </summary>
		/// <typeparam name="T"> The type of the instance to deserialize. Must be a base class of the type. </typeparam>
		/// <param name="value"> The serialized instance. </param>
		/// <returns> The deserialized instance. </returns>
		public static T Deserialize<T>( string value ) where T : class
		{
			var obj = JsonConvert.DeserializeObject( value );

			// The recorded Type field is ignored, so the caller's T alone decides the shape and
			// unknown properties are dropped.
			return ( (JObject) ( (dynamic) obj ).Data ).ToObject<T>();
		}

		/// <summary>
		/// Deserializes a sub instance of an SerializationData instance.
		/// </summary>
		/// <param name="value"> The serialized instance. </param>
		/// <param name="type"> The type of the instance to deserialize. Must be a base class of the type. </param>
		/// <returns> The deserialized instance. </returns>
		public static object Deserialize( string value, Type type )
		{
			var obj = JsonConvert.DeserializeObject( value );

			return ( (JObject) ( (dynamic) obj ).Data ).ToObject( type );
		}
	}

	/// <summary>
	/// This is the wrapper written for every stored record, where Type is a name label and Data is
	/// the payload.
	/// </summary>
	internal class SerializationData
	{
		public string Type { get; set; }
		public object Data { get; set; }
	}
}
