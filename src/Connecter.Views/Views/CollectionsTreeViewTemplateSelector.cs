/*
 * Picks one of two externally assigned styles for each tree item by checking the item's runtime
 * type name for "group". A style that was never assigned comes back as null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Template selector for the treeview of the CollectionsExplorator
    /// </summary>
    class CollectionsTreeViewTemplateSelector : StyleSelector
    {
        #region Properties

        public Style GroupStyle
        {
            get;
            set;
        }

        public Style CollectionStyle
        {
            get;
            set;
        }

        #endregion

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Only the type name is tested, not the item's contents. For example, an item of a
            // type named CollectionGroup gets GroupStyle.
            if (item.GetType().Name.Contains("group", true))
            {
                return GroupStyle;
            }
            else
            {
                return CollectionStyle;
            }
        }




    }
}
