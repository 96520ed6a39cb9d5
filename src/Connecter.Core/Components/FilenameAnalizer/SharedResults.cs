/*
 * Provides query and comparison helpers over sequences of classified filename tokens, plus a small
 * edit-script model for turning one token sequence into another. The extension methods filter
 * tokens by ClassifierTypeID, compare sequences position by position under a ComparisonMode, and
 * locate matching tokens, while GetTransformationsTo passes the diff itself to
 * TokenSequenceDiffer. The diff comes back as a TokenTransformationsSequence of insert, remove and
 * keep steps. Its Apply replays these steps in list order on a mutable List<Token>, and each step
 * works at its AdjustedIndex in the list as earlier steps have already changed it.
 */
namespace Connecter.Components.FilenameAnalizer {

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public static class TokenExtensions {

        /// <summary>
        /// A token counts only if it is classified and its classifier type itself reports a
        /// potential sequential number.
        /// </summary>
        public static bool IsPotentialSequentialNumber(this Token token) {
            return token.IsClassified && token.ClassifierType.IsPotentialSequentialNumber();
        }

        public static bool ContainsNumberTokens(this IEnumerable<Token> tokenSequence) {
            return tokenSequence.Any(t => t.ClassifierType.Type == ClassifierTypeID.Number);
        }

        public static bool ContainsPreviewTokens(this IEnumerable<Token> tokenSequence) {
            return tokenSequence.Any(t => t.ClassifierType.Type == ClassifierTypeID.Preview);
        }

        /// <summary>
        /// This checks the type alone and does not require IsClassified, unlike
        /// GetUnclassifiedTokens, which goes through GetOnlyTokensWithTypeIDs.
        /// </summary>
        public static bool ContainsUnclassifiedTokens(this IEnumerable<Token> tokenSequence) {
            return tokenSequence.Any(t => t.ClassifierType.Type == ClassifierTypeID.Unclassified);
        }

        /// <summary>
        /// Goes through GetOnlyTokensWithTypeIDs, so a token must also have IsClassified set to
        /// true to count here.
        /// </summary>
        public static bool ContainsUnclassifiedOrNumberTokens(this IEnumerable<Token> tokenSequence) {
            return tokenSequence.GetOnlyUnclassifiedAndNumberTokens().Any();
        }

        /// <summary>
        /// Compares this token sequence and supplied otherTokenSequence for equality. 
        /// </summary>
        /// <param name="tokenSequence">Token sequence to compare with otherTokenSequence for equality.</param>
        /// <param name="otherTokenSequence">Token sequence to compare with this token sequence for equality.</param>
        /// <param name="comparisonMode">Specifies how Token values should be compared.</param>
        /// <returns>True if this sequence and otherTokenSequence are equal, False otherwise.</returns>
        public static bool SequenceEquals(this IReadOnlyList<Token> tokenSequence, IReadOnlyList<Token> otherTokenSequence, ComparisonMode comparisonMode) {
            // Sequences of different length are never equal, and this check keeps the indexed loop
            // below in range for both lists.
            if(tokenSequence.Count != otherTokenSequence.Count) {
                return false;
            }

            bool equals = true;
            // Tokens are compared pairwise by classifier type only, using comparisonMode, and the
            // first mismatch ends the loop; two empty sequences therefore compare equal.
            for(int i = 0; i < tokenSequence.Count; i++) {
                var thisToken = tokenSequence[i];
                var otherToken = otherTokenSequence[i];

                if(!thisToken.ClassifierType.Equals(otherToken.ClassifierType, comparisonMode)) {
                    equals = false;
                    break;
                }
            }

            return equals;
        }

        public static IReadOnlyList<Token> GetTokensExceptUnclssifiedAndNonSequentialsNumbers(this IReadOnlyList<Token> tokenSequence) {
            // Drops every unclassified token and every number token that is not a potential
            // sequential number; all other tokens, sequential-number candidates included, stay in
            // their original order in a new array.
            return tokenSequence.Where(t => 
                !(t.ClassifierType.Type == ClassifierTypeID.Unclassified ||
                (t.ClassifierType.Type == ClassifierTypeID.Number && !t.IsPotentialSequentialNumber()))).ToArray();
        }

        public static Token FindTokenForMatchPatternEntry(this IEnumerable<Token> tokenSequence, MatchPatternEntry entry) {
            return tokenSequence.FindTokenWithClassifier(entry.ClassifierType, entry.ComparisonMode);
        }

        public static Token FindTokenWithClassifier(this IEnumerable<Token> tokenSequence, ClassifierType classifierType, ComparisonMode comparisonMode) {
            // Returns the first token whose classifier type equals the given one under
            // comparisonMode, or null when none matches or the sequence is empty.
            return tokenSequence.FirstOrDefault(t => t.ClassifierType.Equals(classifierType, comparisonMode));
        }

        /// <summary>
        /// Scans forward from startIndex and returns the index of the first token whose classifier
        /// type matches that of token, or -1 if none does; a startIndex at or past Count also gives
        /// -1.
        /// </summary>
        public static int FindIndexOfMatchingToken(this IReadOnlyList<Token> tokenSequence, Token token, int startIndex, ComparisonMode comparisonMode) {
            int matchedIndex = -1;
            for(int i = startIndex; i < tokenSequence.Count; i++) {
                Token iterationToken = tokenSequence[i];

                if(token.ClassifierType.Equals(iterationToken.ClassifierType, comparisonMode)) {
                    matchedIndex = i;
                    break;
                }
            }

            return matchedIndex;
        }

        public static IReadOnlyList<Token> GetNumberTokens(this IEnumerable<Token> tokenSequence) {
            return tokenSequence.GetOnlyTokensWithTypeIDs(ClassifierTypeID.Number);
        }

        public static IReadOnlyList<Token> WithoutNumberTokens(this IEnumerable<Token> tokenSequence) {
            return tokenSequence.Where(t => t.ClassifierType.Type != ClassifierTypeID.Number).ToArray();
        }

        public static IReadOnlyList<Token> GetUnclassifiedTokens(this IEnumerable<Token> tokenSequence) {
            return tokenSequence.GetOnlyTokensWithTypeIDs(ClassifierTypeID.Unclassified);
        }

        public static IReadOnlyList<Token> GetOnlyUnclassifiedAndNumberTokens(this IEnumerable<Token> tokenSequence) {
            return tokenSequence.GetOnlyTokensWithTypeIDs(ClassifierTypeID.Unclassified, ClassifierTypeID.Number);
        }

        public static IReadOnlyList<Token> GetOnlyTokensWithTypeIDs(this IEnumerable<Token> tokenSequence, params ClassifierTypeID[] ids) {
            // Keeps tokens that are classified and whose type is one of ids, in original order;
            // with no ids the result is empty.
            return tokenSequence.Where(s => s.IsClassified && ids.Contains(s.ClassifierType.Type)).ToArray();
        }

        /// <summary>
        /// Joins token names with no separator, so an empty sequence gives an empty string.
        /// </summary>
        public static string ConcatenateTokensToString(this IEnumerable<Token> tokenSequence) {
            var builder = new StringBuilder();
            foreach(var token in tokenSequence) {
                builder.Append(token.Name);
            }

            return builder.ToString();
        }

        public static TokenTransformationsSequence GetTransformationsTo(this IReadOnlyList<Token> fromSequence, IReadOnlyList<Token> toSequence, ITokenSequenceTransformationRules transformationRules) {
            return TokenSequenceDiffer.GetTransformations(fromSequence, toSequence, transformationRules);
        }

    }

    /// <summary>
    /// One step of an edit script: insert a token at an index, remove the token at an index, or
    /// keep a token, which Apply leaves unchanged.
    /// </summary>
    public class TokenSequenceTransformation {

        public static TokenSequenceTransformation Remove(int index, Token token) {
            return new TokenSequenceTransformation(TokenSequenceTransformationType.RemoveToken, index, token);
        }

        public static TokenSequenceTransformation Keep(int index, Token token) {
            return new TokenSequenceTransformation(TokenSequenceTransformationType.KeepToken, index, token);
        }

        public static TokenSequenceTransformation Insert(int index, Token token) {
            return new TokenSequenceTransformation(TokenSequenceTransformationType.InsertToken, index, token);
        }

        public int OriginalIndex { get; private set; }

        /// <summary>
        /// Starts equal to OriginalIndex and is the only index Apply uses; it is settable so the
        /// index can be shifted when earlier steps change the list length, and Apply does no bounds
        /// check, so List.Insert or RemoveAt throws if it falls outside the list.
        /// </summary>
        public int AdjustedIndex { get; set; }

        public Token Token { get; private set; }

        public TokenSequenceTransformationType Type { get; private set; }

        public TokenSequenceTransformation(TokenSequenceTransformationType type, int index, Token token) {
            this.Type = type;
            this.OriginalIndex = index;
            this.AdjustedIndex = index;
            this.Token = token;
        }

        /// <summary>
        /// Mutates the given list in place; KeepToken has no case here and does nothing.
        /// </summary>
        public void Apply(List<Token> tokenSequence) {
            switch(this.Type) {
                case TokenSequenceTransformationType.InsertToken:
                    tokenSequence.Insert(this.AdjustedIndex, this.Token);
                    break;

                case TokenSequenceTransformationType.RemoveToken:
                    tokenSequence.RemoveAt(this.AdjustedIndex);
                    break;
            }
        }

        public override string ToString() {
            return string.Format("Type: {0}, Token: {1}, Original Index: {2}, Adjusted Index: {3}", this.Type, Token, this.OriginalIndex, this.AdjustedIndex);
        }

    }

    /// <summary>
    /// Ordered list of transformations that callers can index but not edit except through Add,
    /// which appends; the filtering methods return new sequences that hold the same transformation
    /// objects.
    /// </summary>
    public class TokenTransformationsSequence : IReadOnlyList<TokenSequenceTransformation> {

        public TokenTransformationsSequence() { }

        public TokenTransformationsSequence(IEnumerable<TokenSequenceTransformation> transformations) {
            this.mTransformations.AddRange(transformations);
        }

        private readonly List<TokenSequenceTransformation> mTransformations = new List<TokenSequenceTransformation>();

        public int Count => this.mTransformations.Count;

        public TokenSequenceTransformation this[int index] => this.mTransformations[index];

        public void Add(TokenSequenceTransformation transformation) {
            this.mTransformations.Add(transformation);
        }

        /// <summary>
        /// Replays the steps in stored order, so the AdjustedIndex of each step must already fit
        /// the list as all earlier steps have left it.
        /// </summary>
        public void Apply(List<Token> sequence) {
            foreach(var transformation in this.mTransformations) {
                transformation.Apply(sequence);
            }
        }

        /// <summary>
        /// Filtering keeps the original order of the matching steps.
        /// </summary>
        public TokenTransformationsSequence GetTransformationsOfType(TokenSequenceTransformationType type) {
            return new TokenTransformationsSequence(this.mTransformations.Where(t => t.Type == type));
        }

        public TokenTransformationsSequence GetRemoveTokenTransformations() {
            return this.GetTransformationsOfType(TokenSequenceTransformationType.RemoveToken);
        }

        public TokenTransformationsSequence GetInsertTokenTransformations() {
            return this.GetTransformationsOfType(TokenSequenceTransformationType.InsertToken);
        }

        public TokenTransformationsSequence GetKeepTokenTransformations() {
            return this.GetTransformationsOfType(TokenSequenceTransformationType.KeepToken);
        }

        public IEnumerator<TokenSequenceTransformation> GetEnumerator() {
            return this.mTransformations.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return mTransformations.GetEnumerator();
        }

    }

}
