/*
 * A feedback tool: whether it is open, whether it is main or additional, and its priority. It
 * raises open and close events, reports which formats and states it supports, and opens either for
 * a target or for a state.
 */
using Connecter.IO;
using System.Threading.Tasks;

namespace Connecter.Components.Feedback
{
    public interface IFeedbackTool
    {
        bool IsToolOpened
        {
            get;
        }

        FeedbackToolType Type
        {
            get;
        }

        RelativePriority Priority
        {
            get;
        }

        event System.EventHandler ToolOpened;

        event System.EventHandler ToolClosed;

        bool Supports(FileExtension format);

        bool Supports(FeedbackState feedbackState);

        Task OpenAsync(FeedbackTarget target);

        Task OpenAsync(FeedbackState feedbackState);
    }
}
