/*
 * A match pattern: an ordered list of entries, each saying which classifier type a token must
 * have, whether that token is Required or Optional, and how strictly classifiers are compared.
 * IsMatch walks the entries against a token sequence, and a token is consumed only when an entry
 * matches it. ChangeEntries swaps the whole list, which the extension helpers rely on. Clone
 * copies each entry, but the copies still share their classifier objects with the original
 * entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Connecter.Components.FilenameAnalizer
{
    public class MatchPattern : IMatchPattern
    {
        #region Public api

        public IReadOnlyList<MatchPatternEntry> MatchPatternEntries { get; private set; }

        public bool IsAdjustable { get; set; }

        public ItemNameToPreviewNameMatch ItemNameToPreviewNameMatch { get; set; }

        public MatchPattern( IReadOnlyList<MatchPatternEntry> matchPatternEntries, bool isAdjustable = true )
        {
            ItemNameToPreviewNameMatch = ItemNameToPreviewNameMatch.None;
            IsAdjustable = isAdjustable;
            MatchPatternEntries = matchPatternEntries;
        }

        /// <summary>
        /// Example: entries [Required A, Optional B, Required C] and tokens [a, c]. A matches a; B
        /// does not match c, so it is skipped without consuming c; C then matches c. matchCount is
        /// 2, equal to tokens.Count, so the result is true.
        /// </summary>
        public bool IsMatch( IReadOnlyList<Token> tokens, MatchPatternMode mode = MatchPatternMode.AllTokensShouldMatch )
        {
            // Under AllTokensShouldMatch, each entry consumes at most one token, so a sequence
            // longer than the pattern can never be fully consumed.
            if( mode == MatchPatternMode.AllTokensShouldMatch && tokens.Count > MatchPatternEntries.Count )
                return false;

            int currentTokenIndex = 0;
            int matchCount = 0;

            for( int i = 0; i < MatchPatternEntries.Count; i++ )
            {
                MatchPatternEntry entry = MatchPatternEntries[i];

                // Once the tokens run out, the remaining entries must all be Optional to avoid
                // failing.
                if( currentTokenIndex == tokens.Count )
                {
                    if( entry.ExistenceMode == ExistenceMode.Required )
                        return false;

                    if( entry.ExistenceMode == ExistenceMode.Optional )
                        continue;
                }

                Token token = tokens[currentTokenIndex];
                bool isMatch = entry.ClassifierType.Equals( token.ClassifierType, entry.ComparisonMode );

                if( entry.ExistenceMode == ExistenceMode.Required )
                {
                    if( !isMatch )
                        return false;
                }
                else if( entry.ExistenceMode == ExistenceMode.Optional )
                {
                    if( !isMatch )
                        continue;
                }

                matchCount++;
                currentTokenIndex++;
            }

            // In AllTokensShouldMatch mode every token must have been consumed. In the other mode
            // a single matching entry is enough.
            return mode == MatchPatternMode.AllTokensShouldMatch ? matchCount == tokens.Count : matchCount > 0;
        }

        public void ChangeEntries( IReadOnlyList<MatchPatternEntry> matchPatternEntries )
        {
            MatchPatternEntries = matchPatternEntries;
        }

        public IMatchPattern Clone()
        {
            return new MatchPattern( MatchPatternEntries.Select( e => e.Clone() ).ToArray(), IsAdjustable );
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach( var entry in MatchPatternEntries )
            {
                sb.AppendFormat( "{0}, ", entry.ToString() );
            }
            // Strips the trailing ", " that was appended after the last entry.
            StringUtil.RemoveLastChars( sb, 2 );
            return sb.ToString();
        }

        #endregion
    }
}
