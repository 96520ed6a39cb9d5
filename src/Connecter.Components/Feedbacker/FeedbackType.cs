/*
 * Separates crash feedback from issue reports; default(FeedbackType) is Crash.
 */
namespace Connecter.Components.Feedbacker
{
    internal enum FeedbackType
    {
        Crash,
        IssueReport
    }
}
