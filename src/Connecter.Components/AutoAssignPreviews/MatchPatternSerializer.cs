/*
 * Converts patterns to and from text of the form p:IsActive=True;(Type|value)(Type), writing
 * values only for writable entries. Parentheses, pipes and ampersands inside values become &-names
 * so the parsing regex can split entries. Text without the p: prefix is read as an active list of
 * entries. Reading rebuilds the pattern through Append, so its normal append rules apply.
 */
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
			// format: p:IsActive=(true | false);(+Entry1 type |Entry1 value)(+Entry2 type|Entry2 value)
			var matchPattern = new MatchPattern();
			string patternValue = value;
			// IsActive is the text between the first '=' and the first ';'; bool.Parse ignores
			// case, so the True written by AppendFormat parses back, and any other word throws
			// FormatException.
			if (value.StartsWith("p:"))		// [New]
			{
				var semicolonIndex = value.IndexOf(';');
				var props = value.Substring(0, semicolonIndex);
				var equalsSignIndex = props.IndexOf("=");
				var isActiveValue = props.Substring(equalsSignIndex + 1);
				matchPattern.IsActive = bool.Parse(isActiveValue);

				patternValue = value.Substring(semicolonIndex + 1);
			}
			else	// backward-compatible
			{
				matchPattern.IsActive = true;
				patternValue = value;
			}

			// Each match is a word type name with an optional |value holding no parentheses; for
			// example, (ExactString|a&sepb)(Digits) yields a&sepb and an empty value.
			var matches = Regex.Matches(patternValue, @"\((?<TypeName>\w+)(\|(?<EntryName>[^\(\)]+))?\)");

			foreach (Match match in matches)
			{
				var typeName = match.Result("${TypeName}");
				var entryName = match.Result("${EntryName}");
				// First throws InvalidOperationException when no descriptor's type name equals the
				// text.
				var descr = 
					PatternEntryDescriptors.Descriptors.First(
						d => d.EntryType.ToString() == typeName);

				// Append's result is ignored, so an entry the pattern rejects, such as a second
				// Digits right after Digits, is dropped silently.
				matchPattern.Append(descr, DecodeEntryValue(entryName));
			}
			return matchPattern;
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
			if (pattern.IsEmpty)
			{
				return string.Empty;
			}

			var builder = new StringBuilder();

			// format: p:IsActive=(true | false);(+Entry1 Id|Entry1 value)(+Entry2 Id|Entry2 value)
			builder.AppendFormat("p:IsActive={0};", pattern.IsActive);

			foreach (var piece in pattern.PatternEntries)
			{
				var descr = piece.Descriptor;
				builder.AppendFormat("({0}", descr.EntryType.ToString());
				// Non-writable entries are written as the type only; Append rebuilds their
				// fragment from the type when read back.
				if (descr.IsEntryWritable)
				{
					builder.AppendFormat("|{0}", EncodeEntryValue(piece.Value.ToString()));
				}
				builder.Append(")");
			}

			return builder.ToString();
		}

		/// <summary>
		/// For example, a(b)|c&amp;d becomes a&amp;obracketb&amp;cbracket&amp;sepc&amp;ampersandd.
		/// </summary>
		private static string EncodeEntryValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}

			var builder = new StringBuilder();

			foreach (var ch in value)
			{
				if (ch == '(')
				{
					builder.Append("&obracket");
				}
				else if (ch == ')')
				{
					builder.Append("&cbracket");
				}
				else if (ch == '|')
				{
					builder.Append("&sep");
				}
				else if (ch == '&')
				{
					builder.Append("&ampersand");
				}
				else
				{
					builder.Append(ch);
				}
			}

			return builder.ToString();
		}

		private static string DecodeEntryValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}

			var result = value;

			result = new Regex("\\&obracket").Replace(result, "(");
			result = new Regex("\\&cbracket").Replace(result, ")");
			result = new Regex("\\&sep").Replace(result, "|");
			// Ampersand is restored last; done first, an encoded literal &sep would become &sep
			// and then be turned into |.
			result = new Regex("\\&ampersand").Replace(result, "&");

			return result;
		}
	}
}
