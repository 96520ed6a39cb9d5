/*
 * Builds the exclude pattern for folders with the folder builder's entry types, and starts
 * inactive. It is linked once to an include builder so that an exclude pattern equal to the
 * include one is rejected. That link must be made before IsPatternValid is read.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using Connecter.Tools;

namespace Connecter.Model.Tools
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IExcludePatternBuilder<IFoldersMatchPattern>))]
    class FoldersExcludeMatchPatternBuilder : FoldersMatchPatternBuilder, IExcludePatternBuilder<IFoldersMatchPattern>
    {
        private IMatchPatternBuilder<IFoldersMatchPattern> mMatchPatternBuilder;

        private MatchPattern MatchPatternInternal => (MatchPattern)mMatchPatternBuilder.Pattern;

        /// <summary>
        /// The base constructor set IsActive to true; setting it here also marks the pattern the
        /// base already built as inactive.
        /// </summary>
        public FoldersExcludeMatchPatternBuilder()
            : base()
        {
            // Active state is given by IsActive setter
            IsActive = false;
        }

        /// <summary>
        /// The link is one-time: any later call throws InvalidOperationException.
        /// </summary>
        public void SetMatchPatternBuilder(IMatchPatternBuilder<IFoldersMatchPattern> builder)
        {
            if (mMatchPatternBuilder == null)
            {
                mMatchPatternBuilder = builder;
            }
            else
            {
                throw new InvalidOperationException("pattern builder is already set!");
            }
        }

        public override bool IsPatternValid
        {
            get
            {
                // A lone Name entry is rejected, but two entries where one is Name still pass.
                return
                    // is it empty?
                    !MatchPattern.IsEmpty
                    // is it same as include?
                    && !MatchPattern.Equals(MatchPatternInternal)
                    // is it not exacly *.*?
                    && (MatchPattern.PatternEntries.Count() != 1 || MatchPattern.PatternEntries.First().Descriptor.EntryType != PatternEntryType.Name);
            }
        }
    }
}
