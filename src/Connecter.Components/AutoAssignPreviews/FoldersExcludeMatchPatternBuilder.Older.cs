using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
    /// <summary>
    /// Exclude pattern for folders. It starts inactive and is checked against the main folder
    /// builder given to SetMatchPatternBuilder.
    /// </summary>
    [Export(typeof(IExcludePatternBuilder<IFoldersMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class FoldersExcludeMatchPatternBuilder : FoldersMatchPatternBuilder, IExcludePatternBuilder<IFoldersMatchPattern>
    {
        IMatchPatternBuilder<IFoldersMatchPattern> mMatchPatternBuilder;

        MatchPattern MatchPatternInternal { get { return (MatchPattern)mMatchPatternBuilder.Pattern; } }

        public override bool IsPatternValid
        {
            get
            {
                // Invalid when empty, when equal to the main pattern, or when it is a lone Any
                // entry, which matches any name. The main builder is read only for a non-empty
                // pattern.
                return !MatchPattern.IsEmpty &&
                       !MatchPattern.Equals(MatchPatternInternal) &&  
                       !(MatchPattern.PatternEntries.Count() == 1 && MatchPattern.PatternEntries.First().Descriptor.EntryType == PatternEntryType.WordChars);
            }
        }

        public FoldersExcludeMatchPatternBuilder()
        {
            IsActive = false;
        }

        /// <summary>
        /// Can be set only once; a second call throws.
        /// </summary>
        public void SetMatchPatternBuilder(IMatchPatternBuilder<IFoldersMatchPattern> builder)
        {
            if (mMatchPatternBuilder == null)
                mMatchPatternBuilder = builder;
            else
                throw new InvalidOperationException("pattern builder is already set!");
        }
    }
}
