/*
 * Key handling, with modifier keys, for creating a new tag.
 */
using System.Windows.Input;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    public interface ICreateNewTagViewModel
    {
        void OnKeyDown(Key key, ModifierKeys activeModifiers);
    }
}
