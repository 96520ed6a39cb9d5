using System.Windows;
using System.Windows.Media.Effects;

namespace Connecter.Controls
{
    /// <summary>
    /// Exposes the main window's adorner layer so overlays can be drawn above its content.
    /// </summary>
    public interface IDCMainWindow
    {
        System.Windows.Documents.AdornerLayer GetAdornerLayer();
    }
}
