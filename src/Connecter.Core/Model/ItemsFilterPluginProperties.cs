/*
 * Holds property-name keys for items filter plugins: whether a plugin is active or enabled, its
 * item count, display name and ordering priority.
 */
namespace Connecter.Model
{
    public static class ItemsFilterPluginProperties
    {
        public const string IsActive = "IsActive";
        public const string IsEnabled = "IsEnabled";
        public const string ItemsCount = "ItemsCount";
        public const string DisplayName = "DisplayName";
        public const string OrderingPriority = "OrderingPriority";
    }
}
