/*
 * Feedback draft storage that keeps nothing: it reports no drafts, returns an empty state for any
 * target and finishes saves without storing, as one shared exported instance.
 */
using System.Threading.Tasks;
using Connecter.Components.Feedback;

namespace Connecter.Personal.Components.Feedback
{
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(IFeedbackLocalStorage))]
    internal class FeedbackLocalStorage : IFeedbackLocalStorage
    {
        public Task<bool> HasSavedDraftCommentsAsync() { return Task.FromResult(false); }
        public Task<FeedbackSavedState> GetSavedStateAsync(FeedbackTarget target) { return Task.FromResult(FeedbackSavedState.Empty()); }
        /// <summary>
        /// The true inside the task is never seen by callers, because the return type is a plain
        /// Task.
        /// </summary>
        public Task SaveStateAsync(FeedbackTarget target, FeedbackSavedState state) { return Task.FromResult(true); }
    }
}
