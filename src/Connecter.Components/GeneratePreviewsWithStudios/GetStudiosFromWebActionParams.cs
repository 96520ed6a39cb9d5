using System.Threading;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Params that GetStudiosFromWebAction requires
    /// </summary>
    internal class GetStudiosFromWebActionParams
    {
        /// <summary>
        /// Cancellation token for aborting the operation
        /// </summary>
        public CancellationToken Cancellation { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public GetStudiosFromWebActionParams(CancellationToken cancellation)
        {
            // The token is stored once. Every cancellation check in GetStudiosFromWebAction,
            // including those inside the web and disk calls, reads this value.
            Cancellation = cancellation;
        }
    }
}
