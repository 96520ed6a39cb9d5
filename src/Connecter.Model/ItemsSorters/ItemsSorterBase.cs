/*
 * Base for item sorters. It holds a display name and an ordering priority, both set by the
 * constructor and only settable inside this class.
 */
namespace Connecter.Model.ItemsSorters
{
    abstract class ItemsSorterBase
    {
        #region Properties

        public string DisplayName { get; private set; }

        public double OrderingPriority { get; private set; }

        #endregion

        #region Init

        protected ItemsSorterBase(string displayName, double orderingPriority)
        {
            DisplayName = displayName;
            OrderingPriority = orderingPriority;
        }

        #endregion
    }
}
