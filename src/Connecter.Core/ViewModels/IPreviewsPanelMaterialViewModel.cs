/*
 * A material in the previews panel, with drag data, a thumbnail and a key-down handler.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IPreviewsPanelMaterialViewModel
    {
        DataObject DragData { get; }
        BitmapSource PreviewThumbnail { get; }
        bool OnKeyDown([NotNull] KeyEventArgs e);
    }
}
