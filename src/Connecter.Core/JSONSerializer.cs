/*
 * Implements ISerializer with Newtonsoft.Json, encoding text with a chosen Encoding (UTF-8 by
 * default) when bytes are wanted. Every constructor funnels into the three-argument one, which
 * attaches a converter list held in a static field and shared by all instances. Converters added
 * through RegisterConverters therefore also reach serializers already built, unless their list was
 * replaced with a copy. Byte methods encode or decode around the string methods. Overloads that
 * take their own settings pass them straight to JsonConvert, so the instance settings, and with
 * them the registered converters, are not used on those paths.
 */
using Connecter.Serialization.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Connecter
{
	public class JSONSerializer : ISerializer
	{
        /// <summary>
        /// Builds the default converter list on the first call and hands back the same list object
        /// afterwards; an instance holds a separate copy only if a constructor replaced it.
        /// </summary>
        static List<JsonConverter> GetConverters()
        {
            if( msConverters == null )
            {
                msConverters = new List<JsonConverter>(new JsonConverter[]
                {
                    new FileExtensionSerializer(),
                    new FilePathSerializer(),
                    new FileNameSerializer(),
                    new DirectoryPathSerializer(),
                    new VersionInfoSerializer(),
                    new Sha256Serializer(),
                    new FileIdentitySerializer(),
                    new CaseInsensitiveStringSerializer(),
                    new DataSetSerializer(),
                    new WebFilePathSerializer()
                });
            }
            return msConverters;
        }
        private static List<JsonConverter> msConverters;
        /// <summary>
        /// Appends to the shared list without checking for duplicates, so registering a converter
        /// twice makes it appear twice.
        /// </summary>
        public static void RegisterConverters(params JsonConverter[] converters)
        {
            GetConverters().AddRange(converters);
        }
        readonly Formatting mFormatting;
        readonly JsonSerializerSettings mSettings;
        public Encoding Encoding { get; private set; }
        public JSONSerializer()
			: this(Encoding.UTF8, null, Formatting.None)
		{
		}

		public JSONSerializer(Encoding encoding)
			: this(encoding, null, Formatting.None)
		{
		}

        /// <summary>
        /// Union yields a new array, so these instances keep a snapshot: the shared defaults plus
        /// the given converters, with repeats dropped by default equality. Later RegisterConverters
        /// calls do not reach them.
        /// </summary>
        public JSONSerializer( params JsonConverter[] converters )
            : this( Encoding.UTF8, null, Formatting.None)
        {
            mSettings.Converters = mSettings.Converters.Union( converters ).ToArray(); 
        }

        public JSONSerializer( IEnumerable<JsonConverter> converters )
            : this( Encoding.UTF8, null, Formatting.None )
        {
            mSettings.Converters = mSettings.Converters.Union( converters ).ToArray();
        }
        public JSONSerializer(JsonSerializerSettings settings)
			: this(Encoding.UTF8, settings, Formatting.None)
		{
			
		}

		public JSONSerializer(Encoding encoding, JsonSerializerSettings settings)
			: this(encoding, settings, Formatting.None)
		{
			
		}

		public JSONSerializer(Encoding encoding, JsonSerializerSettings settings, Formatting formatting)
		{
			// A caller-supplied settings object is stored, not copied, so the assignment of
			// Converters below changes that object and discards any converters it already carried.
			mSettings = settings;
			mFormatting = formatting;
            Encoding = encoding;
            if( mSettings == null )
            { 
                mSettings = new JsonSerializerSettings();
            }
            // Assigns the shared list itself, so Instance and every serializer built this way see
            // one converter collection.
            mSettings.Converters = GetConverters(); 
		}
        /// <summary>
        /// msConverters has no initializer, so constructing this instance is what first makes
        /// GetConverters build the list.
        /// </summary>
        public static readonly JSONSerializer Instance = new JSONSerializer();
        public byte[] SerializeToBytes(object obj)
        {
            return Encoding.GetBytes( SerializeToString( obj ) );
        }

        public byte[] SerializeToBytes(object obj, Encoding encoding)
        {
            return encoding.GetBytes( SerializeToString( obj ) );
        }

        public byte[] SerializeToBytes(object obj, Encoding encoding, Formatting formatting)
        {
            return encoding.GetBytes( SerializeToString( obj, formatting ) );
        }
        public byte[] SerializeToBytes(object obj, Encoding encoding, Formatting formatting, JsonSerializerSettings serializerSettings)
		{
			return encoding.GetBytes( SerializeToString( obj, formatting, serializerSettings ) );
		}

		public byte[] SerializeToBytes(object obj, Formatting formatting)
		{
			return Encoding.GetBytes( SerializeToString( obj, formatting ) );
		}

		/// <summary>
		/// Takes the instance formatting and Encoding but only the given settings, so registered
		/// converters apply only if those settings contain them.
		/// </summary>
		public byte[] SerializeToBytes(object obj, JsonSerializerSettings serializerSettings)
		{
			return Encoding.GetBytes( JsonConvert.SerializeObject( obj, mFormatting, serializerSettings ) );
		}
        public byte[] SerializeToBytes(object obj, Formatting formatting, JsonSerializerSettings serializerSettings)
        {
            return Encoding.GetBytes( JsonConvert.SerializeObject( obj, formatting, serializerSettings ) );
        }
        public string SerializeToString(object obj)
		{
			return JsonConvert.SerializeObject( obj, mFormatting, mSettings );
		}

		public string SerializeToString(object obj, Formatting formatting)
		{			
			return JsonConvert.SerializeObject( obj, formatting, mSettings );
		}

		public string SerializeToString(object obj, JsonSerializerSettings serializerSettings)
		{
			return JsonConvert.SerializeObject( obj, mFormatting, serializerSettings );
		}

		public string SerializeToString(object obj, Formatting formatting, JsonSerializerSettings serializerSettings)
		{			
			return JsonConvert.SerializeObject( obj, formatting, serializerSettings );
		}

        /// <summary>
        /// Decodes with the instance Encoding, so bytes written with a different encoding through
        /// the encoding-taking SerializeToBytes overloads must be decoded by the caller first.
        /// </summary>
        public object DeserializeFromBytes(byte[] bytes )
        {
            return DeserializeFromString( Encoding.GetString(bytes) );
        }

		public object DeserializeFromBytes(byte[] bytes, JsonSerializerSettings serializerSettings)
		{			
			return DeserializeFromString( Encoding.GetString(bytes), serializerSettings);
		}

        public object DeserializeFromBytes( Type type, byte[] bytes )
		{			
			return DeserializeFromString( type, Encoding.GetString(bytes) );
		}

		public object DeserializeFromBytes(Type type, byte[] bytes, JsonSerializerSettings serializerSettings)
		{			
			return DeserializeFromString( type, Encoding.GetString(bytes), serializerSettings );
		}

        /// <summary>
        /// Without a target type, Json.NET yields its own token objects, such as JObject for a JSON
        /// object, unless the settings' type-name handling recreates a named type.
        /// </summary>
        public object DeserializeFromString( string data )
		{
			return JsonConvert.DeserializeObject( data, mSettings );
		}

		public object DeserializeFromString(string data, JsonSerializerSettings serializerSettings)
		{
			return JsonConvert.DeserializeObject( data, serializerSettings );
		}

		public object DeserializeFromString(Type type, string data)
		{
			return JsonConvert.DeserializeObject( data, type, mSettings );
		}

		public object DeserializeFromString(Type type, string data, JsonSerializerSettings serializerSettings)
		{
			return JsonConvert.DeserializeObject( data, type, serializerSettings );
        }
        /// <summary>
        /// Builds a JsonSerializer from the instance settings so the shared converters apply when
        /// converting an already-parsed JObject.
        /// </summary>
        public object DeserializeFromJObject( Type type, JObject jObject )
        {
            return jObject.ToObject( type, JsonSerializer.Create( mSettings ) );
        }
        public T DeserializeFromJObject<T>( JObject jObject )
        {
            return (T)DeserializeFromJObject( typeof( T ), jObject );
        }

        public T DeserializeFromBytes<T>(byte[] bytes )
		{
			return DeserializeFromString<T>( Encoding.GetString( bytes ) );
		}

		public T DeserializeFromString<T>(string data)
		{
			return JsonConvert.DeserializeObject<T>( data, mSettings );
		}

		public T DeserializeFromBytes<T>(byte[] bytes, JsonSerializerSettings serializerSettings)
		{
			return DeserializeFromString<T>( Encoding.GetString( bytes ), serializerSettings );
		}

		public T DeserializeFromString<T>(string data, JsonSerializerSettings serializerSettings)
		{
			return JsonConvert.DeserializeObject<T>( data, serializerSettings );
		}
        
    }
}
