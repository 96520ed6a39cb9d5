/*
 * Key handling for the tags tree, and clearing its tag selection.
 */
using System.Windows.Input;

namespace Connecter.ViewModels
{
    public interface ITagsTreeViewModel
    {
        void OnKeyPressed(KeyEventArgs e);
        void DeselectAllTags();
    }
}
