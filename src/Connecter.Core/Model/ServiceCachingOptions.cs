/*
 * Two small enums: a normal or verbose service mode, and caching options of either none or ignore
 * cache.
 */
namespace Connecter.Model
{
    public enum ServiceMode
    {
        Normal,
        Verbose
    }

    public enum ServiceCachingOptions
    {
        None,
        IgnoreCache
    }
}
