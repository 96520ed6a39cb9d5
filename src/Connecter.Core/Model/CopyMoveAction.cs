/*
 * Two-valued choice between copying and moving.
 */
namespace Connecter.Model
{
    public enum CopyMoveAction
    {
        Copy,
        Move
    }
}
