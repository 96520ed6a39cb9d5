/*
 * A match pattern that accepts every token list. IsMatch ignores its tokens and mode and returns
 * true, and its entries are always empty. ChangeEntries and the ItemNameToPreviewNameMatch setter
 * discard their input, and the getter always reports Always. Clone returns the same object, so the
 * shared Instance and its clones are one object, and a change to IsAdjustable through any of them
 * is seen by all.
 */
using System.Collections.Generic;

namespace Connecter.Components.FilenameAnalizer
{
    public class AlwaysPassingMatchPattern : IMatchPattern
    {
        public static readonly AlwaysPassingMatchPattern Instance = new AlwaysPassingMatchPattern();

        public bool IsAdjustable { get; set; }
        public ItemNameToPreviewNameMatch ItemNameToPreviewNameMatch 
        {
            get
            {
                return ItemNameToPreviewNameMatch.Always;
            }

            set
            {
            }
        }

        public AlwaysPassingMatchPattern()
        {
            IsAdjustable = false;
        }

        public IReadOnlyList<MatchPatternEntry> MatchPatternEntries
        {
            get
            {
                return System.Collections.Immutable.ImmutableArray<MatchPatternEntry>.Empty;
            }
        }

        public void ChangeEntries(IReadOnlyList<MatchPatternEntry> matchPatternEntries)
        {
        }

        public bool IsMatch(
            IReadOnlyList<Token> tokens,
            MatchPatternMode mode = MatchPatternMode.AllTokensShouldMatch)
        {
            return true;
        }

        public IMatchPattern Clone()
        {
            return this;
        }
    }
}
