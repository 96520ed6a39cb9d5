/*
 * Gives the matcher a cancellation token, a sink for each match, and a point at which to pause.
 */
using System.Threading;

namespace Connecter.Components.AutoAssignPreviews
{
	public interface IPreviewsMatchProgress
    {
		CancellationToken CancellationToken
		{
			get;
        }

		void Report(IItemsPreviewsMatch match);

        void PauseIfRequested();
	}
}
