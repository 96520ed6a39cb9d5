/*
 * Exclude-side builder for folder patterns. It offers the same entry choices as the folder include
 * builder and starts with IsActive false. It must be paired once with an include builder, and its
 * pattern counts as valid only when it differs from that builder's pattern.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;

namespace Connecter.Components.AutoAssignPreviews
{
    [Export(typeof(IExcludePatternBuilder<IFoldersMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class FoldersExcludeMatchPatternBuilder: FoldersMatchPatternBuilder, IExcludePatternBuilder<IFoldersMatchPattern>
    {
        private IMatchPatternBuilder<IFoldersMatchPattern> mMatchPatternBuilder;

        private MatchPattern MatchPatternInternal
        {
            get
            {
                return (MatchPattern)mMatchPatternBuilder.Pattern;
            }
        }

        public override bool IsPatternValid
        {
            get
            {
                // Valid means the pattern is not empty, is not equal to the paired pattern, and is
                // not a lone WordChars entry. Reading this on a non-empty pattern before
                // SetMatchPatternBuilder fails on the null field.
                return !MatchPattern.IsEmpty && !MatchPattern.Equals(MatchPatternInternal)
                    && !(MatchPattern.PatternEntries.Count() == 1 
                        && MatchPattern.PatternEntries.First().Descriptor.EntryType == PatternEntryType.WordChars);
            }
        }

        public FoldersExcludeMatchPatternBuilder()
        {
            IsActive = false;
        }

        public void SetMatchPatternBuilder(IMatchPatternBuilder<IFoldersMatchPattern> builder)
        {
            // The builder can be set only once, and a second call throws even with the same
            // builder. A null argument leaves the field unset, so a later call still succeeds.
            if (mMatchPatternBuilder == null)
                mMatchPatternBuilder = builder;
            else
                throw new InvalidOperationException("pattern builder is already set!");
        }
    }
}
