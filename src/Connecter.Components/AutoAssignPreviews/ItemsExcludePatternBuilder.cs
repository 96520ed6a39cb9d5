/*
 * Exclude-side builder for item patterns. It shares the item entry choices and starts with
 * IsActive false. It must be given the item include builder once, and it accepts its pattern only
 * when that pattern differs from the include pattern.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;

namespace Connecter.Components.AutoAssignPreviews
{
    [Export(typeof(IExcludePatternBuilder<IItemsMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ItemsExcludePatternBuilder: ItemsMatchPatternBuilder, IExcludePatternBuilder<IItemsMatchPattern>
    {
        private IMatchPatternBuilder<IItemsMatchPattern> mMatchPatternBuilder;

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
                // The pattern must be non-empty, must differ from the paired pattern (entries and
                // IsActive), and must not consist only of the WordChars entry.
                return !MatchPattern.IsEmpty && !MatchPattern.Equals(MatchPatternInternal)
                    && !(MatchPattern.PatternEntries.Count() == 1
                        && MatchPattern.PatternEntries.First().Descriptor.EntryType == PatternEntryType.WordChars);
            }
        }

        public ItemsExcludePatternBuilder()
        {
            IsActive = false;
        }

        public void SetMatchPatternBuilder(IMatchPatternBuilder<IItemsMatchPattern> builder)
        {
            // A second call throws InvalidOperationException, so the pairing cannot be swapped
            // after it is made.
            if (mMatchPatternBuilder == null)
                mMatchPatternBuilder = builder;
            else
                throw new InvalidOperationException("pattern builder is already set!");
        }
    }
}
