/*
 * Compares strings exactly, case-insensitively by ordinal rules, or fuzzily. The fuzzy path first
 * rejects pairs whose length ratio already rules out a match. It then scores the pair with an edit
 * distance that counts an adjacent swap as one edit. That score must beat a threshold picked by
 * the longer string's length: under 4 characters uses 0.6, 4 to 10 uses 0.7, and over 10 uses 0.8.
 */
using System;

namespace Connecter
{
	public static class StringMatcher
	{
		private const double SmallStringSimilarity = 0.6;
		private const double MidStringSimilarity = 0.7;
		private const double LargeStringSimilarity = 0.8;

		public static bool ExactMatch(string string1, string string2)
		{
			return String.Equals(string1, string2);
		}

		public static bool ExactMatchNoCase(this string string1, string string2)
		{
			return String.Equals(string1, string2, StringComparison.OrdinalIgnoreCase);
		}

		public static bool FuzzyMatch(string string1, string string2)
		{
			// Two nulls match, and null never matches a non-null string; two empty strings match
			// before any division by the zero length.
			if (string1 == null)
			{
				return string2 == null;
			}

			if (string2 == null)
			{
				return false;
			}

			var maxLength = Math.Max(string1.Length, string2.Length);

			if (maxLength == 0)
			{
				return true;
			}

			// The edit distance is at least the length difference, so min/max length caps the
			// final score and a low ratio can fail before the matrix is built; lengths 5 and 9
			// give 0.56, under 0.7, so the result is false.
			if (string1.Length != string2.Length)
			{
				var minLength = Math.Min(string1.Length, string2.Length);
				var similarity = (double)minLength / maxLength;

				if (maxLength > 10 && similarity < LargeStringSimilarity)
				{
					return false;
				}

				if (maxLength < 4 && similarity < SmallStringSimilarity)
				{
					return false;
				}

				if (similarity < MidStringSimilarity)
				{
					return false;
				}
			}

			var str1 = string1.ToCharArray();
			var str2 = string2.ToCharArray();

			var distance = LevenshteinDistance(str1, str2);
			// Example: "color" against "colour" gives distance 1 and max length 6, so the score is
			// 1 - 1/6 = 0.83, above 0.7, and the strings match.
			var result = (1 - (double)distance / maxLength);

			if (maxLength > 10)
			{
				return result > LargeStringSimilarity;
			}

			if (maxLength < 4)
			{
				return result > SmallStringSimilarity;
			}

			return result > MidStringSimilarity;
		}

		private static int LevenshteinDistance(char[] str1, char[] str2)
		{
			int cost;
			int i;
			int j;
			var d = new int[str1.Length + 1, str2.Length + 1];

			for (i = 0; i <= str1.Length; i++)
			{
				d[i, 0] = i;
			}

			for (j = 0; j <= str2.Length; j++)
			{
				d[0, j] = j;
			}

			for (i = 1; i <= str1.Length; i++)
			{
				for (j = 1; j <= str2.Length; j++)
				{
					if (str1[i - 1] == str2[j - 1])
					{
						cost = 0;
					}
					else
					{
						cost = 1;
					}
					d[i, j] = Math.Min(d[i - 1, j] + 1, Math.Min(d[i, j - 1] + 1, d[i - 1, j - 1] + cost));
					// When the two previous characters appear swapped, the cell two steps back
					// counts the swap as one edit, so "ab" against "ba" gives 1 rather than 2.
					if (i > 1 && j > 1 && (str1[i - 1] == str2[j - 2]) && (str1[i - 2] == str2[j - 1]))
					{
						d[i, j] = Math.Min(d[i, j], d[i - 2, j - 2] + cost);
					}
				}
			}

			return d[str1.Length, str2.Length];
		}
	}
}
