/*
 * Bundles the item and the feedback context to remove from it; both are set once by the
 * constructor through private setters.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Feedback
{
    internal class RemoveFeedbackContextFromItemActionParams
    {
        public BaseItem Item { get; private set; }
        public IFeedbackContext Context { get; private set; }

        public RemoveFeedbackContextFromItemActionParams(BaseItem item, IFeedbackContext context)
        {
            Item = item;
            Context = context;
        }
    }
}
