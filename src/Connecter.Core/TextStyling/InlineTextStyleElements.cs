/*
 * Attribute names and values for inline text styling, plus the char that separates an attribute's
 * name from its value.
 */
namespace Connecter.TextStyling
{
    public static class InlineTextStyleElements
    {
        public static class Attributes
        {
            public const string FontSize = "font-size";
            public const string FontWeight = "font-weight";
            public const string FontFamily = "font-family";
            public const string FontStyle = "font-style";
            public const string FontColor = "font-color";
        }

        public static class Values
        {
            public const string Normal = "normal";
            public const string Bold = "bold";
            public const string Italic = "italic";
        }

        /// <summary>
        /// For example, Attributes.FontWeight, this separator and Values.Bold together give
        /// "font-weight:bold".
        /// </summary>
        public const char AttributesNameValueSeparator = ':';
    }
}
