/*
 * Publishing state of a comment: None (the default), Draft or Added.
 */
namespace Connecter.Components.Feedback
{
    public enum CommentPublishingStatus
    {
        None = 0,
        Draft = 1, 
        Added = 2,
    }
}
