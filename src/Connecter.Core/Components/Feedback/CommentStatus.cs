/*
 * Review state of a comment; None (0) is the default.
 */
namespace Connecter.Components.Feedback
{
    public enum CommentStatus
    {
        None = 0,
        Open = 1,
        Done = 2,
        Resolved = 3,
        Canceled = 4  
    }
}
