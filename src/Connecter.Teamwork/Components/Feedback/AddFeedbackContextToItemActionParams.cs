/*
 * Holds the item and the feedback context that AddFeedbackContextToItemAction reads; both are set
 * once in the constructor, and the context object itself later receives the stored ID and Guid.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Feedback
{
    internal class AddFeedbackContextToItemActionParams
    {
        #region Public properties

        public Connecter.Model.BusinessObjects.BaseItem Item { get; private set; }
        public IFeedbackContext Context { get; private set; }

        #endregion

        #region Constructor

        public AddFeedbackContextToItemActionParams(Connecter.Model.BusinessObjects.BaseItem item, IFeedbackContext context)
        {
            Item = item;
            Context = context;
        }

        #endregion
    }
}
