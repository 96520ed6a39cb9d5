using Newtonsoft.Json;

namespace sybelio.api.Rest.Data
{
    /// <summary>
    /// IObjectConverter over JSON text (Newtonsoft.Json).
    /// </summary>
    public class ObjectConverterJSON : IObjectConverter
    {
        public string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Empty text and text that is no JSON of T give null.
        /// </summary>
        public T DeserializeObject<T>(string data)
            where T : class
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(data);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
