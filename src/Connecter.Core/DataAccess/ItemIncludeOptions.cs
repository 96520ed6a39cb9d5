/*
 * Option for the tag provider's GetAll overload: IncludeItems or SkipItems.
 */
namespace Connecter.DataAccess
{
    public enum ItemIncludeOptions
    {
        IncludeItems,
        SkipItems
    }
}
