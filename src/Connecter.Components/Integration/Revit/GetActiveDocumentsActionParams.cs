using System.Threading;


namespace Connecter.Components.Integration.Revit
{
    /// <summary>
    /// Carries the token that the action uses for listing sessions and for every per-session
    /// request.
    /// </summary>
    internal class GetActiveDocumentsActionParams {

        /// <summary>
        /// Gets the <see cref="CancellationToken"/>.
        /// </summary>
        public CancellationToken Cancellation { get; private set; }


        /// <summary>
        /// Initializes new an instance of the <see cref="GetActiveDocumentsActionParams"/> class.
        /// </summary>
        public GetActiveDocumentsActionParams(CancellationToken cancellation)
        {
            Cancellation = cancellation;
        }

    }
}
