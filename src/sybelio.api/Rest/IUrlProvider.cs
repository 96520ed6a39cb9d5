namespace sybelio.api.Rest
{
    /// <summary>
    /// Provides access to urls.
    /// </summary>
    public interface IUrlProvider
    {
        /// <summary>
        /// Gets url using given key.
        /// </summary>
        /// <param name="key"> The access key.</param>
        /// <returns> value or null if key not found.</returns>
        string getUrl(string key);
    }
}
