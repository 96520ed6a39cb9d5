/*
 * Key and mouse-down handling for the whole repositories tree.
 */
using System.Windows.Input;

namespace Connecter.ViewModels
{
    public interface IRepositoriesTreeViewModel
    {
        void OnKeyPressed(KeyEventArgs e);
        void OnMouseDown(MouseButtonEventArgs e);
    }
}
