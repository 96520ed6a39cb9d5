/*
 * Compares items by the string value of the property named in PropertyName, delegating to
 * NaturalSortOrder.StrCmpLogicalW and negating the result for a descending SortDirection;
 * DataGridSortBehavior sets its direction and uses it as a ListCollectionView's CustomSort.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows;

namespace Connecter.Views
{
    public class NaturalSortOrderListSorter : DependencyObject, IListSorter, IComparer
    {
        #region Dependency properties

        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register(
            "PropertyName",
            typeof(string),
            typeof(NaturalSortOrderListSorter));

        public string PropertyName
        {
            get
            {
                return (string)base.GetValue(PropertyNameProperty);
            }
            set
            {
                SetValue(PropertyNameProperty, value);
            }
        }

        public ListSortDirection SortDirection
        {
            get;
            set;
        }

        public int Compare(object x, object y)
        {
            int retVal = NaturalSortOrder.StrCmpLogicalW(GetValue(x), GetValue(y));

            if (SortDirection == ListSortDirection.Ascending)
            {
                return retVal;
            }

            // Negating flips the order: a result of -1 for ascending becomes 1 for descending.
            return retVal * -1;
        }

        private string GetValue(object obj)
        {
            // Looked up by reflection on every comparison; the named property must exist on each
            // compared item and hold a string or null.
            return (string)obj.GetType().GetProperty(PropertyName).GetValue(obj);
        }

        #endregion
    }
}
