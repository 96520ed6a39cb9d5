/*
 * Two-valued choice, Continue or Cancel, for copy and move file operations.
 */
namespace Connecter.Model.Items.CopyMoveFiles
{
    enum UserAction
    {
        Continue,
        Cancel
    }
}
