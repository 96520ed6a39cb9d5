/*
 * Tests which property a PropertyChanged notification names by comparing PropertyName with a fixed
 * name in each helper.
 */
using System.ComponentModel;

namespace Connecter
{
    public static class PropertyChangedEventArgsExtensions
    {
        /// <summary>
        /// String equality here is ordinal and case-sensitive, so "name" does not match; a null
        /// PropertyName, commonly raised to mean every property changed, returns false from each
        /// helper.
        /// </summary>
        public static bool HasNameChanged(this PropertyChangedEventArgs e)
        {
            return e.PropertyName == "Name";
        }

        public static bool HasStatusChanged(this PropertyChangedEventArgs e)
        {
            // A null e throws NullReferenceException here, as in every helper, since PropertyName
            // is read directly.
            return e.PropertyName == "Status";
        }

        public static bool HasTimestampChanged(this PropertyChangedEventArgs e)
        {
            return e.PropertyName == "Timestamp";
        }

        public static bool HasPublishingStatusChanged(this PropertyChangedEventArgs e)
        {
            return e.PropertyName == "PublishingStatus";
        }

        public static bool HasRecentActivityTimestampChanged(this PropertyChangedEventArgs e)
        {
            return e.PropertyName == "RecentActivityTimestamp";
        }

        public static bool HasIsEditableChanged(this PropertyChangedEventArgs e)
        {
            return e.PropertyName == "IsEditable";
        }

        public static bool HasIsHoveredChanged(this PropertyChangedEventArgs e)
        {
            return e.PropertyName == "IsHovered";
        }

        public static bool HasIsVisibleChanged(this PropertyChangedEventArgs e)
        {
            return e.PropertyName == "IsVisible";
        }

        public static bool HasIsSelectedChanged(this PropertyChangedEventArgs e)
        {
            return e.PropertyName == "IsSelected";
        }

        public static bool HasIsLoadingChanged(this PropertyChangedEventArgs e)
        {
            return e.PropertyName == "IsLoading";
        }

        public static bool HasIsActiveChanged(this PropertyChangedEventArgs e)
        {
            return e.PropertyName == "IsActive";
        }

        public static bool HasIsMouseOverChanged(this PropertyChangedEventArgs e)
        {
            // IsMouseOver and IsHovered are separate names, so a handler needs the helper that
            // matches the property its source raises.
            return e.PropertyName == "IsMouseOver";
        }
    }
}
