/*
 * A registry of the shared compression service singletons, keyed by CompressionType name in an
 * immutable dictionary built once. The lookup ignores case, so "gzip" finds the GZip service. An
 * unknown name returns null rather than throwing.
 */
using System.Collections.Immutable;

namespace Connecter.Compression
{
    public static class CompressionServices
    {
        private static readonly ImmutableDictionary<string, ICompressionService> mCompressionTypeNameServiceMap;

        public static readonly NoCompressionCompressionService NoCompression
            = new NoCompressionCompressionService();
        public static readonly GZipCompressionService GZip
            = new GZipCompressionService();

        /// <summary>
        /// Static field initializers run before this body, so GZip and NoCompression are already
        /// created when they are added.
        /// </summary>
        static CompressionServices()
        {
            var builder = ImmutableDictionary.CreateBuilder<string, ICompressionService>(
                System.StringComparer.OrdinalIgnoreCase);
            // Builder.Add throws on a duplicate key, so two types whose names differ only in case
            // could not both be registered.
            builder.Add(CompressionTypes.GZip.Name, GZip);
            builder.Add(CompressionTypes.NoCompression.Name, NoCompression);
            mCompressionTypeNameServiceMap = builder.ToImmutableDictionary();
        }

        public static ICompressionService GetServiceByCompressionType(string compressionTypeName)
        {
            ICompressionService service = null;
            mCompressionTypeNameServiceMap.TryGetValue(compressionTypeName, out service);
            return service;
        }

    }
}
