namespace sybelio.api.Rest.Data
{
    /// <summary>
    /// Serializer: convert object to text <br/>
    /// Deserializer: convert text to object
    /// </summary>
    public interface IObjectConverter
    {
        /// <summary>
        /// Pairs with DeserializeObject so text produced here can be read back into an object.
        /// </summary>
        string SerializeObject(object obj);

        /// <summary>
        /// T is limited to reference types, so an implementation can return null for unreadable or
        /// empty data.
        /// </summary>
        T DeserializeObject<T>(string data)
            where T : class;
    }
}
