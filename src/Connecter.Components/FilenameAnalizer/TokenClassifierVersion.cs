/*
 * Labels at most one version in the token list. The first unclassified token that is v or var
 * followed by digits becomes Version. A bare v or var also becomes Version, and if the next token
 * is unclassified and all digits the two merge into one VersionSequential token. The pass writes
 * into a new list and installs it in the context, so the consumed digit token drops out of the
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Connecter.Components.FilenameAnalizer
{
	// tokens of version can appear in the following formats:
	//	v01
	//	v_01
	//	v_0.01
	//	v.01
	//	ver01
	//	var_01
	//	v_
	//	01
	//	or maybe
	//	v_001_01_01
	//
	// lot of possibilities. in most cases the tokenizer will split string into two tokens:
	//	v_01 ->  v, 01
	//	v_0.01 -> v, 0.01
	//	var_01 -> var, 01
	//	v_02_03 -> v, 02, 03
	internal class TokenClassifierVersion : ITokenClassifier
	{
		public void Classify(TokenClassifierContext context)
		{
			List<Token> finalTokensSequence = new List<Token>();
			var tokens = context.Tokens;
			// Once set, the remaining tokens are copied unchanged, which limits the pass to one
			// version per name.
			bool versionDetected = false;
			for (int currentIndex = 0; currentIndex < tokens.Count(); currentIndex++)
			{
				Token currentToken = tokens[currentIndex];

				if (!versionDetected && !currentToken.IsClassified)
				{
					// try to classify single token (v01, var_01)
					// or token sequence if needed (v_ 01)
					ApplyClassifierResult applyClassifierResult = TryToApplyClassifier(tokens, currentToken, currentIndex);
					if (applyClassifierResult.IsClassifierApplied)
					{
						versionDetected = true;
						currentToken = applyClassifierResult.OutputToken;
						if (applyClassifierResult.IsOutputFromMultipleTokens)
						{
							// The following digit token is already part of the merged token, so it
							// must not be copied again.
							currentIndex++; // skip iteration
						}
					}
				}
				finalTokensSequence.Add(currentToken);
			}
			context.Tokens = finalTokensSequence;
		}

		//----

		private ApplyClassifierResult TryToApplyClassifier(List<Token> filenameTokens, Token currentToken, int currentTokenIndex)
		{
			ApplyClassifierResult result = new ApplyClassifierResult();
			// Matching is case-sensitive: v01, var_00 and v.013 match, but V01 does not.
			if (currentToken.IsMatchingRegex(regexFullVersionToken))
			{
				currentToken.AssignClassifier(ClassifierTypes.Version);
				result.OutputToken = currentToken;
				result.IsClassifierApplied = true;
			}
			else if (currentToken.IsMatchingRegex(regexVersionString))
			{
				result = HandleTokenIsVersionString(filenameTokens, currentToken, currentTokenIndex);
			}
			return result;
		}

		private ApplyClassifierResult HandleTokenIsVersionString(List<Token> filenameTokens, Token currentToken, int currentTokenIndex)
		{
			ApplyClassifierResult result = new ApplyClassifierResult();
			// The bare v is labelled Version even when no digits follow, e.g. a trailing v.
			currentToken.AssignClassifier(ClassifierTypes.Version);
			result.OutputToken = currentToken;
			result.IsClassifierApplied = true;

			int nextTokenIndex = currentTokenIndex + 1;
			// Bounds check for a trailing v; an already classified next token is never merged.
			if (nextTokenIndex < filenameTokens.Count() && !filenameTokens[nextTokenIndex].IsClassified)
			{
				Token nextToken = filenameTokens[nextTokenIndex];
				ApplyClassifierResult secondPartResult = TryToClassifySecondPart(currentToken, nextToken, regexVersionOneOrMoreDigits);
				if (secondPartResult.IsClassifierApplied)
				{
					result = secondPartResult;
				}
			}
			return result;
		}

		private ApplyClassifierResult TryToClassifySecondPart(Token currentToken, Token nextToken, Regex regex)
		{
			ApplyClassifierResult result = new ApplyClassifierResult();

			if (nextToken.IsMatchingRegex(regex))
			{
				// Joins the two tokens' string forms with no separator and creates a new token, so
				// the earlier label on the v token is not carried over.
				string outputTokenString = string.Format("{0}{1}", currentToken.ToString(), nextToken.ToString());
				Token outputToken = new Token(outputTokenString);
				outputToken.AssignClassifier(ClassifierTypes.VersionSequential);

				result.OutputToken = outputToken;
				result.IsOutputFromMultipleTokens = true;
				result.IsClassifierApplied = true;
			}
			return result;
		}

		//----

		private readonly Regex regexFullVersionToken = new Regex(@"(^(v|var)[._]?\d+$)");            // v01, var_00, v.013, v_001
		private readonly Regex regexVersionString = new Regex(@"^(v|var)$");                      // "v", "var"
		/// <summary>
		/// Digits only, so 01 merges but 0.01 does not.
		/// </summary>
		private readonly Regex regexVersionOneOrMoreDigits = new Regex(@"^\d+$");            // "\d+"
	}
}
