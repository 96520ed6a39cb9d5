/*
 * Converts match patterns to and from text: an optional "p:IsActive=...;" header followed by one
 * "(Type)" or "(Type|value)" group per entry. Values are encoded so that brackets, separators and
 * ampersands cannot break the grouping. Parsing rebuilds the pattern through Append, so its
 * ordering rules apply again.
 */
using Connecter.IO;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Connecter.Components.AutoAssignPreviews
{
    internal static class MatchPatternSerializer
    {
        public static MatchPattern CreateFromString(string value)
        {
            var result = new MatchPattern();

            string stringForPaarsing = value;
            // Example: in "p:IsActive=False;(Digits)" the ';' is at index 16, giving "False" and
            // leaving "(Digits)". Without the header IsActive stays true, and a header with no ';'
            // makes Substring throw.
            if (value.StartsWith("p:"))
            {
                var paramsEnd = value.IndexOf(';');
                var paramters = value.Substring(0, paramsEnd);
                var isActiveIndex = paramters.IndexOf("=");
                var isActiveStr = paramters.Substring(isActiveIndex + 1);

                result.IsActive = bool.Parse(isActiveStr);
                stringForPaarsing = value.Substring(paramsEnd + 1);
            }
            else
                stringForPaarsing = value;
            
            // Each group yields a type name and an optional value with no round brackets; a
            // missing value reads back as an empty string.
            var matches = Regex.Matches(stringForPaarsing, @"\((?<TypeName>\w+)(\|(?<EntryName>[^\(\)]+))?\)");
            foreach(Match match in matches)
            {
                var typeName = match.Result("${TypeName}");
                var entryName = match.Result("${EntryName}");

                // An unknown type name makes First throw. Append's result is ignored, so an entry
                // the ordering rules refuse is dropped silently.
                var descr = PatternEntryDescriptors.Descriptors.First(d => d.EntryType.ToString() == typeName);

                result.Append(descr, DecodeEntryValue(entryName));
            }

            return result;
        }

        public static string ConvertToString(IMatchPattern pattern)
        {
            return ConvertToString((MatchPattern)pattern);
        }

        public static string ConvertToString(IImagesMatchPattern pattern)
        {
            return ConvertToString((MatchPattern)pattern);
        }

        private static string ConvertToString(MatchPattern pattern)
        {
            // An empty pattern yields an empty string with no header, which parses back as an
            // active empty pattern.
            if (pattern.IsEmpty)
                return string.Empty;

            var result = new StringBuilder();
            
            result.AppendFormat("p:IsActive={0};", pattern.IsActive);

            foreach(var entry in pattern.PatternEntries)
            {
                var descr = entry.Descriptor;
                result.AppendFormat("({0}", descr.EntryType.ToString());
                // Entries that are not writable are written as "(Type)" only.
                if (descr.IsEntryWritable)
                {
                    result.AppendFormat("|{0}", EncodeEntryValue(entry.Value.ToString()));
                }
                result.Append(")");
            }

            return result.ToString();
        }

        /// <summary>
        /// Example: "a(b|c" becomes "a&amp;obracketb&amp;sepc", so no value holds a bracket that
        /// would end its group early.
        /// </summary>
        private static string EncodeEntryValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            var resultEncoding = new StringBuilder();

            foreach (var ch in value)
            {
                if (ch == '(')//open bracket
                    resultEncoding.Append("&obracket");
                else if (ch == ')')//close bracket
                    resultEncoding.Append("&cbracket");
                else if (ch == '|')//sep
                    resultEncoding.Append("&sep");
                else if (ch == '&')//ampersand
                    resultEncoding.Append("&ampersand");
                else
                    resultEncoding.Append(ch);
            }
            return resultEncoding.ToString();
        }

        private static string DecodeEntryValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            string resultAfterDecoding = value;

            // &ampersand is decoded last so that a restored '&' cannot form a new token. For
            // example, "&sep" typed by a user encodes to "&ampersandsep" and decodes back to
            // "&sep".
            resultAfterDecoding = new Regex("\\&obracket").Replace(resultAfterDecoding, "(");
            resultAfterDecoding = new Regex("\\&cbracket").Replace(resultAfterDecoding, ")");
            resultAfterDecoding = new Regex("\\&sep").Replace(resultAfterDecoding, "|");
            resultAfterDecoding = new Regex("\\&ampersand").Replace(resultAfterDecoding, "&");

            return resultAfterDecoding;
        }
    }
}
