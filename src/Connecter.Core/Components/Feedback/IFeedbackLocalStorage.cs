/*
 * Saves and loads feedback state for each target, and tells whether any draft comments are saved.
 */
using System.Threading.Tasks;

namespace Connecter.Components.Feedback
{
    public interface IFeedbackLocalStorage
    {
        Task<bool> HasSavedDraftCommentsAsync();

        Task<FeedbackSavedState> GetSavedStateAsync(FeedbackTarget target);

        Task SaveStateAsync(FeedbackTarget target, FeedbackSavedState state);
    }
}
