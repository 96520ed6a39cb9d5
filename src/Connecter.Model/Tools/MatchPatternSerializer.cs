/*
 * Converts a MatchPattern to and from text of the form "p:IsActive=True;" followed by one
 * "(TypeName)" or "(TypeName|value)" group per entry. Values are encoded with &-tokens for the
 * characters the format uses as delimiters. Parsing replays every group through
 * MatchPattern.Append, so the pattern's own appending rules apply while it is rebuilt. For
 * example, an active pattern holding Digits and then VariableString "a(b" with a writable
 * descriptor becomes "p:IsActive=True;(Digits)(VariableString|a&obracketb)".
 */
using Connecter.Tools;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Connecter.Model.Tools
{
    internal static class MatchPatternSerializer
    {
        public static MatchPattern CreateFromString(string value)
        {
            // The parameterless constructor allows every descriptor's type and leaves IsActive
            // true unless the prefix says otherwise.
            var pattern = new MatchPattern();

            var scanners = value;
            // The parameters segment runs up to the first ';', and the text after its '=' goes
            // through bool.Parse. A "p:" prefix without a ';' makes Substring throw, and a value
            // that is not a boolean makes bool.Parse throw FormatException.
            if (value.StartsWith("p:"))
            {
                var paramsLenght = value.IndexOf(';');
                var paramsSegment = value.Substring(0, paramsLenght);
                var indexOfEqual = paramsSegment.IndexOf("=");
                var isPatternActiveText = paramsSegment.Substring(indexOfEqual + 1);
                pattern.IsActive = bool.Parse(isPatternActiveText);
                scanners = value.Substring(paramsLenght + 1);
            }
            else
            {
                scanners = value;
            }

            // TypeName is a run of word characters. The optional value after '|' may contain any
            // character except parentheses, which is why the encoding replaces them.
            var entries = Regex.Matches(scanners, @"\((?<TypeName>\w+)(\|(?<EntryName>[^\(\)]+))?\)");
            foreach (Match en in entries)
            {
                var typeName = en.Result("${TypeName}");
                var entryValue = en.Result("${EntryName}");
                // First throws InvalidOperationException when no descriptor's type name equals the
                // parsed name.
                var descr =
                    PatternEntryDescriptors.Descriptors.First(d => ((PatternEntryType)d.EntryType).ToString() == typeName);
                // When the value group is absent, Result yields an empty string and decoding keeps
                // it empty. Append's return value is ignored, so an entry it rejects is silently
                // dropped.
                pattern.Append(descr, DecodeEntryValue(entryValue));
            }

            return pattern;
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
            // An empty pattern becomes an empty string, so its IsActive flag is not kept, and
            // parsing that string gives an active empty pattern.
            if (pattern.IsEmpty) { return string.Empty; }

            var sb = new StringBuilder();
            // A bool formats as "True" or "False", which bool.Parse reads back.
            sb.AppendFormat("p:IsActive={0};", pattern.IsActive);
            foreach (var entry in pattern.PatternEntries)
            {
                var descr = entry.Descriptor;

                sb.AppendFormat("({0}", (PatternEntryType)descr.EntryType);
                // Only writable descriptors carry a value; the others serialize as just
                // "(TypeName)".
                if (descr.IsEntryWritable)
                {
                    sb.AppendFormat("|{0}", EncodeEntryValue(entry.Value.ToString()));
                }
                sb.Append(")");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Replaces the four delimiter characters with tokens, so "a&amp;(b)" becomes
        /// "a&amp;ampersand&amp;obracketb&amp;cbracket".
        /// </summary>
        private static string EncodeEntryValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            foreach (var ch in value)
            {
                if (ch == '(')
                {
                    sb.Append("&obracket");
                }
                else if (ch == ')')
                {
                    sb.Append("&cbracket");
                }
                else if (ch == '|')
                {
                    sb.Append("&sep");
                }
                else if (ch == '&')
                {
                    sb.Append("&ampersand");
                }
                else
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        private static string DecodeEntryValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // "&ampersand" is decoded last so that an escaped '&' cannot be read as the start of
            // another token.
            var result = value;
            // For example, "&ampersandsep" is left untouched by the first three replacements and
            // only then becomes "&sep", which is the original text.
            result = new Regex(@"\&obracket").Replace(result, "(");
            result = new Regex(@"\&cbracket").Replace(result, ")");
            result = new Regex(@"\&sep").Replace(result, "|");
            result = new Regex(@"\&ampersand").Replace(result, "&");
            return result;
        }
    }
}
