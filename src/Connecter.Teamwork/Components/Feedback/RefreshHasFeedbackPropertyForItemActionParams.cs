/*
 * Holds the item whose feedback flag is refreshed; the private setter fixes it at construction.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Feedback
{
    internal class RefreshHasFeedbackPropertyForItemActionParams
    {
        public BaseItem Item { get; private set; }

        public RefreshHasFeedbackPropertyForItemActionParams(BaseItem item)
        {
            Item = item;
        }
    }
}
