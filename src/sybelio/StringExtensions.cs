using System;
using System.Text;
using System.Linq;

namespace sybelio
{
    /// <summary>
    /// Extensions for a <see cref="System.String"/> object.
    /// </summary>
    public static class StringExtensions
    {

        /// <summary>
        /// Encodes the string in base64.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns>The encoded string.</returns>
        public static string EncodeInBase64(this string str)
        {
            // Null and empty both give an empty string, so null does not survive a round trip.
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            // The text is encoded as UTF-8 first, e.g. é becomes bytes C3 A9, which encode as
            // w6k=.
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Decodes the string from base64.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns>The decoded string.</returns>
        public static string DecodeFromBase64(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            UTF8Encoding encoder = new UTF8Encoding();
            Decoder utf8Decoder = encoder.GetDecoder();
            // Throws FormatException when the input is not valid Base64.
            byte[] todecodeByte = Convert.FromBase64String(str);
            // The count and the decode run over the same full buffer, so the array is filled
            // exactly. Invalid UTF-8 bytes become U+FFFD, because this UTF8Encoding does not
            // throw.
            int charCount = utf8Decoder.GetCharCount(todecodeByte, 0, todecodeByte.Length);
            char[] decodedChar = new char[charCount];
            utf8Decoder.GetChars(todecodeByte, 0, todecodeByte.Length, decodedChar, 0);

            return new String(decodedChar);
        }

        /// <summary>
        /// Determines whether the string contains only whitespace characters.
        /// </summary>
        /// <param name="str">The string to test.</param>
        /// <returns>True if the string contains only whitespace characters, otherwise false.</returns>
        public static bool IsWhitespaceOnly(this string str)
        {
            // Null gives false here, while IsNullOrWhiteSpace gives true for null. An empty string
            // gives true here.
            if (str == null)
            {
                return false;
            }

            return IsWhitespaceOnlyCore(str);
        }

        /// <summary>
        /// Indicates whether the specified string is null, empty, or consists only of white-space
        /// characters.
        /// </summary>
        /// <param name="str">The a string.</param>
        /// <returns>
        /// True if the string is null or System.String.Empty, or if value consists exclusively
        /// of white-space characters, otherwise false.
        /// </returns>
        public static bool IsNullOrWhiteSpace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }

        private static bool IsWhitespaceOnlyCore(string str)
        {
            var index = 0;
            // char.IsWhiteSpace also accepts tabs, newlines and Unicode space characters.
            while (index < str.Length && char.IsWhiteSpace(str[index]))
            {
                index++;
            }

            return index == str.Length;
        }
    }
}
