/*
 * Holds metadata attribute names for width, height and duration.
 */
namespace Connecter.Model
{
    public static class MetadataAttributeNames
    {
        public const string Width = "Width";
        public const string Height = "Height";
        public const string Duration = "Duration";
    }
}
