/*
 * Duplicate search progress: a cancellation token, a sink for each match, and Cancel to stop.
 */
using System.Threading;

namespace Connecter.Components.DuplicateAssetsFinder
{
	public interface IDuplicateAssetsFinderProgress
    {
		CancellationToken CancellationToken
		{
			get;
        }

		void Report(DuplicateAssetsMatch match);

		void Cancel();
	}
}
