using System.Windows;
using System.Windows.Controls;

namespace Connecter.Controls
{
  /// <summary>
  /// Grid splitter that can collapse the row below it (the grid's second row, counted from the
  /// splitter) and bring it back at the height it had before.
  /// </summary>
  public class CollapsableGridSplitterBase : GridSplitter
  {
    public static readonly DependencyProperty IsRow2CollapsedProperty = DependencyProperty.Register("IsRow2Collapsed", typeof(bool), typeof(CollapsableGridSplitterBase), new PropertyMetadata(false));

    private GridLength mRow2HeightBeforeCollapse = new GridLength(1, GridUnitType.Star);

    public bool IsRow2Collapsed
    {
      get { return (bool)GetValue(IsRow2CollapsedProperty); }
      private set { SetValue(IsRow2CollapsedProperty, value); }
    }

    /// <summary>
    /// Collapses the row after the splitter's row, or restores it when it is collapsed. Does
    /// nothing outside a grid or when the splitter sits in the grid's last row.
    /// </summary>
    protected void ExpandCollapseRow2()
    {
      var grid = Parent as Grid;
      if (grid == null)
      {
        return;
      }

      int rowIndex = Grid.GetRow(this) + 1;
      if (rowIndex >= grid.RowDefinitions.Count)
      {
        return;
      }

      RowDefinition row = grid.RowDefinitions[rowIndex];
      if (IsRow2Collapsed)
      {
        row.Height = mRow2HeightBeforeCollapse;
        IsRow2Collapsed = false;
      }
      else
      {
        mRow2HeightBeforeCollapse = row.Height;
        row.Height = new GridLength(0);
        IsRow2Collapsed = true;
      }
    }
  }
}
