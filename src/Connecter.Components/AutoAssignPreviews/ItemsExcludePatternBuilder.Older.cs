using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
    /// <summary>
    /// Exclude pattern for 3D files. It starts inactive and is checked against the main items
    /// builder given to SetMatchPatternBuilder.
    /// </summary>
    [Export(typeof(IExcludePatternBuilder<IItemsMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ItemsExcludePatternBuilder : ItemsMatchPatternBuilder, IExcludePatternBuilder<IItemsMatchPattern>
    {
        IMatchPatternBuilder<IItemsMatchPattern> mMatchPatternBuilder;

        MatchPattern MatchPatternInternal { get { return (MatchPattern)mMatchPatternBuilder.Pattern; } }

        public override bool IsPatternValid
        {
            get
            {
                // Invalid when empty, when equal to the main pattern, or when it is a lone Any
                // entry, which matches any name.
                return !MatchPattern.IsEmpty &&
                       !MatchPattern.Equals(MatchPatternInternal) &&
                       !(MatchPattern.PatternEntries.Count() == 1 && MatchPattern.PatternEntries.First().Descriptor.EntryType == PatternEntryType.WordChars);
            }
        }

        public ItemsExcludePatternBuilder()
        {
            IsActive = false;
        }

        /// <summary>
        /// Can be set only once; a second call throws.
        /// </summary>
        public void SetMatchPatternBuilder(IMatchPatternBuilder<IItemsMatchPattern> builder)
        {
            if (mMatchPatternBuilder == null)
                mMatchPatternBuilder = builder;
            else
                throw new InvalidOperationException("pattern builder is already set!");
        }
    }
}
