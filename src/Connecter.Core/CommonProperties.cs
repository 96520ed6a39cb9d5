/*
 * Property names as text, for code that must name a property as a string. Each value is spelled
 * exactly as its constant, so changing a value changes the text that every user of the constant
 * compares against.
 */
namespace Connecter
{
    public static class CommonProperties
    {
        public const string Name = "Name";
        public const string Status = "Status";
        public const string Timestamp = "Timestamp";
        public const string IsActive = "IsActive";
        public const string IsVisible = "IsVisible";
        public const string IsLoading = "IsLoading";
        public const string IsSelected = "IsSelected";
        public const string IsHovered = "IsHovered";
        public const string IsEditable = "IsEditable";
        public const string IsMouseOver = "IsMouseOver";
        public const string PublishingStatus = "PublishingStatus";
        public const string RecentActivityTimestamp = "RecentActivityTimestamp";
    }
}
