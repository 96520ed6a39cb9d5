/*
 * Key-down handling for the previews panel materials tab.
 */
using System.Windows.Input;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IPreviewsPanelMaterialsTabViewModel
    {
        bool OnKeyDown([NotNull] KeyEventArgs e);
    }
}
