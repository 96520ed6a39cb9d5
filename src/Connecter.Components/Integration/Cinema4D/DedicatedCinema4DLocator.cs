/*
 * Passes dedicated-instance discovery on to an ICinema4DLocator and returns that locator's results
 * unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.Cinema4D
{
    class DedicatedCinema4DLocator : IDedicatedInstanceLocator
    {
        private readonly ICinema4DLocator mCinema4DLocator;

        public bool HasAvailableInstallations
        {
            get
            {
                // Always true, whatever LocateAsync would find, so callers learn about actual
                // installations only by awaiting LocateAsync.
                return true;
            }
        }

        public DedicatedCinema4DLocator( ICinema4DLocator cinema4DLocator )
        {
            mCinema4DLocator = cinema4DLocator;
        }

        public async Task<IEnumerable<AppInstallationInfo>> LocateAsync()
        {
            return await mCinema4DLocator.LocateAsync().ConfigureAwait( continueOnCapturedContext: false );
        }
    }
}
