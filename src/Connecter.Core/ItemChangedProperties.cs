/*
 * Property-name strings for item changes: FullPath and Description.
 */
namespace Connecter
{
    public static class ItemChangedProperties
    {
        public const string FullPath = "FullPath";
        public const string Description = "Description";
    }
}
