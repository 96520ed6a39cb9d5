/*
 * Whether a selection holder selects items or only marks them.
 */
using Connecter.Model;

namespace Connecter.ViewModels
{
    public enum SelectionHolderSelectionMode
    {
        Select,
        MarkOnly
    }
}
