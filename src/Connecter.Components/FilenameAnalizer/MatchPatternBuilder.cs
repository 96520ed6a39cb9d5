/*
 * Builds match patterns from tokenized filenames, either from one token list or by aligning two
 * lists front to front. The two-list form works on copies and recurses through ProcessSequences.
 * Each step compares the first tokens, adds entries to one shared list, removes the consumed
 * tokens and returns Processing to continue. It ends with OK when a list runs out, or with
 * PatternNotFound when no common classifier type exists. Tokens matched in both lists become
 * Required, Strict when their names are equal and Loose otherwise; tokens skipped or left over on
 * either side become Optional and Loose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.FilenameAnalizer
{
    internal static class MatchPatternBuilder
    {
        /// <summary>
        /// Every token becomes a Required, Loose entry in token order. No comparison is made, so
        /// the status is always OK.
        /// </summary>
        public static MatchPatternBuilderResult Build(IReadOnlyList<Token> filenameTokens)
        {
            List<MatchPatternEntry> matchPatternEntries = new List<MatchPatternEntry>();
            foreach (var token in filenameTokens) {
                var entry = new MatchPatternEntry(token, ExistenceMode.Required, ComparisonMode.Loose);
                matchPatternEntries.Add(entry);
            }
            return new MatchPatternBuilderResult() {
                Status = PatternBuilderResultStatus.OK,
                MatchPatternEntries = matchPatternEntries,
                MatchPattern = new MatchPattern(matchPatternEntries, true),
                FilenameTokens = filenameTokens
            };
        }
            
        /// <summary>
        /// Aligns two token sequences head to head. Example: filename [foo(A), vol1(Seq)] and other
        /// [vol2(Seq)]. Type A is absent from the other list, but Seq is found in the filename at
        /// index 1. So foo becomes Optional/Loose, and vol1 becomes Mandatory/Loose because the
        /// names differ. Both working copies are then empty, and the status is OK.
        /// </summary>
        public static MatchPatternBuilderResult Build(List<Token> filenameTokens, List<Token> otherFilenameTokens)
        {
            List<MatchPatternEntry> matchPatternEntries = new List<MatchPatternEntry>();
            // ToList copies both lists because the steps below remove tokens from them. The
            // caller's lists stay intact and are stored in the result afterwards.
            var processBuilderResult = ProcessSequences(filenameTokens.ToList(), otherFilenameTokens.ToList(), matchPatternEntries);

            // On PatternNotFound no MatchPattern is built and MatchPatternEntries is left unset,
            // so callers must check Status before using either.
            if (processBuilderResult.Status == PatternBuilderResultStatus.OK) {
                processBuilderResult.MatchPattern = new MatchPattern(processBuilderResult.MatchPatternEntries, true);
                processBuilderResult.FilenameTokens = filenameTokens;
                processBuilderResult.OtherFilenameTokens = otherFilenameTokens;
            }

            return processBuilderResult;
        }

        private static MatchPatternBuilderResult ProcessSequences(List<Token> filenameTokens, List<Token> otherFilenameTokens, List<MatchPatternEntry> patternEntries)
        {
            MatchPatternBuilderResult matchPatternBuilderResult = new MatchPatternBuilderResult();
            // Both lists ran out at the same time, so the entries collected so far form the whole
            // pattern.
            if (filenameTokens.IsEmpty() && otherFilenameTokens.IsEmpty()) {
                matchPatternBuilderResult.Status = PatternBuilderResultStatus.OK;
                matchPatternBuilderResult.MatchPatternEntries = patternEntries;
                return matchPatternBuilderResult;
            }


            if (filenameTokens.Any() && otherFilenameTokens.Any()) {
                var filenameToken = filenameTokens.First();
                var otherFilenameToken = otherFilenameTokens.First();
                if (filenameToken.ClassifierType.Type == otherFilenameToken.ClassifierType.Type) {
                    matchPatternBuilderResult = HandleEqualClassifierTypes(filenameTokens, otherFilenameTokens, patternEntries);
                } else {
                    matchPatternBuilderResult = HandleNotEqualClassifierTypes(filenameTokens, otherFilenameTokens, patternEntries);
                }
            } else {
                // Exactly one list is empty here, so only one of the two handlers runs, and every
                // remaining token of the other list becomes optional.
                if (filenameTokens.IsEmpty()) {
                    matchPatternBuilderResult = HandleFilenameTokensIsEmpty(otherFilenameTokens, patternEntries);
                }
                if (otherFilenameTokens.IsEmpty()) {
                    matchPatternBuilderResult = HandleOtherFilenameTokensIsEmpty(filenameTokens.ToList(), patternEntries);
                }
            }

            // Every Processing step removes at least one token from each list. The recursion
            // therefore ends after at most as many steps as the shorter list has tokens, plus one
            // final call.
            if (matchPatternBuilderResult.Status == PatternBuilderResultStatus.Processing) {
                return ProcessSequences(matchPatternBuilderResult.ProcessedFilenameTokens, matchPatternBuilderResult.ProcessedOtherFilenameTokens, matchPatternBuilderResult.MatchPatternEntries);
            } else {
                return matchPatternBuilderResult;
            }
        }

        private static MatchPatternBuilderResult HandleEqualClassifierTypes(List<Token> filenameTokens, List<Token> otherFilenameTokens, List<MatchPatternEntry> patternEntries)
        {
            var filenameToken = filenameTokens.First();
            var otherFilenameToken = otherFilenameTokens.First();

            MatchPatternEntry entry;
            // The entry is built from the filename token. For example, vol1 against vol1 gives
            // Strict and vol1 against vol2 gives Loose, both Required.
            if (filenameToken.Name == otherFilenameToken.Name) {
                entry = new MatchPatternEntry(filenameToken, ExistenceMode.Required, ComparisonMode.Strict);
            } else {
                entry = new MatchPatternEntry(filenameToken, ExistenceMode.Required, ComparisonMode.Loose);
            }
            patternEntries.Add(entry);
            filenameTokens.RemoveFirst<Token>();
            otherFilenameTokens.RemoveFirst<Token>();

            return new MatchPatternBuilderResult() {
                Status = PatternBuilderResultStatus.Processing,
                ProcessedFilenameTokens = filenameTokens,
                ProcessedOtherFilenameTokens = otherFilenameTokens,
                MatchPatternEntries = patternEntries
            };
        }

        private static MatchPatternBuilderResult HandleNotEqualClassifierTypes(List<Token> filenameTokens, List<Token> otherFilenameTokens, List<MatchPatternEntry> patternEntries)
        {
            var filenameToken = filenameTokens.First();
            // The other list is searched first. The filename is searched for the other list's
            // first type only when the filename's first type appears nowhere in the other list.
            for (int i = 0; i < otherFilenameTokens.Count; i++) {
                if (filenameToken.ClassifierType.Type == otherFilenameTokens[i].ClassifierType.Type) {
                    return TransformOtherFilenameSequenceToCompatibility(filenameTokens, otherFilenameTokens, patternEntries, matchIndex: i);
                }
            }

            var otherFilenameToken = otherFilenameTokens.First();
            for (int i = 0; i < filenameTokens.Count; i++) {
                if (otherFilenameToken.ClassifierType.Type == filenameTokens[i].ClassifierType.Type) {
                    return TransformFilenameSequenceToCompatibility(filenameTokens, otherFilenameTokens, patternEntries, matchIndex: i);
                }
            }

            // No shared type in either direction, so the entries are left out of the result and
            // the whole build stops.
            return new MatchPatternBuilderResult() {
                Status = PatternBuilderResultStatus.PatternNotFound,
                ProcessedFilenameTokens = filenameTokens,
                ProcessedOtherFilenameTokens = otherFilenameTokens
            };
        }

        private static MatchPatternBuilderResult TransformFilenameSequenceToCompatibility(List<Token> filenameTokens, List<Token> otherFilenameTokens, List<MatchPatternEntry> patternEntries, int matchIndex)
        {
            // Filename tokens before matchIndex have no counterpart in the other list, so they
            // become Optional entries. The match itself is compared by name with the other list's
            // first token.
            List<Token> tokensAlreadyProcessed = new List<Token>();
            for (int i = 0; i < matchIndex; i++) {
                var entry = new MatchPatternEntry(filenameTokens[i], ExistenceMode.Optional, ComparisonMode.Loose);
                patternEntries.Add(entry);
                tokensAlreadyProcessed.Add(filenameTokens[i]);
            }

            MatchPatternEntry entryi;
            var otherFilenameToken = otherFilenameTokens.First();
            if (otherFilenameToken.Name == filenameTokens[matchIndex].Name) {
                entryi = new MatchPatternEntry(filenameTokens[matchIndex], ExistenceMode.Required, ComparisonMode.Strict);
            } else {
                entryi = new MatchPatternEntry(filenameTokens[matchIndex], ExistenceMode.Required, ComparisonMode.Loose);
            }
            patternEntries.Add(entryi);
            tokensAlreadyProcessed.Add(filenameTokens[matchIndex]);

            // Removes the skipped tokens and the match from the filename but only the first token
            // of the other list, so the next step compares the tokens that follow on both sides.
            filenameTokens.RemoveRange(tokensAlreadyProcessed);
            otherFilenameTokens.RemoveFirst<Token>();

            return new MatchPatternBuilderResult() {
                Status = PatternBuilderResultStatus.Processing,
                ProcessedFilenameTokens = filenameTokens,
                ProcessedOtherFilenameTokens = otherFilenameTokens,
                MatchPatternEntries = patternEntries
            };
        }

        /// <summary>
        /// Mirror of TransformFilenameSequenceToCompatibility with the lists swapped, so the
        /// entries here are built from the other list's tokens. Example: filename [vol1(Seq)] and
        /// other [bar(A), vol1(Seq)] with matchIndex 1 give bar as Optional/Loose, then vol1 as
        /// Required/Strict. Bar and vol1 leave the other list, and vol1 leaves the filename.
        /// </summary>
        private static MatchPatternBuilderResult TransformOtherFilenameSequenceToCompatibility(List<Token> filenameTokens, List<Token> otherFilenameTokens, List<MatchPatternEntry> patternEntries, int matchIndex)
        {
            List<Token> tokensAlreadyProcessed = new List<Token>();
            for (int i = 0; i < matchIndex; i++) {
                var entry = new MatchPatternEntry(otherFilenameTokens[i], ExistenceMode.Optional, ComparisonMode.Loose);
                patternEntries.Add(entry);
                tokensAlreadyProcessed.Add(otherFilenameTokens[i]);
            }

            MatchPatternEntry entryi;
            var filenameToken = filenameTokens.First();
            if (filenameToken.Name == otherFilenameTokens[matchIndex].Name) {
                entryi = new MatchPatternEntry(otherFilenameTokens[matchIndex], ExistenceMode.Required, ComparisonMode.Strict);
            } else {
                entryi = new MatchPatternEntry(otherFilenameTokens[matchIndex], ExistenceMode.Required, ComparisonMode.Loose);
            }
            patternEntries.Add(entryi);
            tokensAlreadyProcessed.Add(otherFilenameTokens[matchIndex]);

            otherFilenameTokens.RemoveRange(tokensAlreadyProcessed);
            filenameTokens.RemoveFirst<Token>();

            return new MatchPatternBuilderResult() {
                Status = PatternBuilderResultStatus.Processing,
                ProcessedFilenameTokens = filenameTokens,
                ProcessedOtherFilenameTokens = otherFilenameTokens,
                MatchPatternEntries = patternEntries
            };
        }

        /// <summary>
        /// Handles leftover tokens of the other list. Each becomes Optional/Loose, and the OK
        /// status ends the recursion.
        /// </summary>
        private static MatchPatternBuilderResult HandleFilenameTokensIsEmpty(List<Token> otherFilenameTokens, List<MatchPatternEntry> patternEntries)
        {
            foreach (var otherToken in otherFilenameTokens) {
                var entry = new MatchPatternEntry(otherToken, ExistenceMode.Optional, ComparisonMode.Loose);
                patternEntries.Add(entry);
            }
            return new MatchPatternBuilderResult() {
                Status = PatternBuilderResultStatus.OK,
                MatchPatternEntries = patternEntries
            };
        }

        /// <summary>
        /// Same as above for leftover filename tokens. For example, filename [foo, vol1] against an
        /// exhausted other list adds foo and vol1 as Optional/Loose.
        /// </summary>
        private static MatchPatternBuilderResult HandleOtherFilenameTokensIsEmpty(List<Token> filenameTokens, List<MatchPatternEntry> patternEntries)
        {
            foreach (var token in filenameTokens) {
                var entry = new MatchPatternEntry(token, ExistenceMode.Optional, ComparisonMode.Loose);
                patternEntries.Add(entry);
            }
            return new MatchPatternBuilderResult() {
                Status = PatternBuilderResultStatus.OK,
                MatchPatternEntries = patternEntries
            };
        }
    }
}
