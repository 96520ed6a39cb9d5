/*
 * Bundles the target file, service mode and cancellation token that GetMaterialsDetailsListAction
 * copies into its own fields when it is constructed.
 */
using System.Threading;
using Connecter.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class GetMaterialsDataListActionParams
    {
        /// <summary>
        /// The setters are private, so the values are fixed once the constructor has run.
        /// </summary>
        public FilePath FilePath { get; private set; }
        public ServiceMode ServiceMode { get; private set; }
        public CancellationToken Cancellation { get; private set; }

        public GetMaterialsDataListActionParams(FilePath filePath, ServiceMode serviceMode, CancellationToken cancellation)
        {
            FilePath = filePath;
            ServiceMode = serviceMode;
            Cancellation = cancellation;
        }
    }
}
