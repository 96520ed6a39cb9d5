/*
 * Selects whether an attribute update also removes the attribute from the subtree.
 */
namespace Connecter.Model
{
    public enum RepositoryAttributeUpdateOptions
    {
        None,
        RemoveAttributeFromSubtree
    }
}
