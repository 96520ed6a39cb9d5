/*
 * Code-behind for the batch rename window. The constructor initializes the window's view model
 * with the assets it was given. The handlers mirror the DataGrid's selection into each row view
 * model's IsSelected flag: a selection change clears the flags of removed rows and re-marks every
 * row still selected, and a click on the window background clears both the grid selection and
 * every flag. Other handlers resize the window from thumbs, drag it, and flag rows as loaded or
 * hovered. They also focus the filename edit box and select all its text when it appears.
 */
using Connecter.ViewModels.BatchRenameAssets;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.Model.BusinessObjects;

namespace Connecter.Views
{
    public partial class BatchRenameAssetsWindow : WindowBase
    {
        private readonly IBatchRenameAssetsViewModel mViewModel;

        public BatchRenameAssetsWindow(IEnumerable<IBaseItem> assets)
        {
            this.InitializeComponent();
            // DataContext is available only after InitializeComponent has loaded the XAML, so this
            // read must follow it, and the Initialize call uses the result.
            this.mViewModel = this.DataContext as IBatchRenameAssetsViewModel;

            this.mViewModel.Initialize(assets);
        }

        private void DeselectAllItems()
        {
            if (this.MainDataGrid == null) return;

            // Deselect all items.
            this.MainDataGrid.SelectedItems.Clear();
            // This loops over Items rather than SelectedItems, so every row's flag is cleared,
            // including rows the grid no longer lists as selected.
            foreach (IBatchRenameAssetsAssetToDisplayViewModel vm in this.MainDataGrid.Items)
            {
                vm.IsSelected = false;
            }
        }

        private void ForceSelectSelectedItems(DataGrid dataGrid)
        {
            if (dataGrid == null) return;

            // Force Select Selected Items.
            foreach (IBatchRenameAssetsAssetToDisplayViewModel vm in dataGrid.SelectedItems)
            {
                vm.IsSelected = true;
            }
        }

        private void ChromelessWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Only a click whose original source is the element named "wholewindow" clears the
            // selection, so clicks on rows or other controls leave it unchanged.
            string originalsource = ((FrameworkElement)e.OriginalSource).Name;
            if (string.Equals(originalsource, "wholewindow"))
            {   // if the click position is on the window background, deselect all items.
                this.DeselectAllItems();
            }
        }

        private void OnThumbDragDeltaEventHandler(object sender, DragDeltaEventArgs e)
        {
            Thumb hitThumb = (Thumb)sender;

            // The thumb's cursor tells which edge was dragged. SizeNWSE matches both checks, so
            // the corner thumb resizes both width and height. Example: Width 500, HorizontalChange
            // -200 and MinWidth 400 give Math.Max(300, 400), which is 400.
            if (Equals(hitThumb.Cursor, System.Windows.Input.Cursors.SizeWE) || Equals(hitThumb.Cursor, System.Windows.Input.Cursors.SizeNWSE))
            {   // Right Edge.
                Width = Math.Max(Width + e.HorizontalChange, MinWidth);
            }

            if (Equals(hitThumb.Cursor, System.Windows.Input.Cursors.SizeNS) || Equals(hitThumb.Cursor, System.Windows.Input.Cursors.SizeNWSE))
            {   // Bottom Edge.
                Height = Math.Max(Height + e.VerticalChange, MinHeight);
            }
        }

        private void OnMainDataGridPreviewKeyDownEventHandler(object sender, KeyEventArgs e)
        {
        }

        private void OnMainDataGridPreviewMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
        }

        private void OnMainDataGridSelectionChangedEventHandler(object sender, SelectionChangedEventArgs e)
        {
            // Removed rows are cleared first and the current selection is re-marked afterwards, so
            // any row still in SelectedItems ends with IsSelected true.
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                // Deselect items.
                foreach (IBatchRenameAssetsAssetToDisplayViewModel vm in e.RemovedItems)
                {
                    vm.IsSelected = false;
                }
            }

            // Force select the selected items.
            this.ForceSelectSelectedItems((DataGrid)sender);
        }

        /// <summary>
        /// A row's thumbnail loads once its view is loaded (the row view model's IsViewLoaded).
        /// </summary>
        private void OnMainDataGridLoadingRowEventHandler(object sender, DataGridRowEventArgs e)
        {
            // The as-cast skips rows whose item is not a row view model, and only matching rows
            // get IsViewLoaded set.
            var vm = e.Row.Item as IBatchRenameAssetsAssetToDisplayViewModel;
            if (vm != null)
            {
                vm.IsViewLoaded = true;
            }
        }

        /// <summary>
        /// Hovering a row's file name sets the row's IsMouseOverFileName, which loads its thumbnail
        /// if it has none yet.
        /// </summary>
        private void OnFileNameCellMouseEnterEventHandler(object sender, MouseEventArgs e)
        {
            // The cell's DataContext is its row view model, so hovering flags that row only, and
            // the leave handler below resets the same flag.
            var row = ((FrameworkElement)sender).DataContext as IBatchRenameAssetsAssetToDisplayViewModel;
            if (row != null)
            {
                row.IsMouseOverFileName = true;
            }
        }

        private void OnFileNameCellMouseLeaveEventHandler(object sender, MouseEventArgs e)
        {
            var row = ((FrameworkElement)sender).DataContext as IBatchRenameAssetsAssetToDisplayViewModel;
            if (row != null)
            {
                row.IsMouseOverFileName = false;
            }
        }

        private void OnEditFileNameTextBoxIsVisibleChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox r = (TextBox)sender;
            if (!r.IsVisible) return;

            // This runs only when the box becomes visible. Focusing it and selecting its whole
            // text lets typing replace the entire name at once.
            r.Focus();
            r.Select(0, r.Text.Length);
        }
    }
}
