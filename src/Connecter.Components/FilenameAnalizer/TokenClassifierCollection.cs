/*
 * Classifies the first collection marker in a token list, such as vol2, vol_2, or a standalone vol
 * followed by a digit token. Classify walks the tokens once and rebuilds the list, classifying at
 * most one token per call. When vol and its number are merged into one new token, the number token
 * is dropped from the output. Tokens already classified are not reclassified.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Connecter.Components.FilenameAnalizer
{
    internal class TokenClassifierCollection : ITokenClassifier
    {
        /// <summary>
        /// The middle group accepts any single character because the dot is unescaped, so vol2,
        /// vol_2 and vol-2 all match. Matching is case-sensitive.
        /// </summary>
        readonly Regex regexFullCollectionToken = new Regex(@"(^(vol)(.|_)?\d+$)");
        readonly Regex regexCollectionString = new Regex(@"^vol$");
        /// <summary>
        /// Unanchored, so a token only needs to contain a digit to match.
        /// </summary>
        readonly Regex regexCollectionOneOrMoreDigits = new Regex(@"\d+");

        public void Classify(TokenClassifierContext context)
        {
            List<Token> filenameTokens = new List<Token>();
            var tokens = context.Tokens;
            var isClassifierApplied = false;
            for (int i = 0; i < tokens.Count(); i++) {
                var currentToken = tokens[i];
                // After the first successful classification the flag stays set, and the remaining
                // tokens are copied through unchanged.
                if (!isClassifierApplied && !currentToken.IsClassified) {
                    var _applyClassifierResult = TryToApplyClassifier(tokens, currentToken, i);
                    if (_applyClassifierResult.IsClassifierApplied) {
                        isClassifierApplied = true;
                        currentToken = _applyClassifierResult.OutputToken;

                        if (_applyClassifierResult.IsOutputFromMultipleTokens) {
                            // Skips the next token because its content now lives in the merged
                            // output token. For example, [vol, 3, x] becomes [vol3, x].
                            i++;
                        }
                    }
                }
                filenameTokens.Add(currentToken);
            }
            context.Tokens = filenameTokens;
        }

        private ApplyClassifierResult TryToApplyClassifier(List<Token> filenameTokens, Token currentToken, int currentTokenIndex)
        {
            ApplyClassifierResult applyClassifierResult = new ApplyClassifierResult();

            if (currentToken.IsMatchingRegex(regexFullCollectionToken)) {
                // Classifies the existing token in place, unlike the standalone vol case, which
                // builds new tokens.
                currentToken.AssignClassifier(ClassifierTypes.CollectionSequential);
                applyClassifierResult.OutputToken = currentToken;
                applyClassifierResult.IsClassifierApplied = true;
            } else if (currentToken.IsMatchingRegex(regexCollectionString)) {
                applyClassifierResult = HandleTokenIsCollectionString(filenameTokens, currentToken, currentTokenIndex);
            }
            return applyClassifierResult;
        }

        private ApplyClassifierResult HandleTokenIsCollectionString(List<Token> filenameTokens, Token currentToken, int currentTokenIndex)
        {
            ApplyClassifierResult applyClassifierResult = new ApplyClassifierResult();

            var _outputTokenPart1 = new Token(currentToken.Name);
            _outputTokenPart1.AssignClassifier(ClassifierTypes.Collection);
            applyClassifierResult.OutputToken = _outputTokenPart1;
            applyClassifierResult.IsClassifierApplied = true;

            // A standalone vol is classified as Collection even if no number follows. It becomes a
            // merged CollectionSequential token only when the next token exists, is unclassified
            // and matches the digit pattern.
            var nextTokenIndex = currentTokenIndex + 1;
            if (nextTokenIndex < filenameTokens.Count() && !filenameTokens[nextTokenIndex].IsClassified) {
                var _nextToken = filenameTokens[nextTokenIndex];
                var _applyClassifierResultPart2 = TryToClassifySecondPart(currentToken, _nextToken, regexCollectionOneOrMoreDigits);
                if (_applyClassifierResultPart2.IsClassifierApplied) {
                    applyClassifierResult = _applyClassifierResultPart2;
                }
            }
            return applyClassifierResult;
        }

        private ApplyClassifierResult TryToClassifySecondPart(Token currentToken, Token nextToken, Regex regex)
        {
            ApplyClassifierResult applyClassifierResult = new ApplyClassifierResult();
            if (nextToken.IsMatchingRegex(regex)) {
                // The merged name joins both tokens' string forms with no separator.
                var _name = $"{currentToken.ToString()}{nextToken.ToString()}";

                var _outputToken = new Token(_name);
                _outputToken.AssignClassifier(ClassifierTypes.CollectionSequential);

                applyClassifierResult.OutputToken = _outputToken;
                applyClassifierResult.IsOutputFromMultipleTokens = true;
                applyClassifierResult.IsClassifierApplied = true;
            }
            return applyClassifierResult;
        }
    }
}
