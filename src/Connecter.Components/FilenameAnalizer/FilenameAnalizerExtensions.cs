/*
 * Small helpers over token lists. Range extraction returns an empty list instead of failing, name
 * matching compares sequences case-insensitively, and a lookup finds the first number token
 * flagged as a possible sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.FilenameAnalizer
{
	internal static class FilenameAnalizerExtensions
	{
		/// <summary>
		/// Returns an empty list when the range runs past the end, e.g. 5 tokens, start 3, count 3
		/// gives 6 &gt; 5. Any exception from GetRange, such as a negative index, also yields the
		/// empty list.
		/// </summary>
		internal static List<Token> GetTokensRange(this List<Token> filenameTokens, int startIndex, int tokensCount)
		{
			List<Token> result = new List<Token>();
			try
			{
			if(startIndex + tokensCount > filenameTokens.Count)
			{
				return result;
			}
			
			result = filenameTokens.GetRange(startIndex, tokensCount);
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Compares names case-insensitively over this sequence's length only, so the other
		/// sequence must be at least as long. An empty sequence matches anything.
		/// </summary>
		internal static bool MatchByName(this List<Token> thisTokensSequence, List<Token> otherTokensSequence)
		{
			bool result = true;
			for (int x = 0; x < thisTokensSequence.Count(); x++)
			{
				if (!thisTokensSequence[x].Name.ToLower().Equals(otherTokensSequence[x].Name.ToLower()))
				{
					result = false;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null when no classified Number token has IsPotentialSequence set.
		/// </summary>
		internal static Token FindPotentialSequentialNumberToken(this IEnumerable<Token> tokens)
		{
			Token result = null;
			result = tokens.FirstOrDefault(t => t.IsClassified && t.ClassifierType.Type == ClassifierTypeID.Number && ((NumberClassifier)t.ClassifierType).IsPotentialSequence);
			return result;
		}
	}
}
