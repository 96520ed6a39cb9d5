/*
 * String constants whose values equal their own member names through nameof, so renaming a member
 * also changes the string it yields.
 */
namespace Connecter.Model
{
    public static class DynamicFilterPluginEntryProperties
    {
        public const string IsValid = nameof(IsValid);
        public const string IsActive = nameof(IsActive);
        public const string IconData = nameof(IconData);
        public const string ItemsCount = nameof(ItemsCount);
        public const string DisplayName = nameof(DisplayName);
        public const string OrderingPriority = nameof(OrderingPriority);
    }
}
