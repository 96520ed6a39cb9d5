/*
 * Defines five fixed category key strings as static read-only fields, so callers share one
 * spelling for each category name.
 */
namespace Connecter.Model
{
    public static class ItemPropertiesCategories
    {
        public static readonly string GeneralItemProperties = "General";
		public static readonly string ExternalFiles = "ExternalFiles";
		public static readonly string ModelItemProperties = "Model";
        public static readonly string ImageItemProperties = "Image";
        public static readonly string CustomItemProperties = "Custom";
    }
}
