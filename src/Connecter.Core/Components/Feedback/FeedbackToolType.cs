/*
 * Feedback tool kind: main (0) or additional (1).
 */
namespace Connecter.Components.Feedback
{
    public enum FeedbackToolType
    {
        Main = 0,
        Additional = 1
    }
}
