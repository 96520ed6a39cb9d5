/*
 * Has no zero member; selects either a full tree update or an update of first-level children only.
 */
namespace Connecter.Model
{
    public enum RepositorySyncOptions
    {
        UpdateTree = 1,
        UpdateFirstLevelChildrenOnly = 2
    }
}
