/*
 * Caches filename-analysis results in each item's ExternalProperties. The token sequence sits
 * under one fixed key. Each match pattern sits under the "FAS_MatchPattern." prefix plus a stacker
 * ID, so every stacker keeps its own pattern per item. Building a pattern reuses the cached token
 * sequence. The two Clear methods drop these entries so they are rebuilt on next use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Components.FilenameAnalizer;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Gallery
{
    internal static class FinenameAnalyzerStackersItemsExtensions
    {
        #region Constants

        private const string TokenSequenceExtrnalPropertyName = "6ced887e";
        private const string MatchPatternPrevix = "FAS_MatchPattern.";

        #endregion Constants

        public static void ClearCachedTokenSequence(this IBaseItem item)
        {
            item.ExternalProperties.Remove(TokenSequenceExtrnalPropertyName);
        }

        public static void ClearGeneratedMatchPatterns(this IBaseItem item)
        {
            // The matching properties are copied into an array first, so the removal does not run
            // over a live query of the same collection.
            var externalPropertiesToRemove = item.ExternalProperties
                                                     .Where(p => p.Name.StartsWith(MatchPatternPrevix))
                                                     .ToArray();

            item.ExternalProperties.Remove(externalPropertiesToRemove);
        }

        public static IReadOnlyList<Token> GetOrCreateCachedTokenSequence(this IBaseItem item, IFilenameAnalizer filenameAnalizer)
        {
            var tokenSequence = default(IReadOnlyList<Token>);
            
            // On a miss the file name is analyzed with default options and stored. Later calls
            // return the stored list until ClearCachedTokenSequence removes it.
            if(!item.ExternalProperties.TryGetValue(TokenSequenceExtrnalPropertyName, out tokenSequence))
            {
                tokenSequence = filenameAnalizer.Analize(item.FileName, AnalizeFilenameOptions.Default());
                item.ExternalProperties.Add(TokenSequenceExtrnalPropertyName, tokenSequence);
            }

            return tokenSequence;
        }

        public static IMatchPattern GetOrGenerateCachedMatchPattern(this IBaseItem item, IFilenameAnalizer filenameAnalizer, 
                                                                    string stackerID, Func<IReadOnlyList<Token>, IMatchPattern> generatePatternAction)
        {
            var materPattern = default(IMatchPattern);

            // The key is the prefix plus the stacker ID; for example, an ID of "abc" gives
            // "FAS_MatchPattern.abc". On a miss the generator is called with the item's cached
            // token sequence, and its result is stored under that key.
            if(!item.ExternalProperties.TryGetValue(GetMatchPatternExternalPropertyName(stackerID), out materPattern))
            {
                var tokenSequence = item.GetOrCreateCachedTokenSequence(filenameAnalizer);

                materPattern = generatePatternAction.Invoke(tokenSequence);

                item.ExternalProperties.Add(GetMatchPatternExternalPropertyName(stackerID), materPattern);
            }

            return materPattern;
        }

        private static string GetMatchPatternExternalPropertyName(string stackerID)
        {
            return string.Format("{0}{1}", MatchPatternPrevix, stackerID);
        }
    }
}
