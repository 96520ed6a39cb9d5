/*
 * Carries the four inputs of a material-data request (file path, service mode, caching options and
 * cancellation token) as one object whose values only its constructor sets.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    internal class GetMaterialDataActionParams
    {
        public Connecter.IO.FilePath FilePath {get; private set;}
        public Connecter.ServiceMode ServiceMode {get; private set;}
        public Connecter.ServiceCachingOptions CachingOptions { get; private set; }

        /// <summary>
        /// The token is stored as given; nothing here checks it, so cancelling takes effect only
        /// where this property is read.
        /// </summary>
        public System.Threading.CancellationToken Cancellation { get; private set; }

        public GetMaterialDataActionParams(Connecter.IO.FilePath filePath, Connecter.ServiceMode serviceMode, Connecter.ServiceCachingOptions cachingOptions, System.Threading.CancellationToken cancellation)
        {
            FilePath = filePath; 
            ServiceMode = serviceMode; 
            CachingOptions = cachingOptions; 
            Cancellation = cancellation; 
        }
    }
}
