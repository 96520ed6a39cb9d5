/*
 * Text IDs of the five file rating background colors; unlike the constant names, each value ends
 * in Color, e.g. RedFileRatingBackground is "RedFileRatingBackgroundColor".
 */
namespace Connecter
{
    public static class ColorIDs
    {
        public const string RedFileRatingBackground = "RedFileRatingBackgroundColor";
        public const string GreenFileRatingBackground = "GreenFileRatingBackgroundColor";
        public const string BlueFileRatingBackground = "BlueFileRatingBackgroundColor";
        public const string PurpleFileRatingBackground = "PurpleFileRatingBackgroundColor";
        public const string YellowFileRatingBackground = "YellowFileRatingBackgroundColor";
    }
}
