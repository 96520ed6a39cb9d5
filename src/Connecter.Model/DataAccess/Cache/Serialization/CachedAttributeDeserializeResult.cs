/*
 * Carries the outcome of deserializing a cached attribute: the value and a success flag. The
 * non-generic class offers factory methods, and the generic class holds the data and caches one
 * failed instance per type.
 */
using Connecter.Model;
using System;

namespace Connecter.DataAccess.Cache.Serialization
{
    internal class CachedAttributeDeserializeResult
    {
        public static CachedAttributeDeserializeResult<T> Successful<T>(T obj)
        {
            return new CachedAttributeDeserializeResult<T>(obj, true);
        }

        public static CachedAttributeDeserializeResult<T> Failed<T>()
        {
            return new CachedAttributeDeserializeResult<T>(default(T), false);
        }
    }

    internal class CachedAttributeDeserializeResult<T>
    {
        public T Object { get; private set; }

        public bool HasFailed { get { return !IsSuccessful; } }

        public bool IsSuccessful { get; private set; }

        public CachedAttributeDeserializeResult(T obj, bool isSuccessful)
        {
            this.Object = obj;
            this.IsSuccessful = isSuccessful;
        }
        
        /// <summary>
        /// Shared per closed type T, holding default(T) with IsSuccessful false, so every failure
        /// for that type reuses one object.
        /// </summary>
        public static readonly CachedAttributeDeserializeResult<T> Failed = CachedAttributeDeserializeResult.Failed<T>();
    }
}
