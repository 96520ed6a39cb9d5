/*
 * Replaces the DataGrid's built-in sorting with a custom comparer for columns that carry an
 * attached Sorter, toggling the column's direction on each sort request and handing the sorter to
 * the grid's ListCollectionView. Columns without a Sorter keep the default behavior.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Data;
using Connecter.Views;

namespace Connecter.Interactivity
{
    class DataGridSortBehavior : Behavior<DataGrid>
    {
        #region Dependency properties

        public static readonly DependencyProperty SorterProperty = DependencyProperty.RegisterAttached(
            "Sorter",
            typeof(IListSorter),
            typeof(DataGridSortBehavior));

        public static IListSorter GetSorter(DataGridColumn gridColumn)
        {
            return (IListSorter)gridColumn.GetValue(SorterProperty);
        }

        public static void SetSorter(DataGridColumn gridColumn, IListSorter value)
        {
            gridColumn.SetValue(SorterProperty, value);
        }

        #endregion

        #region Protected Properties

        protected DataGrid DataGrid
        {
            get
            {
                return AssociatedObject;
            }
        }

        protected ListCollectionView ListCollectionView
        {
            get
            {
                return DataGrid.ItemsSource as ListCollectionView;
            }
        }

        #endregion

        #region Overrides

        protected override void OnAttached()
        {
            base.OnAttached();
            DataGrid.Sorting += OnDataGridSortingEventHandler;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            DataGrid.Sorting -= OnDataGridSortingEventHandler;
        }

        #endregion

        #region Private eventhandlers

        private void OnDataGridSortingEventHandler(object sender, DataGridSortingEventArgs e)
        {
            IListSorter sorter = GetSorter(e.Column);
            if (sorter == null)
            {
                return;
            }

            // Marking the event handled stops the DataGrid's own sort. ItemsSource must be a
            // ListCollectionView, otherwise ListCollectionView is null below.
            e.Handled = true;

            // None or Descending becomes Ascending and Ascending becomes Descending: the first
            // click on an unsorted column sorts ascending, the second descending.
            ListSortDirection sortDirection = 
                e.Column.SortDirection != ListSortDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;

            e.Column.SortDirection = sortDirection;

            sorter.SortDirection = sortDirection;

            // Assigning CustomSort makes the view order items with the sorter's Compare, which
            // reads the SortDirection set just above.
            ListCollectionView.CustomSort = sorter;
        }

        #endregion

    }
}
