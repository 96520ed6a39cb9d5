/*
 * Fixed defaults and limits for the tile image viewer: a 2×2 starting grid, rows and columns
 * bounded to 1–20, and a cyan grid line of width 2.
 */
using System.Windows.Media;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.TileViewer
{
  static class TileImageViewerDefaultSettings
  {
    public const int RowsCount = 2;
    public const int ColumnsCount = 2;
    public const int MinRowsCount = 1;
    public const int MinColumnsCount = 1;
    public const int MaxRowsCount = 20;
    public const int MaxColumnsCount = 20;
    public const int LineWidth = 2;
    public const bool ShowTileIndicator = true;
    public const bool LockRowsAndColumnsCount = true;
    /// <summary>
    /// Declared static readonly because Color is a struct, which C# cannot declare const.
    /// </summary>
    public static readonly Color LineColor = Colors.Cyan;
  }
}
