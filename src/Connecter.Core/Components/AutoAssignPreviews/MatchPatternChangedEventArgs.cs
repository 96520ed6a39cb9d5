/*
 * Carries the MatchPatternAction that a match-pattern change reports; it is fixed once
 * constructed.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    public class MatchPatternChangedEventArgs
    {
        public MatchPatternAction        Action { get; private set; }

        public MatchPatternChangedEventArgs(MatchPatternAction action)    
        {
            Action = action;
        }
    }
}
