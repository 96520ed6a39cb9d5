/*
 * Tracks the run state of a subscription, including a separate state for a cancellation still in
 * progress.
 */
namespace Connecter.Model
{
    public enum SubscriptionState
    {
        NotStarted = 0,
        Working = 1,
        Finished = 2,
        Errored = 3,
        Canceling = 4,
        Canceled = 5
    }
}
