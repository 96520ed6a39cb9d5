/*
 * Tunes a preview match pattern in place against one filename's tokens before it is used. An entry
 * is loosened when nothing in the filename matches it and tightened to strict comparison when
 * something does. A required sequential-number entry with no matching sequential-number token
 * becomes optional. The same pattern instance is returned, and a pattern not marked adjustable
 * passes through untouched.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.FilenameAnalizer
{
    internal class MatchPatternAdjuster
    {
        public static IMatchPattern Adjust(IMatchPattern previewTempPattern, IReadOnlyList<Token> filenameTokenSequence)
        {
            if (!previewTempPattern.IsAdjustable) {
                return previewTempPattern;
            }

            foreach (var previewPatternEntry in previewTempPattern.MatchPatternEntries) {
                AdjustComparisonMode(previewPatternEntry, filenameTokenSequence);
                // Runs after the comparison mode has been updated, so its MatchesToken checks see
                // the entry's new mode.
                AdjustExistenceMode(previewPatternEntry, filenameTokenSequence);
            }
            return previewTempPattern;
        }

        private static void AdjustComparisonMode(MatchPatternEntry previewPatternEntry, IReadOnlyList<Token> filenameTokenSequence)
        {
            // Strict entries can only become Loose and Loose entries only Strict, so one pass
            // flips a mode at most once.
            if (previewPatternEntry.ComparisonMode == ComparisonMode.Strict)
            {
                AdjustComparisonModeToLooseIfNoMatchingTokenIsFound(previewPatternEntry, filenameTokenSequence);
                return;
            }

            if (previewPatternEntry.ComparisonMode == ComparisonMode.Loose)
            {
                AdjustComparisonModeToStrictIfMatchingTokenIsFound(previewPatternEntry, filenameTokenSequence);
            }
        }

        private static void AdjustComparisonModeToLooseIfNoMatchingTokenIsFound(MatchPatternEntry previewPatternEntry, IReadOnlyList<Token> filenameTokenSequence)
        {
            var matching = filenameTokenSequence.Any(t => previewPatternEntry.MatchesToken(t));
            if (!matching) {
                previewPatternEntry.ComparisonMode = ComparisonMode.Loose;
            }
        }

        private static void AdjustComparisonModeToStrictIfMatchingTokenIsFound(MatchPatternEntry previewPatternEntry, IReadOnlyList<Token> filenameTokenSequence)
        {
            var matching = filenameTokenSequence.Any(t => previewPatternEntry.MatchesToken(t));
            if (matching) {
                previewPatternEntry.ComparisonMode = ComparisonMode.Strict;
            }
        }

        private static void AdjustExistenceMode(MatchPatternEntry previewPatternEntry, IReadOnlyList<Token> filenameTokenSequence)
        {
            if (previewPatternEntry.ExistenceMode == ExistenceMode.Required) {
                AdjustExistenceModeToOptionalIfNoMatchingTokenIsFound(previewPatternEntry, filenameTokenSequence);
            }
        }

        private static void AdjustExistenceModeToOptionalIfNoMatchingTokenIsFound(MatchPatternEntry previewPatternEntry, IReadOnlyList<Token> filenameTokenSequence)
        {
            // Only sequential-number entries are relaxed, and only sequential-number tokens count
            // as a match. An entry with no such token in the filename becomes optional, while
            // unmatched entries of other types stay required.
            if (previewPatternEntry.ClassifierType.Type == ClassifierTypeID.SequentialNumber) {
                var matching = filenameTokenSequence.Where(t => t.ClassifierType.Type == ClassifierTypeID.SequentialNumber).Any(t => previewPatternEntry.MatchesToken(t));
                if (!matching) {
                    previewPatternEntry.ExistenceMode = ExistenceMode.Optional;
                }
            }
        }
    }
}
