/*
 * Defines a serializer contract that turns objects into bytes or strings and back, typed or
 * untyped, and adds extension methods that run each of those six calls on the thread pool through
 * Task.Run.
 */
using System.Threading.Tasks;

namespace Connecter
{
    public interface ISerializer
    {
        byte[] SerializeToBytes( object obj );
        string SerializeToString( object obj );

        object DeserializeFromBytes( byte[] data );
        object DeserializeFromString( string data );

        T DeserializeFromBytes<T>( byte[] data );
        T DeserializeFromString<T>( string data );
    }
    /// <summary>
    /// Each wrapper does the same synchronous work on a pool thread rather than asynchronous I/O;
    /// an exception thrown by the serializer is stored in the returned task and rethrown when it is
    /// awaited.
    /// </summary>
    public static class ISerializerExtensioins
    {
        public static Task<byte[]> SerializeToBytesAsync( this ISerializer serializer, object obj )
        {
            return Task.Run( () => serializer.SerializeToBytes( obj ) );
        }
        public static Task<string> SerializeToStringAsync( this ISerializer serializer, object obj )
        {
            return Task.Run( () => serializer.SerializeToString( obj ) );
        }


        public static Task<object> DeserializeFromBytesAsync( this ISerializer serializer, byte[] data )
        {
            return Task.Run( () => serializer.DeserializeFromBytes( data ) );
        }
        public static Task<object> DeserializeFromStringAsync( this ISerializer serializer, string data )
        {
            return Task.Run( () => serializer.DeserializeFromString( data ) );
        }
        public static Task<T> DeserializeFromBytesAsync<T>( this ISerializer serializer, byte[] data )
        {
            return Task.Run( () => serializer.DeserializeFromBytes<T>( data ) );
        }
        public static Task<T> DeserializeFromStringAsync<T>( this ISerializer serializer, string data )
        {
            return Task.Run( () => serializer.DeserializeFromString<T>( data ) );
        }
    }

}
