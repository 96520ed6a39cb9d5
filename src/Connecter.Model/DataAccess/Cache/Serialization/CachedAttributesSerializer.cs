/*
 * Converts cached attribute values to and from JSON strings through the shared JSONSerializer
 * instance, and turns deserialization errors into a failed result instead of an exception.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;

namespace Connecter.DataAccess.Cache.Serialization
{
    internal static class CachedAttributesSerializer
    {
        public static CachedAttributeDeserializeResult<T> Deserialize<T>(string attributeValue)
        {
            CachedAttributeDeserializeResult<T> result = null;

            try
            {
                var dto = JSONSerializer.Instance.DeserializeFromString<T>(attributeValue);

                result = CachedAttributeDeserializeResult.Successful<T>(dto);
            }
            catch (Exception ex)
            {
                // Any exception, such as malformed JSON, yields the shared Failed result, so
                // callers must check HasFailed before using Object.
                result = CachedAttributeDeserializeResult<T>.Failed;
            }

            return result;
        }


        public static string Serialize(object dto)
        {
            return JSONSerializer.Instance.SerializeToString(dto);
        }
    }
}
