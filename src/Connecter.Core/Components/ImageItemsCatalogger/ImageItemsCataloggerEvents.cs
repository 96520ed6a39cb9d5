/*
 * Domain events that mark the start and the end of image cataloging; the start event carries the
 * CancellationTokenSource, through which receivers can request cancellation of the run.
 */
namespace Connecter.Components.ImageItemsCatalogger {
    using System.Linq.Expressions;
    using System.Threading;

    public class ImagesCatalogingFinished : IDomainEvent {

        public ImagesCatalogingFinished() {
        }

    }

    public class ImagesCatalogingStarted : IDomainEvent {

        public CancellationTokenSource CancellationTokenSource { get; private set; }

        public ImagesCatalogingStarted(CancellationTokenSource cancellationTokenSource) {
            this.CancellationTokenSource = cancellationTokenSource;
        }

    }
}
