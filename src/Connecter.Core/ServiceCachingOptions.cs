namespace Connecter
{
    /// <summary>
    /// Caching options for service calls.
    /// </summary>
    public enum ServiceCachingOptions
    {
        /// <summary>
        /// Uses default caching mechanism where result is cached, if it is successful,
        /// and it is loaded from cache storage on next service call
        /// </summary>
        None, 
        /// <summary>
        /// The result is still cached, but service will not try to load result from cache
        /// </summary>
        IgnoreCache,
        /// <summary>
        /// Service result is not cached
        /// </summary>
        DoNotCache
    }
}
