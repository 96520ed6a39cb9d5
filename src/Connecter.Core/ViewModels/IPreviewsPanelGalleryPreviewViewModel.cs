/*
 * Mouse-down and key-down handlers for a gallery preview in the previews panel.
 */
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IPreviewsPanelGalleryPreviewViewModel
    {
        bool OnMouseDown([NotNull] MouseButtonEventArgs e);
        bool OnKeyDown([NotNull] KeyEventArgs e);
    }
}
