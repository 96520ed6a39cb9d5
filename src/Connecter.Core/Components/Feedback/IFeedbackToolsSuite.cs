/*
 * Holds the registered feedback tools, opens feedback for a target, and switches tools for a given
 * feedback state, either in general or to an additional tool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Components.Feedback
{
    public interface IFeedbackToolsSuite
    {
        bool IsAvailable { get; }

        IReadOnlyList<IFeedbackTool> Tools { get; }

        Task OpenFeedbackAsync(FeedbackTarget target);
        
        void RegisterTool(IFeedbackTool tool);
        
        bool SwitchTool(FeedbackState feedbackState);
        
        bool SwitchToAdditionalTool(FeedbackState feedbackState);
    }
}
