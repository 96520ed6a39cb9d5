/*
 * Runs the base double-click handling first, then calls ExpandCollapseRow2 each time the splitter
 * is double-clicked.
 */
using System.Windows.Input;

namespace Connecter.Controls
{
  /// <summary>
  /// Сплитер, поддерживающий нажатия.
  /// </summary>
  public class ClickableGridSplitter : CollapsableGridSplitterBase
  {
    protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
    {
      base.OnMouseDoubleClick(e);
      ExpandCollapseRow2();
    }
  }
}
