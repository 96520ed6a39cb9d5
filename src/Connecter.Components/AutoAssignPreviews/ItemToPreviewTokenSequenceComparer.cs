/*
 * Decides whether a preview file's token sequence may serve as the preview of an item's token
 * sequence. The preview must first pass the injected filter. Unless the filter's mode is Always,
 * both sequences are then cut down to unclassified and number tokens, and the preview side is
 * further cleaned by the filter. The two concatenated names are then compared and reported as a
 * full match, a partial match, no match or an empty preview name. The filter's
 * ItemNameToPreviewNameMatch mode decides which of these results count as acceptable.
 */
using System;
using System.Collections.Generic;
using Connecter.Components.FilenameAnalizer;

namespace Connecter.Components.AutoAssignPreviews
{
    public class ItemToPreviewTokenSequenceComparer
    {
        public ITokenSequenceFilter TokenSequenceFilter { get; private set; }

        public ItemToPreviewTokenSequenceComparer(ITokenSequenceFilter tokenSequenceFilter)
        {
            TokenSequenceFilter = tokenSequenceFilter;
        }

        /// <summary>
        /// The filter check runs first, so a rejected preview is never compared by name; in Always
        /// mode a passing preview is accepted whatever its name.
        /// </summary>
        public bool CanUseAsPreview(IReadOnlyList<Token> itemTokenSequence, IReadOnlyList<Token> previewTokenSequence)
        {
            if (!TokenSequenceFilter.PassesFilter(previewTokenSequence))
                return false;

            if (TokenSequenceFilter.ItemNameToPreviewNameMatch == ItemNameToPreviewNameMatch.Always)
                return true;
            else if (!IsPreviewSequenceMatchToItemSequence(itemTokenSequence, previewTokenSequence))
                return false;

            return true;
        }

        public ItemNamePreviewNameCompareResult Compare(IReadOnlyList<Token> itemTokenSequence, IReadOnlyList<Token> previewTokenSequence)
        {                        
            IReadOnlyList<Token> itemSequenceWithoutClassifiedTokens, previewSequenceWithoutClassifiedTokens;
            CleanupSequences(itemTokenSequence, previewTokenSequence, out itemSequenceWithoutClassifiedTokens, out previewSequenceWithoutClassifiedTokens);
            return CompareSequences(itemSequenceWithoutClassifiedTokens, previewSequenceWithoutClassifiedTokens);                        
        }

        /// <summary>
        /// An empty cleaned preview name is accepted only in NoPreviewName mode; a non-empty one
        /// needs FullMatch in Full mode and, in every other mode including NoPreviewName, passes on
        /// a full or partial match.
        /// </summary>
        bool IsPreviewSequenceMatchToItemSequence(IReadOnlyList<Token> itemTokenSequence, IReadOnlyList<Token> previewTokenSequence)
        {
            var compareResult = Compare(itemTokenSequence, previewTokenSequence);
            if (compareResult == ItemNamePreviewNameCompareResult.NoPreviewName)
            {
                if (TokenSequenceFilter.ItemNameToPreviewNameMatch == ItemNameToPreviewNameMatch.NoPreviewName)
                    return true;
                else
                    return false;
            }

            if (TokenSequenceFilter.ItemNameToPreviewNameMatch == ItemNameToPreviewNameMatch.Full)
            {
                return compareResult == ItemNamePreviewNameCompareResult.FullMatch;
            }
            else
            {
                return compareResult != ItemNamePreviewNameCompareResult.NoMatch;
            }
        }

        void CleanupSequences(IReadOnlyList<Token> itemTokenSequence, IReadOnlyList<Token> previewTokenSequence, 
                                                out IReadOnlyList<Token> itemSequenceWithoutClassifiedTokens, out IReadOnlyList<Token> previewSequenceWithoutClassifiedTokens)
        {
            itemSequenceWithoutClassifiedTokens = itemTokenSequence.GetOnlyUnclassifiedAndNumberTokens();
            var previewTokenSequenceWithoutClassifiedTokens = previewTokenSequence.GetOnlyUnclassifiedAndNumberTokens();
            // Only the preview side goes through the filter's CleanupTokens, and it receives
            // tokens already reduced to unclassified and number tokens.
            previewSequenceWithoutClassifiedTokens = TokenSequenceFilter.CleanupTokens(previewTokenSequenceWithoutClassifiedTokens);
        }

        private ItemNamePreviewNameCompareResult CompareSequences(IReadOnlyList<Token> itemTokenSequence, IReadOnlyList<Token> previewTokenSequence)
        {
            var previewName = previewTokenSequence.ConcatenateTokensToString();
            // An empty preview name is reported before any comparison with the item name takes
            // place.
            if(previewName.IsNullOrEmpty())
                return ItemNamePreviewNameCompareResult.NoPreviewName;

            var itemName = itemTokenSequence.ConcatenateTokensToString();
            var result = StringMatcher.ExactMatchNoCase(previewName, itemName);
            if (result)
            {
                return ItemNamePreviewNameCompareResult.FullMatch;
            }
            else if(previewName.StartsWith(itemName, StringComparison.OrdinalIgnoreCase) ||
                    itemName.StartsWith(previewName, StringComparison.OrdinalIgnoreCase))
            {
                // Either name being a case-insensitive ordinal prefix of the other counts as
                // partial: item "Lamp" with preview "lamp2" is PartialMatch, and an empty item
                // name makes any non-empty preview name partial.
                return ItemNamePreviewNameCompareResult.PartialMatch;
            }
            else
                return ItemNamePreviewNameCompareResult.NoMatch;            
        }
    }
}
