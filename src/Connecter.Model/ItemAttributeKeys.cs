/*
 * Integer keys identifying which flag an item attribute sets.
 */
namespace Connecter.Model
{
    public static class ItemAttributeKeys
    {
        public static readonly int Hidden = 1;
        public static readonly int Starred = 2;
    }
}
