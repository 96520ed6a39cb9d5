/*
 * Carries the token list, dictionaries and options from one classification pass to the next.
 * Tokens has a public setter so a pass can install a rebuilt list. The two-argument constructor
 * uses default options.
 */
using System.Collections.Generic;

namespace Connecter.Components.FilenameAnalizer
{
	internal class TokenClassifierContext
	{
		public List<Token> Tokens { get; set; }

		public IEnumerable<ITokenClassifierDictionary> Dictionaries { get; private set; }

		public AnalizeFilenameOptions Options { get; private set; }

		public TokenClassifierContext(List<Token> tokens, IEnumerable<ITokenClassifierDictionary> dictionaries) : this(tokens, dictionaries, AnalizeFilenameOptions.Default())
		{
		}

		public TokenClassifierContext(List<Token> tokens, IEnumerable<ITokenClassifierDictionary> dictionaries, AnalizeFilenameOptions options)
		{
			Tokens = tokens;
			Dictionaries = dictionaries;
			Options = options;
		}
	}
}
