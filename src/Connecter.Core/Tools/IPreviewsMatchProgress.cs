/*
 * Progress sink for preview matching, with a cancellation token and a pause point.
 */
using System.Threading;


namespace Connecter.Tools {
  public interface IPreviewsMatchProgress {
    CancellationToken CancellationToken { get; }

    void Report(IItemsPreviewsMatch match);

    void PauseIfRequested();
  }
}
