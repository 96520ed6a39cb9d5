/*
 * Bundles the item, the target feedback context and the comment that
 * AddCommentToItemFeedabckAction reads through its private properties; the setters are private, so
 * the three references are fixed at construction.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Feedback
{
    internal class AddCommentToItemFeedabckActionParams
    {
        #region Public properties

        public Connecter.Model.BusinessObjects.BaseItem Item { get; private set; }
        public IFeedbackContext Context { get; private set; }
        public FeedbackComment Comment { get; private set; }

        #endregion

        #region Constructor

        public AddCommentToItemFeedabckActionParams(Connecter.Model.BusinessObjects.BaseItem item, IFeedbackContext context, FeedbackComment comment)
        {
            Item = item;
            Context = context;
            Comment = comment;
        }

        #endregion
    }
}
