/*
 * Adds JSONSerializer conveniences: overloads that swap in fresh settings holding only a
 * TypeNameHandling choice, one that serializes with a given formatting on the thread pool, and Try
 * variants of typed deserialization. The Try variants catch any exception and fall back to a
 * default. They differ only in how failure is reported: the type's default value, a bool with an
 * out value, a supplied value, or a factory that runs only on failure.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Connecter
{
    public static class JSONSerializerExtensions
    {

        /// <summary>
        /// The new settings carry no converters and replace the instance settings for this call, so
        /// registered converters are skipped; the instance formatting still applies.
        /// </summary>
        public static string SerializeToString( this JSONSerializer serializer, object obj, TypeNameHandling typeNameHandling )
        {
            return serializer.SerializeToString( obj, new JsonSerializerSettings() { TypeNameHandling = typeNameHandling } );
        }

        public static byte[] SerializeToBytes( this JSONSerializer serializer, object obj, TypeNameHandling typeNameHandling )
        {
            return serializer.SerializeToBytes( obj, new JsonSerializerSettings() { TypeNameHandling = typeNameHandling } );
        }
        public static Task<byte[]> SerializeToBytesAsync( this JSONSerializer serializer, object obj, Formatting formatting )
        {
            return Task.Run( () => serializer.SerializeToBytes( obj, formatting ) );
        }


        /// <summary>
        /// Fresh settings here too, so the registered converters take no part in deserializing
        /// these values.
        /// </summary>
        public static object DeserializeFromString( this JSONSerializer serializer, string data, TypeNameHandling typeNameHandling )
        {
            return serializer.DeserializeFromString( data, new JsonSerializerSettings() { TypeNameHandling = typeNameHandling } );
        }
        public static object DeserializeFromBytes( this JSONSerializer serializer, byte[] bytes, TypeNameHandling typeNameHandling )
        {
            return serializer.DeserializeFromBytes( bytes, new JsonSerializerSettings() { TypeNameHandling = typeNameHandling } );
        }
        public static T DeserializeFromString<T>( this JSONSerializer serializer, string data, TypeNameHandling typeNameHandling )
        {
            return serializer.DeserializeFromString<T>( data, new JsonSerializerSettings() { TypeNameHandling = typeNameHandling } );
        }
        public static T DeserializeFromBytes<T>( this JSONSerializer serializer, byte[] bytes, TypeNameHandling typeNameHandling )
        {
            return serializer.DeserializeFromBytes<T>( bytes, new JsonSerializerSettings() { TypeNameHandling = typeNameHandling } );
        }
        /// <summary>
        /// Any exception is swallowed, including the ArgumentNullException for null input, so
        /// default(T) cannot be told apart from a document that really held that value: for T int,
        /// input "abc" and input "0" both return 0.
        /// </summary>
        public static T TryDeserializeFromString<T>( this JSONSerializer serializer, string data )
        {
            try
            {
                return serializer.DeserializeFromString<T>( data );
            }
            catch( Exception )
            {
            }
            return default( T );
        }
        /// <summary>
        /// The bool tells the two cases apart: "null" for a reference type returns true with a null
        /// result, while malformed text returns false.
        /// </summary>
        public static bool TryDeserializeFromString<T>( this JSONSerializer serializer, string data, out T result )
        {
            try
            {
                result = serializer.DeserializeFromString<T>( data );
                return true;
            }
            catch( Exception )
            {
            }
            result = default( T );
            return false;
        }
        public static T TryDeserializeFromString<T>( this JSONSerializer serializer, string data, T defaultIfFails )
        {
            try
            {
                return serializer.DeserializeFromString<T>( data );
            }
            catch( Exception )
            {
            }
            return defaultIfFails;
        }
        /// <summary>
        /// The factory is called outside the try block, so an exception it throws reaches the
        /// caller, and it is not called when deserializing succeeds.
        /// </summary>
        public static T TryDeserializeFromString<T>( this JSONSerializer serializer, string data, Func<T> getDefaultIfFails )
        {
            try
            {
                return serializer.DeserializeFromString<T>( data );
            }
            catch( Exception )
            {
            }
            return getDefaultIfFails();
        }

        /// <summary>
        /// Decoding with the instance Encoding happens inside the try block too, so a null array is
        /// also reported as failure rather than thrown.
        /// </summary>
        public static T TryDeserializeFromBytes<T>( this JSONSerializer serializer, byte[] bytes )
        {
            try
            {
                return serializer.DeserializeFromBytes<T>( bytes );
            }
            catch( Exception)
            {
            }
            return default( T );
        }
        public static bool TryDeserializeFromBytes<T>( this JSONSerializer serializer, byte[] bytes, out T result )
        {
            try
            {
                result = serializer.DeserializeFromBytes<T>( bytes );
                return true;
            }
            catch( Exception)
            {
            }
            result = default( T );
            return false;
        }
        public static T TryDeserializeFromBytes<T>( this JSONSerializer serializer, byte[] bytes, T defaultIfFails )
        {
            try
            {
                return serializer.DeserializeFromBytes<T>( bytes );
            }
            catch( Exception )
            {
            }
            return defaultIfFails;
        }
        public static T TryDeserializeFromBytes<T>( this JSONSerializer serializer, byte[] bytes, Func<T> getDefaultIfFails )
        {
            try
            {
                return serializer.DeserializeFromBytes<T>( bytes );
            }
            catch( Exception )
            {
            }
            return getDefaultIfFails();
        }
    }

}
