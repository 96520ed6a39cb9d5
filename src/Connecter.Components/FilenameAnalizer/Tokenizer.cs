/*
 * Splits text on the given delimiters and drops pieces that fail IsNotNullOrEmpty. The empty
 * strings that Split yields between adjacent delimiters, as in a__b, never become tokens, and text
 * that fails the same check gives an empty list.
 */
using System.Collections.Generic;

namespace Connecter.Components.FilenameAnalizer
{
	internal static class Tokenizer
	{
		internal static List<Token> Tokenize(string text, char[] delimiters)
		{
			List<Token> filenameTokens = new List<Token>();
			if (text.IsNotNullOrEmpty())
			{
				string[] split = text.Split(delimiters);
				foreach (var s in split)
				{
					if (s.IsNotNullOrEmpty())
					{
						filenameTokens.Add(new Token(s));
					}
				}
			}
			return filenameTokens;
		}
	}
}
