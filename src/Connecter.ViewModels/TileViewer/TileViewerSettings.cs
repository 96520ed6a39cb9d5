/*
 * Mutable tile viewer display options whose constructor applies the defaults; CreateDefault just
 * returns a new instance.
 */
using System.Windows.Media;

namespace Connecter.ViewModels.TileViewer
{
  class TileViewerSettings
  {
    public static TileViewerSettings CreateDefault()
    {
      return new TileViewerSettings();
    }

    public TileViewerSettings()
    {
      LineColor = TileImageViewerDefaultSettings.LineColor;
      // These literals match the defaults but do not read them, so changing the default constants
      // will not affect these values.
      ShowTileIndicator = true;
      LockRowsAndColumnsCount = true;
    }

    public Color LineColor
    {
      get;
      set;
    }

    public bool ShowTileIndicator
    {
      get;
      set;
    }

    public bool LockRowsAndColumnsCount
    {
      get;
      set;
    }
  }
}
