/*
 * Extension helpers that query and reshape the entry lists of match patterns, each entry being
 * classified by a ClassifierTypeID. Most queries test whether any or all entries carry a given
 * classifier type, and several have one overload on IMatchPattern and another on a bare entry
 * sequence. The mutating helpers either edit entries in place or build a new list and hand it back
 * through ChangeEntries. The grouping helpers split an ordered entry list into runs of adjacent
 * entries whose types belong to a chosen set. CreateTokenSequenceFilter turns a pattern into a
 * filter, keeping only the entries that are neither Unclassified nor Number.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.FilenameAnalizer
{
    public static class IMatchPatternExtensions
    {
        #region Public api

        public static bool HasPreviewEntry( this IMatchPattern matchPattern )
        {
            return matchPattern.MatchPatternEntries.Any( e => e.ClassifierType.Type == ClassifierTypeID.Preview );
        }

        public static bool HasUnclassifiedEntries( this IMatchPattern matchPattern )
        {
            return matchPattern.MatchPatternEntries.Any( e => e.ClassifierType.Type == ClassifierTypeID.Unclassified );
        }

        public static bool HasNumberEntries( this IMatchPattern matchPattern )
        {
            return matchPattern.MatchPatternEntries.Any( e => e.ClassifierType.Type == ClassifierTypeID.Number );
        }

        public static bool HasSequentialNumberEntry( this IMatchPattern matchPattern )
        {
            return matchPattern.MatchPatternEntries.Any( e => e.ClassifierType.Type == ClassifierTypeID.SequentialNumber );
        }

        public static bool HasUnclassifiedOrNumberEntries( this IMatchPattern matchPattern )
        {
            return matchPattern.MatchPatternEntries.Any( e => e.ClassifierType.Type == ClassifierTypeID.Unclassified || e.ClassifierType.Type == ClassifierTypeID.Number );
        }

        /// <summary>
        /// Returns true for an empty sequence, because All holds vacuously. Otherwise every entry
        /// must be both Unclassified and compared in Loose mode.
        /// </summary>
        public static bool AreAllEntriesUnclassifiedLoose( this IEnumerable<MatchPatternEntry> matchPatternEntries )
        {
            return matchPatternEntries.All( e => e.ClassifierType.Type == ClassifierTypeID.Unclassified && e.ComparisonMode == ComparisonMode.Loose );
        }

        public static bool HasOnlySingleMatchPatternEntry( this IMatchPattern matchPattern )
        {
            return matchPattern.MatchPatternEntries.Count == 1;
        }

        public static MatchPatternEntry GetPreviewEntry( this IMatchPattern matchPattern )
        {
            return matchPattern.MatchPatternEntries.GetPreviewEntry();
        }

        /// <summary>
        /// AlwaysPassingMatchPattern is checked first, so it never reaches the entry-based filter
        /// and gets the shared always-passing instance instead.
        /// </summary>
        public static ITokenSequenceFilter CreateTokenSequenceFilter( this IMatchPattern pattern )
        {
            if( pattern is AlwaysPassingMatchPattern )
                return AlwaysPassesTokenSequenceFilter.Instance;

            // If the pattern has any Number or Unclassified entry, sequences without an asset name
            // are discarded; otherwise sequences with one are discarded. The filter itself only
            // receives the remaining entry types.
            var discardOptions = pattern.HasNumberEntries() || pattern.HasUnclassifiedEntries()
                                      ? TokenSequenceFilterDiscardOptions.DiscardSequencesWithoutAssetName
                                      : TokenSequenceFilterDiscardOptions.DiscardSequencesWithAssetName;
            return
                new TokenSequenceFilter( pattern.ItemNameToPreviewNameMatch, pattern.GetEntriesExceptUnclassifiedAndNumbers(), discardOptions );
        }

        public static IReadOnlyList<Token> GetTokenSequence( this IMatchPattern matchPattern )
        {
            return matchPattern.MatchPatternEntries.GetTokenSequence();
        }

        /// <summary>
        /// Works on a List copy and then replaces the pattern's entries through ChangeEntries. The
        /// merged entries are objects of the original pattern, so their renamed TokenName is seen
        /// by anything that still holds them.
        /// </summary>
        public static void MergeConsecutiveUnclassifiedPatternEntries( this IMatchPattern matchPattern )
        {
            var entries = matchPattern.MatchPatternEntries.ToList();
            entries.MergeConsecutiveUnclassifiedPatternEntries();
            matchPattern.ChangeEntries( entries );
        }

        /// <summary>
        /// Edits entries in place without building a new list, so the pattern keeps the same entry
        /// objects with only their classifier replaced.
        /// </summary>
        public static void ConvertNumberPatternEntriesToUnclassified( this IMatchPattern matchPattern )
        {
            IReadOnlyList<MatchPatternEntry> entriesCopy = matchPattern.MatchPatternEntries;
            foreach( var entry in entriesCopy )
            {
                if( entry.ClassifierType.Type != ClassifierTypeID.Number )
                    continue;

                entry.ChangeClassifierTypeToUnclassified();
            }
        }

        public static void ConvertNumberPatternEntriesToUnclassified( this IEnumerable<MatchPatternEntry> matchPatternEntries )
        {
            foreach( var entry in matchPatternEntries )
            {
                if( entry.ClassifierType.Type != ClassifierTypeID.Number )
                    continue;

                entry.ChangeClassifierTypeToUnclassified();
            }
        }

        /// <summary>
        /// Folds each run of adjacent Unclassified entries into the first entry of the run by
        /// concatenating token names. The later entries of the run are collected and removed after
        /// the scan, so indices stay stable while iterating. Example: names "ab", "cd" (both
        /// Unclassified) followed by a Number: "ab" becomes "abcd" and "cd" is removed.
        /// </summary>
        public static void MergeConsecutiveUnclassifiedPatternEntries( this List<MatchPatternEntry> entries )
        {
            var entriesToDelete = new List<MatchPatternEntry>();
            for( int i = 0; i < entries.Count; i++ )
            {
                MatchPatternEntry entry = entries[i];
                if( entry.ClassifierType.Type != ClassifierTypeID.Unclassified )
                    continue;

                for( int j = i + 1; j < entries.Count; j++ )
                {
                    MatchPatternEntry nextEntry = entries[j];
                    if( nextEntry.ClassifierType.Type != ClassifierTypeID.Unclassified )
                    {
                        // Jumping to j is safe because entries[j] is known not to be Unclassified,
                        // and the loop's i++ then moves past it.
                        i = j; // Next chance to start searching for consecutive Unclassified entries is at nextEntry's index
                        break;
                    }
                    // UpdateTokenName also rebuilds the classifier from the new name, so the
                    // merged entry's classifier reflects the combined text.
                    entry.UpdateTokenName( string.Format( "{0}{1}", entry.TokenName, nextEntry.TokenName ) );
                    entriesToDelete.Add( nextEntry );
                }
            }
            entries.RemoveRange( entriesToDelete );
        }

        public static bool HasSequentialNumberEntry( this IEnumerable<MatchPatternEntry> matchPatternEntries )
        {
            return matchPatternEntries.Any( e => e.ClassifierType.Type == ClassifierTypeID.SequentialNumber );
        }

        public static MatchPatternEntry FindPotentialSequentialNumber( this IEnumerable<MatchPatternEntry> matchPatternEntries )
        {
            // The cast is only reached for Number entries, because && short-circuits, so other
            // classifier types are never cast to NumberClassifier. Returns null if no Number entry
            // is flagged as a potential sequence.
            return matchPatternEntries.FirstOrDefault( e => e.ClassifierType.Type == ClassifierTypeID.Number && ( (NumberClassifier)e.ClassifierType ).IsPotentialSequence );
        }

        public static IEnumerable<MatchPatternEntry> FindAllUnclassifiedEntries( this IEnumerable<MatchPatternEntry> matchPatternEntries )
        {
            return matchPatternEntries.Where( e => e.ClassifierType.Type == ClassifierTypeID.Unclassified );
        }

        public static IEnumerable<MatchPatternEntry> GetEntriesExcept( this IMatchPattern matchPattern, params ClassifierTypeID[] classifierTypeIDs )
        {
            // ToArray takes a snapshot, so a later ChangeEntries on the pattern does not alter the
            // returned collection.
            return matchPattern.MatchPatternEntries.Where( e => !classifierTypeIDs.Contains( e.ClassifierType.Type ) ).ToArray();
        }

        public static IEnumerable<MatchPatternEntry> GetEntriesExceptUnclassifiedAndNumbers( this IMatchPattern matchPattern )
        {
            return matchPattern.GetEntriesExcept( ClassifierTypeID.Unclassified, ClassifierTypeID.Number );
        }

        public static MatchPatternEntry GetPreviewEntry( this IReadOnlyList<MatchPatternEntry> matchPattern )
        {
            return matchPattern.FirstOrDefault( e => e.ClassifierType.Type == ClassifierTypeID.Preview );
        }

        /// <summary>
        /// Only Unclassified entries are touched, whatever their current modes, and other entry
        /// types keep their existence and comparison modes.
        /// </summary>
        public static void TransformAllUnclassifiedLooseToRequiredStrict( this IEnumerable<MatchPatternEntry> matchPatternEntries )
        {
            var entries = matchPatternEntries.FindAllUnclassifiedEntries();
            foreach( var entry in entries )
            {
                entry.ExistenceMode = ExistenceMode.Required;
                entry.ComparisonMode = ComparisonMode.Strict;
            }
        }

        /// <summary>
        /// Collects the run of consecutive entries that starts at groupIndex and stops at the first
        /// entry whose type is not in classifierTypeIDs. The result is empty when the entry at
        /// groupIndex is outside the set or groupIndex is past the end.
        /// </summary>
        public static List<MatchPatternEntry> GetGroup( this IReadOnlyList<MatchPatternEntry> matchPatternEntries, int groupIndex, params ClassifierTypeID[] classifierTypeIDs )
        {
            var groupStartingFrom = new List<MatchPatternEntry>();
            for( int i = groupIndex; i < matchPatternEntries.Count; i++ )
            {
                MatchPatternEntry entry = matchPatternEntries[i];
                if( !classifierTypeIDs.Contains( entry.ClassifierType.Type ) )
                    break;
                groupStartingFrom.Add( matchPatternEntries[i] );
            }
            return groupStartingFrom;
        }

        public static List<MatchPatternEntry> GetGroup( this IReadOnlyList<MatchPatternEntry> matchPatternEntries, int groupIndex, IEnumerable<ClassifierTypeID> classifierTypeIDs )
        {
            var groupStartingFrom = new List<MatchPatternEntry>();
            for( int i = groupIndex; i < matchPatternEntries.Count; i++ )
            {
                MatchPatternEntry entry = matchPatternEntries[i];
                if( !classifierTypeIDs.Contains( entry.ClassifierType.Type ) )
                    break;
                groupStartingFrom.Add( matchPatternEntries[i] );
            }
            return groupStartingFrom;
        }

        /// <summary>
        /// Example with types [Unclassified, Number, Preview, Unclassified] and the set
        /// {Unclassified, Number}: the result is [[Unclassified, Number], [Unclassified]].
        /// </summary>
        public static List<List<MatchPatternEntry>> GetPatternUnclassifiedGroups( this IReadOnlyList<MatchPatternEntry> patternEntries, params ClassifierTypeID[] classifierTypeIDs )
        {
            var groups = new List<List<MatchPatternEntry>>();
            for( int i = 0; i < patternEntries.Count; i++ )
            {
                if( !classifierTypeIDs.Contains( patternEntries[i].ClassifierType.Type ) )
                    continue;
                var groupStartingFromI = patternEntries.GetGroup( i, classifierTypeIDs );
                groups.Add( groupStartingFromI );
                // Skips the rest of the group just collected. With the loop's i++, scanning
                // resumes at the first entry after it, so no entry lands in two groups.
                i += groupStartingFromI.Count - 1;
            }
            return groups;
        }

        public static IReadOnlyList<Token> GetTokenSequence( this IReadOnlyList<MatchPatternEntry> matchPatternEntries )
        {
            return matchPatternEntries.Select( e => new Token( e.TokenName, e.ClassifierType ) ).ToArray();
        }

        public static void AppendEntry( this IMatchPattern matchPattern, MatchPatternEntry entry )
        {
            // Union drops duplicates. MatchPatternEntry does not override Equals, so these are
            // compared by reference: appending an entry object that is already present leaves the
            // list unchanged, and existing duplicate references collapse to one.
            matchPattern.ChangeEntries( matchPattern.MatchPatternEntries.Union( new[] { entry } ).ToArray() );
        }

        #endregion
    }
}
