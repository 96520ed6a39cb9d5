/*
 * Holds the cancellation token that GetActiveProjectsAction copies when it is built.
 */
using System.Threading;

namespace Connecter.Components.Integration.Revit
{
    class GetActiveProjectsActionParam
    {
        public GetActiveProjectsActionParam(CancellationToken cancellation)
        {
            Cancellation = cancellation;
        }

        public CancellationToken Cancellation { get; private set; }
    }
}
