/*
 * Token sequence filters decide whether a tokenised name fits a list of MatchPatternEntry items,
 * and which tokens those entries account for. TokenSequenceFilter first applies a discard rule
 * chosen by TokenSequenceFilterDiscardOptions. It then narrows the sequence to the tokens to check
 * and counts how many entries are satisfied. CleanupTokens drops the tokens some entry matches.
 * AlwaysPassesTokenSequenceFilter is a shared instance that accepts every sequence, has no entries
 * and returns an empty list from CleanupTokens.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.FilenameAnalizer
{
    public static class ITokenSequenceFilterExtensions
    {
        public static void AdjustEntries(this ITokenSequenceFilter filter, IEnumerable<Token> tokenSequence)
        {
            // Each token updates the first entry with the same ClassifierTypeID through
            // UpdateTokenName, comparing IDs only and not text or mode; tokens with no such entry
            // are skipped, and several tokens of one type all go to that same entry in order.
            foreach (var token in tokenSequence)
            {
                var entry = filter.Entries.FirstOrDefault(e => e.ClassifierType.Type == token.ClassifierType.Type);
                if (entry != null)
                {
                    entry.UpdateTokenName(token.Name);
                }
            }
        }
    }

    public class AlwaysPassesTokenSequenceFilter : ITokenSequenceFilter
    {
        public static readonly AlwaysPassesTokenSequenceFilter Instance = new AlwaysPassesTokenSequenceFilter();

        public ItemNameToPreviewNameMatch ItemNameToPreviewNameMatch { get { return ItemNameToPreviewNameMatch.Always; } }

        public IEnumerable<MatchPatternEntry> Entries { get { return Enumerable.Empty<MatchPatternEntry>(); } }

        public bool PassesFilter(IReadOnlyList<Token> tokenSequence)
        {
            return true;
        }

        public IReadOnlyList<Token> CleanupTokens(IReadOnlyList<Token> previewSequenceWithoutClassifiedTokens)
        {
            // Returns an empty list whatever the input, unlike TokenSequenceFilter, which keeps
            // the tokens no entry matches.
            return System.Collections.Immutable.ImmutableArray<Token>.Empty;
        }

        public ITokenSequenceFilter Clone()
        {
            return this;
        }
    }

    public class TokenSequenceFilter : ITokenSequenceFilter
    {
        /// <summary>
        /// Chooses which discard rule PassesFilter applies before entry matching; any other value
        /// applies none.
        /// </summary>
        private readonly TokenSequenceFilterDiscardOptions mOptions;

        public ItemNameToPreviewNameMatch ItemNameToPreviewNameMatch { get; private set; }
        public IEnumerable<MatchPatternEntry> Entries { get; private set; }

        public TokenSequenceFilter(
            ItemNameToPreviewNameMatch itemNameToPreviewNameMatch, 
            IEnumerable<MatchPatternEntry> entries,
            TokenSequenceFilterDiscardOptions options)
        {
            ItemNameToPreviewNameMatch = itemNameToPreviewNameMatch;
            Entries = entries;
            mOptions = options;
        }

        public bool PassesFilter(IReadOnlyList<Token> tokenSequence)
        {
            // Rejects when there are neither unclassified nor number tokens, or when there are no
            // unclassified tokens and the number tokens are a single potential sequential number.
            if (mOptions == TokenSequenceFilterDiscardOptions.DiscardSequencesWithoutAssetName)
            {
                var containsSequentialNumberTokens = tokenSequence.ContainsNumberTokens();
                var containsUnclassifiedTokens = tokenSequence.ContainsUnclassifiedTokens();
                if (!containsUnclassifiedTokens && !containsSequentialNumberTokens)
                {
                    return false;
                }
                else if (!containsUnclassifiedTokens && containsSequentialNumberTokens)
                {
                    var numberTokens = tokenSequence.GetNumberTokens();
                    if (numberTokens.Count == 1 && numberTokens.Last().IsPotentialSequentialNumber())
                    {
                        return false;
                    }
                }
            }
            else if (mOptions == TokenSequenceFilterDiscardOptions.DiscardSequencesWithAssetName)
            {
                // The reverse rule: any unclassified token rejects, and if number tokens exist
                // they must be exactly one potential sequential number; a sequence with neither
                // goes on to entry matching.
                var containsSequentialNumberTokens = tokenSequence.ContainsNumberTokens();
                var containsUnclassifiedTokens = tokenSequence.ContainsUnclassifiedTokens();
                if (containsUnclassifiedTokens)
                {
                    return false;
                }
                else if (containsSequentialNumberTokens)
                {
                    var numberTokens = tokenSequence.GetNumberTokens();
                    if (numberTokens.Count != 1 || !numberTokens.Last().IsPotentialSequentialNumber())
                    {
                        return false;
                    }
                }
            }

            var tokenSequenceToCheck = GetOnlyTokensToCheck(tokenSequence);
            // With nothing left to check, the sequence passes unless some entry is Required.
            if (tokenSequenceToCheck.Count == 0)
            {
                if (Entries.Count(e => e.ExistenceMode == ExistenceMode.Required) > 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            var matches = MatchEntries(tokenSequenceToCheck);
            // Passes when the credited entries reach the number of checked tokens. Example:
            // entries Version (Required) and Variant (Optional) against checked tokens [Version]
            // give 2 ≥ 1, a pass; if no token is found for the Required Version entry,
            // MatchEntries returns 0 and 0 ≥ 1 fails.
            return matches >= tokenSequenceToCheck.Count;
        }

        public IReadOnlyList<Token> CleanupTokens(IReadOnlyList<Token> previewSequenceWithoutClassifiedTokens)
        {
            // Keeps only the tokens no entry matches, each tested with the entry's own
            // ComparisonMode through FindEntryForToken; ToArray yields a new array.
            return previewSequenceWithoutClassifiedTokens.Where(t => !ContainsEntryForToken(t)).ToArray();
        }

        /// <returns>Number of perfect matches.</returns>
        private int MatchEntries(IReadOnlyList<Token> tokenSequenceToCheck)
        {
            // A found token or a missing Optional entry adds one; a missing Required entry resets
            // the count to 0 and stops the loop, and a missing entry with any other ExistenceMode
            // adds nothing. The count is of entries, not tokens.
            int matches = 0;
            foreach (var entry in Entries)
            {
                var token = tokenSequenceToCheck.FindTokenForMatchPatternEntry(entry);
                if (token != null)
                {
                    ++matches;
                }
                else if (entry.ExistenceMode == ExistenceMode.Optional)
                {
                    ++matches;
                }
                else if (entry.ExistenceMode == ExistenceMode.Required)
                {
                    matches = 0;
                    break;
                }
            }

            return matches;
        }

        private bool ContainsEntryForToken(Token token)
        {
            var entry = FindEntryForToken(token);
            return entry != null;
        }

        private MatchPatternEntry FindEntryForToken(Token token)
        {
            // Equals is called on the entry's classifier, so the entry side decides; a
            // SequentialNumber entry, for example, accepts a potential-sequence Number token.
            return Entries.FirstOrDefault(e => e.ClassifierType.Equals(token.ClassifierType, e.ComparisonMode));
        }

        private IReadOnlyList<Token> GetOnlyTokensToCheck(IReadOnlyList<Token> tokenSequence)
        {
            // Starts from the sequence returned by
            // GetTokensExceptUnclssifiedAndNonSequentialsNumbers.
            var tokenSequenceToUse = tokenSequence.GetTokensExceptUnclssifiedAndNonSequentialsNumbers();

            var containsSequentialNumberEntry = Entries.Any(e => ClassifierTypeExtensions.IsSequentialNumber(e.ClassifierType));
            // When no entry expects a sequential number, number tokens are dropped as well, so
            // they cannot raise the count that MatchEntries must reach.
            if (!containsSequentialNumberEntry)
            {
                tokenSequenceToUse = tokenSequenceToUse.WithoutNumberTokens();
            }

            return tokenSequenceToUse;
        }

        public ITokenSequenceFilter Clone()
        {
            // Entries are cloned one by one into a new array, while the match setting and discard
            // option are passed on as they are.
            return new TokenSequenceFilter(
                ItemNameToPreviewNameMatch,
                Entries.Select(e => e.Clone()).ToArray(),
                mOptions);
        }
    }
}
