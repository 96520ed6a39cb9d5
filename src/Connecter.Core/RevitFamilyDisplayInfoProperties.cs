/*
 * Human-readable property names shown for a Revit family: host, version, category and number of
 * types.
 */
namespace Connecter
{
    public static class RevitFamilyDisplayInfoProperties
    {
        public const string Host = "Host";
        public const string RevitVersion = "Revit version";
        public const string RevitCategory = "Revit category";
        public const string NumberOfTypes = "Number of types";
    }
}
