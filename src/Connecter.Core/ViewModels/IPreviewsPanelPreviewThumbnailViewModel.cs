/*
 * Exposes a bitmap thumbnail that a previews panel item can show.
 */
using System.Windows.Media.Imaging;

namespace Connecter.ViewModels
{
    public interface IPreviewsPanelPreviewThumbnailViewModel
    {
        BitmapSource PreviewThumbnail { get; }
    }
}
