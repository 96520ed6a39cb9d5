/*
 * Keeps a process-wide store of arbitrary objects keyed by string, backed by one static concurrent
 * dictionary that every method reads or writes. Callers store with TryStore, where the first
 * writer wins, or with StoreOrUpdate, where the last writer wins. They read with Get or TryGet,
 * and take and remove in one call with Pull or TryPull. The typed variants cast the stored object,
 * so a wrong type argument raises a cast error rather than a missing-key error.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Connecter
{
    /// <summary>
    /// Allows to store any object by its unique key. 
    /// </summary>
    public static class DataBuffer
    {
        public static bool ContainsData(string key)
        {
            return mData.ContainsKey(key);
        }

        public static bool TryStore(string key, object data)
        {
            return mData.TryAdd(key, data); 
        }

        public static void StoreOrUpdate(string key, object data)
        {
            // The update delegate ignores the value already stored, so an existing key simply
            // receives the new object.
            mData.AddOrUpdate(key, data, (_k, _o) => data);
        }

        public static bool Remove(string key)
        {
            object removedData = null; 
            return mData.TryRemove(key, out removedData);
        }

        public static object Get(string key)
        {
            object data = null;
            // Unlike TryGet, a missing key throws KeyNotFoundException instead of returning false.
            if (mData.TryGetValue(key, out data))
                return data;
            else
                throw new KeyNotFoundException("Data with key does not exist"); 
        }

        public static T Get<T>(string key)
        {
            // No need to test for type availability, Get will throw
            //  if not.
            
            return (T) Get(key);
        }

        public static bool TryGet(string key, out object data)
        {
            return mData.TryGetValue(key, out data);
        }

        public static bool TryGet<T>(string key, out T data)
        {
            object d = null;
            if (mData.TryGetValue(key, out d))
            {
                data = (T) d;
                return true;
            }

            data = default(T); 
            return false;
        }

        public static T Pull<T>(string key)
        {
            // Reading first means a missing key or a failed cast throws before anything is
            // removed, which leaves the buffer unchanged.
            T data = Get<T>(key);
            Remove(key);

            return data; 
        }

        public static bool TryPull<T>(string key, out T data)
        {
            // Removes the data only if it has successfully been Get

            if (TryGet<T>(key, out data))
            {
                Remove(key);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Shared by all callers for the lifetime of the process, so a key stored anywhere is
        /// visible everywhere until it is removed.
        /// </summary>
        static readonly ConcurrentDictionary<string, object> mData =
            new ConcurrentDictionary<string, object>();
    }
}
