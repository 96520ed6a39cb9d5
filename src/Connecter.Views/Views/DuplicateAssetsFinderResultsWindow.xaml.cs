/*
 * Code-behind for the duplicate assets results window, a chromeless window that supplies its own
 * dragging, resizing and closing. Its main job is keeping each row view model's IsSelected flag in
 * step with the data grid's selection: selection changes clear removed rows and mark selected
 * ones, while clicks on empty areas and keyboard navigation clear every flag through
 * DeselectAllItems. It also tells row view models when their row loads and when the pointer is
 * over the file name. The view model given to the constructor becomes the DataContext and is
 * disposed when the window closes.
 */
using Connecter.ViewModels;
using Connecter.ViewModels.DuplicateAssetsFinder;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Connecter.Views
{
	#region Class: DuplicateAssetsFinderResultsWindow

	/// <summary>
	///		Interaction logic for DuplicateAssetsFinderResultsWindow.xaml.
	/// </summary>
	public partial class DuplicateAssetsFinderResultsWindow : Connecter.Controls.ChromelessWindow
	{
		#region Constructor / Destructor

		public DuplicateAssetsFinderResultsWindow(IDuplicateAssetsFinderResultsViewModel viewModel)
		{
			DataContext = viewModel;
			// Routes ApplicationCommands.Close raised anywhere inside the window to the window's
			// own Close.
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseCommandExecute));
			InitializeComponent();
		}

		#endregion Constructor / Destructor

		#region Base Class Overrides

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			// Only a view model deriving from BaseViewModel is disposed; any other DataContext is
			// left alone.
			if ((DataContext as BaseViewModel) != null) {
				(DataContext as BaseViewModel).Dispose();
			}
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			string originalSourceElementName = ((FrameworkElement)e.OriginalSource).Name;

			// Only a click whose original source is the element named wholewindow clears the
			// selection; clicks on anything else in the window keep it.
			if (String.Equals(originalSourceElementName, "wholewindow")) {
				DeselectAllItems();
			}
		}

		#endregion Base Class Overrides

		#region Private Methods

		private void DeselectAllItems()
		{
			// MainDataGrid is the named element from the XAML and stays null until
			// InitializeComponent has run.
			if (MainDataGrid == null) {
				return;
			}

			// Clearing SelectedItems raises SelectionChanged, which resets the removed rows; the
			// loop then also resets flags on rows that were never in the grid's selection.
			MainDataGrid.SelectedItems.Clear();

			foreach (IDuplicateAssetsFinderResultsGroupResultViewModel duplicateGroupResult in MainDataGrid.Items) {
				duplicateGroupResult.IsSelected = false;
			}
		}

		/// <summary>
		/// Marks every row still in the grid's selection, so flags cleared elsewhere come back for
		/// rows the grid keeps selected.
		/// </summary>
		private void ForceSelectSelectedItems(DataGrid dataGrid)
		{
			if(dataGrid == null) {
				return;
			}

			foreach (IDuplicateAssetsFinderResultsGroupResultViewModel duplicateGroupResult in dataGrid.SelectedItems) {
				duplicateGroupResult.IsSelected = true;
			}
		}

		#endregion Private Methods

		#region Event Handling

		private void CloseCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		private void ChromelessWindow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void OnThumbDragDeltaEventHandler(object sender, DragDeltaEventArgs e)
		{
			Thumb resizeThumb = (Thumb)sender;

			// Each resize thumb is told apart by its cursor: SizeWE changes width, SizeNS height,
			// SizeNWSE both, and neither drops below its minimum. For example Width 500, a drag of
			// -200 and MinWidth 400 give 400.
			if (Equals(resizeThumb.Cursor, Cursors.SizeWE) || Equals(resizeThumb.Cursor, Cursors.SizeNWSE)) {
				Width = Math.Max(Width + e.HorizontalChange, MinWidth);
			}

			if (Equals(resizeThumb.Cursor, Cursors.SizeNS) || Equals(resizeThumb.Cursor, Cursors.SizeNWSE)) {
				Height = Math.Max(Height + e.VerticalChange, MinHeight);
			}
		}

		private void OnMainDataGridPreviewKeyDownEventHandler(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Arrows, Page Up/Down, Home, End and Enter clear all row flags first; the event is
			// not marked handled, so the grid still moves its selection and SelectionChanged marks
			// the new rows.
			if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Next || e.Key == Key.Prior || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Return) {
				DeselectAllItems();
				return;
			}
		}

		private void OnMainDataGridPreviewMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
		{
			string originalSourceElementName = ((FrameworkElement)e.OriginalSource).Name;

			// A click inside a button (a result's Preview or Path) keeps the selection too, also on
			// the button's own border, which the names below don't leave alone.
			if (sybelio.Presentation.WPF.VisualTreeUtil.FindParent<ButtonBase>((DependencyObject)e.OriginalSource) != null) {
				return;
			}

			// Clicks on headers, scroll viewers, text, unnamed borders or rectangles, the row
			// border DGR_Border or the element named thmb, and any click with only Control held,
			// keep the current selection; every other click in the grid clears it.
			if (e.OriginalSource is Microsoft.Windows.Themes.DataGridHeaderBorder || e.OriginalSource is ScrollViewer || e.OriginalSource is TextBlock || Keyboard.Modifiers == ModifierKeys.Control ||
				(originalSourceElementName != null && (e.OriginalSource is Border && String.IsNullOrEmpty(originalSourceElementName)) ||
				(e.OriginalSource is System.Windows.Shapes.Rectangle && String.IsNullOrEmpty(originalSourceElementName)) ||
				originalSourceElementName == "DGR_Border" || originalSourceElementName == "thmb")) {
				return;
			}

			DeselectAllItems();
		}

		/// <summary>
		/// A row's thumbnail loads once its view is loaded (the row view model's IsViewLoaded).
		/// </summary>
		private void OnMainDataGridLoadingRowEventHandler(object sender, DataGridRowEventArgs e)
		{
			var duplicateGroupResult = e.Row.Item as IDuplicateAssetsFinderResultsGroupResultViewModel;
			if (duplicateGroupResult != null) {
				duplicateGroupResult.IsViewLoaded = true;
			}
		}

		private void OnMainDataGridSelectionChangedEventHandler(object sender, SelectionChangedEventArgs e)
		{
			// Rows leaving the selection lose their flag first; then every row the grid still
			// holds is re-marked, so rows cleared by DeselectAllItems but still selected in the
			// grid get their flag back.
			if (e.RemovedItems != null && e.RemovedItems.Count > 0) {

				foreach (IDuplicateAssetsFinderResultsGroupResultViewModel duplicateGroupResult in e.RemovedItems) {
					duplicateGroupResult.IsSelected = false;
				}
			}

			ForceSelectSelectedItems((DataGrid)sender);
		}

		/// <summary>
		/// Hovering the file name sets the row's IsMouseOverFileName, which loads its preview.
		/// </summary>
		private void OnFileNameMouseEnterEventHandler(object sender, MouseEventArgs e)
		{
			var row = ((FrameworkElement)sender).DataContext as IDuplicateAssetsFinderResultsGroupResultViewModel;
			if (row != null) {
				row.IsMouseOverFileName = true;
			}
		}

		private void OnFileNameMouseLeaveEventHandler(object sender, MouseEventArgs e)
		{
			// Counterpart of the enter handler; clears IsMouseOverFileName once the pointer leaves
			// the file name.
			var row = ((FrameworkElement)sender).DataContext as IDuplicateAssetsFinderResultsGroupResultViewModel;
			if (row != null) {
				row.IsMouseOverFileName = false;
			}
		}

		#endregion Event Handling
	}

	#endregion Class: DuplicateAssetsFinderResultsWindow
}
