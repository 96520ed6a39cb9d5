/*
 * Tells whether items were added to or removed from a stack.
 */
namespace Connecter.Model
{
    public enum ItemsStackChangeAction
    {
        ItemsAdded,
        ItemsRemoved
    }
}
