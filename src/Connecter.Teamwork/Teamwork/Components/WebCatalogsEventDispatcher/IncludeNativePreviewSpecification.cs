using Connecter.Model;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// Logic to determine whether a native preview should be included for an asset of a given item type.
    /// </summary>
    internal static class IncludeNativePreviewSpecification
    {
        /// <summary>
        /// Returns true for every item type, so the argument is currently ignored and native
        /// previews are always included.
        /// </summary>
        public static bool IsSatisfiedBy(ItemType itemType)
        {
            return true;
        }
    }
}
