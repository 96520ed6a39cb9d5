using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.Interactivity;
using Connecter.ViewModels;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Views
{
  // Interaction logic for GalleryView.xaml
  public partial class GalleryView : UserControl
  {
    #region Fields

    // The BalancedWrapPanel is not really exposed via the object UI, so we have to work a little
    // to get the reference we are after but keep things MVVM safe. Since this is specific to THIS
    // ItemsControl from the VM perspective then I will make it OO.
    private BalancedWrapPanel mPanel;

    // Handle to the listbox
    private GalleryListBox mListBox;

    // Scrollview hookin
    private ScrollViewer mScrollViewer;

    // The menu of the gallery where no tile is
    private readonly GalleryViewContextMenu mContextMenu = new GalleryViewContextMenu();

    #endregion

    #region Constructors

    /// <summary>
    /// Event handlers are subscribed only if DataContext already holds an IGalleryViewModel right
    /// after InitializeComponent. A DataContext set later gets no subscriptions, and mListBox stays
    /// unset.
    /// </summary>
    public GalleryView()
    {
      // Required to initialize variables
      InitializeComponent();

      // Get the DataContext
      IGalleryViewModel viewModel = DataContext as IGalleryViewModel;

      // Subscribe to notifications from the Gallery to make certain things happen on the View
      if(viewModel != null)
      {
        mListBox = FindName("itemsListBox") as GalleryListBox;

        // The list box selection goes into the view model's SelectedItems (and from there into the
        // items selection the items commands act on)
        new ListBoxMultiSelectBehaviorForGalleryItemViewModel { SelectedItems = viewModel.SelectedItems }.Attach(mListBox);

        // Assign event handler that select all items
        viewModel.SelectAllItemsRequest.Raised += delegate
        {
          // Only allow this if this event was not raised by the Items Details panel
          if(!UIState.Instance.IsManageExternalFilesWindowVisible)
          {
            // Select-all is ignored while UIState reports the manage-external-files window as
            // visible.
            mListBox.SelectAll();
          }
        };
        // Last scrolls so the target ends at the bottom row. Any other RowPosition scrolls it to
        // the top row.
        viewModel.EnsureItemIsVisibleRequest.Raised += (o, e) =>
                                   {
                                     EnsureItemIsVisibleRequest request = e.Value;

                                     // Should be place at bottom, otherwise, place on top
                                     if(request.RowPosition == GalleryItemRowPosition.Last)
                                     {
                                       EnsureListBoxSelectedItemIsVisible_PlaceAtBottomIfNotVisible(request.Target);
                                     }
                                     else
                                     {
                                       EnsureListBoxSelectedItemIsVisible_PlaceOnTopIfNotVisible(request.Target);
                                     }
                                   };

        // Focus item handler
        viewModel.FocusItemRequest.Raised += delegate(object o, SingleValueEventArgs<IGalleryItemViewModel> e)
                                             {
                                               // A scroll just asked for realises the tile's
                                               // container only in a layout pass, so one is run
                                               // first. ContainerFromItem returns null when no
                                               // container has been generated for the item, so
                                               // nothing is focused then.
                                               mListBox.UpdateLayout();
                                               ListBoxItem listBoxItem = mListBox.ItemContainerGenerator.ContainerFromItem(e.Value) as ListBoxItem;

                                               // Only check we can find item. The keyboard is
                                               // taken only while the gallery's window is active:
                                               // keyboard focus would activate it and take the keys
                                               // from a viewer stepping through the gallery (the
                                               // Lightbox). Otherwise the tile becomes the focused
                                               // element of its scope and gets the keyboard when
                                               // the window is active again.
                                               if(listBoxItem != null)
                                               {
                                                 if(Window.GetWindow(mListBox)?.IsActive == true)
                                                 {
                                                   listBoxItem.Focus();
                                                   Keyboard.Focus(listBoxItem);
                                                 }
                                                 else
                                                 {
                                                   FocusManager.SetFocusedElement(FocusManager.GetFocusScope(listBoxItem), listBoxItem);
                                                 }
                                               }
                                             };

        // Figure out if can show tooltip
        viewModel.CanShowTooltip.Raised += delegate(object o, SingleValueEventArgs<CanShowTooltipRequest> e)
                                           {
                                             try
                                             {
                                               // Exceptions are logged and CanShow is left as it
                                               // was.
                                               ListBoxItem listBoxItem = mListBox.ItemContainerGenerator.ContainerFromItem(e.Value.ViewModel) as ListBoxItem;

                                               if(listBoxItem != null)
                                               {
                                                 // Find window
                                                 System.Windows.Point windowPoint = mListBox.PointToScreen(new System.Windows.Point());

                                                 // Find point
                                                 System.Windows.Point point = listBoxItem.PointToScreen(new System.Windows.Point());

                                                 // Calculate the actual point of the "time display" item
                                                 System.Windows.Point listBoxItemPoint = new System.Windows.Point(Math.Abs(point.X - windowPoint.X) + listBoxItem.ActualWidth,
                                                                                                                  Math.Abs(point.Y - windowPoint.Y) + listBoxItem.ActualHeight);

                                                 // Determine if we can display stuff too!
                                                 e.Value.CanShow = Math.Abs(mListBox.ActualWidth - listBoxItemPoint.X) > 320d && Math.Abs(mListBox.ActualHeight - listBoxItemPoint.Y) > 40d;
                                               }
                                             }
                                             catch(Exception ex)
                                             {
                                               Log.Error(ex, "Error while trying to calculate tooltip position");
                                             }
                                           };
      }

      // Get scrollviewer object
      mScrollViewer = ExtensionMethods.FindChildByType<ScrollViewer>(itemsListBox);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Reads DataContext on every call, so a DataContext set after construction is still seen here.
    /// </summary>
    private IGalleryViewModel GetViewModel()
    {
      // Return view model
      return DataContext as IGalleryViewModel;
    }

    /// <summary>
    /// Returns false only before the panel has loaded. Otherwise returns true, whether it scrolled
    /// or not.
    /// </summary>
    private bool EnsureListBoxSelectedItemIsVisible_PlaceOnTopIfNotVisible(object targetItem)
    {
      // If something is not done in order, do nothing
      if(mPanel == null)
      {
        return false;
      }

      // Get item proportions
      double itemProportions = mPanel.ItemProportions;

      // Calculate total height offset
      double offset;
      double spacing = DoubleUtil.IsNaN(mPanel.VerticalSpacing) ? mPanel.HorizontalSpacing : mPanel.VerticalSpacing;

      // Null items use the default ItemHeightOffset meanwhile items with proportions use the item proportions
      if(DoubleUtil.IsNaN(itemProportions) == false)
      {
        // Row pitch, for example ItemWidth 100, proportions 0.75 and spacing 10 give Round(75) +
        // 10 = 85.
        offset = Math.Round(mPanel.ItemWidth * itemProportions) + spacing;
      }
      else
      {
        offset = mPanel.ItemWidth + mPanel.ItemHeightOffset + spacing;
      }

      // Calculate height of not visible first row
      double notVisibleFirstRow = (1 - (mScrollViewer.VerticalOffset / offset - Math.Truncate(mScrollViewer.VerticalOffset / offset))) * offset;

      // it is possible the resulting value is 1.0E0, make sure to handle this case properly
      if(DoubleUtil.AreClose(notVisibleFirstRow, offset))
      {
        // At an exact row boundary the fraction is 0 and the formula gives a full row, which means
        // nothing is cut.
        notVisibleFirstRow = 0d;
      }

      // Calculate visible range
      double visibleRange = mListBox.ActualHeight;

      // First items is when the number of items that are supposedly visible due to scrolling is added
      int firstIndex = (int)Math.Ceiling(mScrollViewer.VerticalOffset / offset) * mPanel.Columns;

      // Last item is this calculation
      int lastIndex = (int)(Math.Floor((visibleRange - notVisibleFirstRow) / offset) * mPanel.Columns) + firstIndex - 1;

      // Find out target item index. If null, use the selected item on the gallery
      int targetItemIndex = targetItem == null ? itemsListBox.Items.IndexOf(itemsListBox.SelectedItem) : itemsListBox.Items.IndexOf(targetItem);

      // Remain hidden if current selected item is already visible by the user
      if(firstIndex <= targetItemIndex && targetItemIndex <= lastIndex)
      {
        return true;
      }

      // Find out row number of desired (selected) item
      int slapRowNumberZero = (int)Math.Ceiling((double)(targetItemIndex / mPanel.Columns));

      // Find out the resulting row point
      double resultPoint = slapRowNumberZero * offset;

      mScrollViewer.ScrollToVerticalOffset(resultPoint);
      return true;
    }

    /// <summary>
    /// Scrolls so the target's row becomes the last visible row. Returns false only before the
    /// panel has loaded.
    /// </summary>
    private bool EnsureListBoxSelectedItemIsVisible_PlaceAtBottomIfNotVisible(object targetItem)
    {
      // If something is not done in order, do nothing
      if(mPanel == null)
      {
        return false;
      }

      // Get item proportions
      double itemProportions = mPanel.ItemProportions;

      // Get spacing
      double spacing = DoubleUtil.IsNaN(mPanel.VerticalSpacing) ? mPanel.HorizontalSpacing : mPanel.VerticalSpacing;

      // Calculate total height offset
      double offset;

      // Null items use the default ItemHeightOffset meanwhile items with proportions use the item proportions
      if(DoubleUtil.IsNaN(itemProportions) == false)
      {
        offset = Math.Round(mPanel.ItemWidth * itemProportions) + spacing;
      }
      else
      {
        offset = mPanel.ItemWidth + mPanel.ItemHeightOffset + spacing;
      }

      // Calculate height of not visible first row
      double notVisibleFirstRow = (1 - (mScrollViewer.VerticalOffset / offset - Math.Truncate(mScrollViewer.VerticalOffset / offset))) * offset;

      // it is possible the resulting value is 1.0E0, make sure to handle this case properly
      if(DoubleUtil.AreClose(notVisibleFirstRow, offset))
      {
        notVisibleFirstRow = 0d;
      }

      // Find out target item index. If null, use the selected item on the gallery
      int targetItemIndex = targetItem == null ? itemsListBox.Items.IndexOf(itemsListBox.SelectedItem) : itemsListBox.Items.IndexOf(targetItem);

      // First item is the first item in the row displayed
      int firstIndex = (int)Math.Floor(mScrollViewer.VerticalOffset / offset) * mPanel.Columns;

      // Calculate number of visible rows
      int viewRowCount = (int)Math.Ceiling(mListBox.ActualHeight / offset);

      int rowNumberSelectedItem = (int)Math.Ceiling((double)(targetItemIndex / mPanel.Columns));
      int beginningRow = (int)Math.Ceiling((double)(firstIndex / mPanel.Columns));
      // With VerticalOffset 200, beginningRow is 2 and endingRow is 6.
      int endingRow = beginningRow + viewRowCount - 1;

      if(rowNumberSelectedItem >= beginningRow && rowNumberSelectedItem <= endingRow)
      {
        return true;
      }

      // Now, how many rows we should skip is the difference between the endingRow and the redered
      // point in the list, fewer when the target lies above the visible rows
      int skipRows = beginningRow + (rowNumberSelectedItem - endingRow);

      // Result point is
      double resultPoint = skipRows * offset;

      // To assure the view is not blanked, add the vertical offset to just before or after the point
      double delta = viewRowCount * offset;
      // The rows counted exceed the viewport by 5 * 85 - 400 = 25. Scrolling to 365 puts row 8
      // (680 to 765) at the bottom edge.
      double offsetDelta = Math.Abs(delta - mListBox.ActualHeight);
      mScrollViewer.ScrollToVerticalOffset(resultPoint + offsetDelta);
      return true;
    }

    #endregion

    #region Delegated Event Handlers

    /// <summary>
    /// mPanel is null until this runs, so both visibility helpers return false before it.
    /// </summary>
    private void OnBalancedWrapPanelLoadedEventHandler(object sender, System.Windows.RoutedEventArgs e)
    {
      // Get a handle to the balanced panel
      mPanel = (BalancedWrapPanel)sender;

      // Set the mPanel object to the list box
      mListBox.ListBoxPanel = mPanel;
    }

    /// <summary>
    /// Ctrl+wheel zooms the thumbnails. Without Ctrl the event is left alone, so the list scrolls
    /// as usual.
    /// </summary>
    private void OnItemsListBoxPreviewMouseWheelEventHandler(object sender, MouseWheelEventArgs e)
    {
      // This handler only allows zooming in and out if CTRL key is pressed
      bool isControlPressed = (Keyboard.Modifiers & ModifierKeys.Control) > 0;

      if(isControlPressed)
      {
        // Get the VM
        IGalleryViewModel viewModel = GetViewModel();

        if(viewModel != null)
        {
          // Update size based on mouse wheel change
          double newThumbWidth = viewModel.ThumbWidth + (e.Delta / 22d);

          // Check new width against min-max
          if(newThumbWidth < viewModel.MinThumbWidth)
          {
            viewModel.ThumbWidth = viewModel.MinThumbWidth;
          }
          else if(newThumbWidth > viewModel.MaxThumbWidth)
          {
            viewModel.ThumbWidth = viewModel.MaxThumbWidth;
          }
          else
          {
            viewModel.ThumbWidth = newThumbWidth;
          }
        }

        // Mark event as handled to avoid scrolling while CTRL key is pressed
        e.Handled = true;
      }
    }

    /// <summary>
    /// Text the view model does not handle is swallowed, so the list box's own typed-text search
    /// never runs.
    /// </summary>
    private void OnItemsListBoxPreviewTextInputEventHandler(object sender, TextCompositionEventArgs e)
    {
      // Ignore empty input
      if(String.IsNullOrEmpty(e.Text))
      {
        return;
      }

      // Get the VM
      IGalleryViewModel viewModel = GetViewModel();

      // Call and get result
      KeyboardSelectionResult result = KeyboardSelectionResult.NotHandled;

      if(viewModel != null)
      {
        result = viewModel.OnTextInput(e);
      }

      // Break if no results
      if(result == KeyboardSelectionResult.NotHandled)
      {
        e.Handled = true;
        return;
      }

      // Call auxiliary helper
      e.Handled = EnsureListBoxSelectedItemIsVisible_PlaceOnTopIfNotVisible(null);
    }

    // The arrows without modifiers move the selection tile by tile and row by row through the
    // view model, which scrolls the tile into view: the list box's own arrow handling only
    // reaches the tiles the panel has realised, and the panel's LineDown/LineUp and MakeVisible
    // never scroll. Shift and Ctrl arrows, and arrows with no selection, keep the list box's
    // handling.
    private void OnItemsListBoxPreviewKeyDownEventHandler(object sender, KeyEventArgs e)
    {
      IGalleryViewModel viewModel = GetViewModel();
      if(viewModel == null || mPanel == null || e.KeyboardDevice.Modifiers != ModifierKeys.None)
      {
        return;
      }

      int step = e.Key == Key.Right ? 1 : e.Key == Key.Left ? -1 : e.Key == Key.Down ? mPanel.Columns : e.Key == Key.Up ? -mPanel.Columns : 0;
      IGalleryItemViewModel lastSelected = viewModel.SelectedItems.LastOrDefault(i => i.IsLastSelected) ?? viewModel.SelectedItems.LastOrDefault();
      int index = mListBox.Items.IndexOf(lastSelected) + step;
      if(step != 0 && lastSelected != null && index >= 0 && index < mListBox.Items.Count)
      {
        IGalleryItemViewModel target = (IGalleryItemViewModel)mListBox.Items[index];
        e.Handled = step > 0 ? viewModel.MoveSelectionForwardTo(target) : viewModel.MoveSelectionBackwardTo(target);

        // A Shift+arrow that follows selects from the moved-to tile, not from the last click
        if(e.Handled)
        {
          mListBox.SetAnchorItem(target);
        }
      }
    }

    private void OnItemsListBoxKeyDownEventHandler(object sender, KeyEventArgs e)
    {
      // Safe cast the Gallery View
      IGalleryViewModel viewModel = GetViewModel();

      // Cannot continue if object is not available
      if(viewModel != null)
      {
        e.Handled = viewModel.OnKeyDown(e);

        if(!e.Handled)
        {
          // Space is consumed even when the view model ignores it, so the list box's default Space
          // handling does not apply.
          if(e.Key == Key.Space)
          {
            e.Handled = true;
          }
        }
      }
    }

    // A tile has the focus: its keys go to its view model first (Return opens a stack, the items
    // commands' shortcuts run on it and the selection)
    private void OnListBoxItemKeyDownEventHandler(object sender, KeyEventArgs e)
    {
      IGalleryItemViewModel itemViewModel = ((ListBoxItem)sender).DataContext as IGalleryItemViewModel;

      if(itemViewModel != null && itemViewModel.OnKeyDown(e))
      {
        e.Handled = true;
      }
    }

    private void OnListBoxItemKeyUpEventHandler(object sender, KeyEventArgs e)
    {
      IGalleryItemViewModel itemViewModel = ((ListBoxItem)sender).DataContext as IGalleryItemViewModel;

      if(itemViewModel != null && itemViewModel.OnKeyUp(e))
      {
        e.Handled = true;
      }
    }

    // Event handler that makes the mouse left button down focus the listbox
    private void OnItemsListBoxMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
    {
      // Only focus if not focused
      if(mListBox.IsFocused == false)
      {
        mListBox.Focus();
      }
    }

    // A right-click where no tile is (a tile opens the items context menu) opens the gallery's
    // menu: open the folder in Explorer, copy its path, paste files
    private void OnItemsListBoxMouseRightButtonUpEventHandler(object sender, MouseButtonEventArgs e)
    {
      if(ItemsControl.ContainerFromElement(itemsListBox, (System.Windows.DependencyObject)e.OriginalSource) == null)
      {
        mContextMenu.PlacementTarget = itemsListBox;
        mContextMenu.IsOpen = true;
        e.Handled = true;
      }
    }

    #endregion
  }
}
