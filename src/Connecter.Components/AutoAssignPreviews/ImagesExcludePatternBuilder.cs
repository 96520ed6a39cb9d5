/*
 * Exclude-side builder for image patterns. It inherits the image entry choices and starts with
 * IsActive false. It is tied once to the image include builder, and its pattern is accepted only
 * when it differs from that builder's pattern.
 */
using Connecter.IO;
using System;
using System.Linq;
using System.ComponentModel.Composition;

namespace Connecter.Components.AutoAssignPreviews
{
    [Export(typeof(IExcludePatternBuilder<IImagesMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ImagesExcludePatternBuilder : ImagesMatchPatternBuilder, IExcludePatternBuilder<IImagesMatchPattern>
    {
        private IMatchPatternBuilder<IImagesMatchPattern> mMatchPatternBuilder;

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
                // Equality comes from MatchPattern.Equals, so a pattern with the same entries as
                // the include pattern still counts as invalid here. A lone WordChars entry is also
                // rejected.
                return !MatchPattern.IsEmpty && !MatchPattern.Equals(MatchPatternInternal)
                    && !(MatchPattern.PatternEntries.Count() == 1 
                        && MatchPattern.PatternEntries.First().Descriptor.EntryType == PatternEntryType.WordChars);
            }
        }

        public ImagesExcludePatternBuilder()
        {
            IsActive = false;
        }

        public void SetMatchPatternBuilder(IMatchPatternBuilder<IImagesMatchPattern> builder)
        {
            // One-time pairing: MatchPatternInternal reads this builder, so the pairing must
            // happen before IsPatternValid is read on a non-empty pattern.
            if (mMatchPatternBuilder == null)
                mMatchPatternBuilder = builder;
            else
                throw new InvalidOperationException("pattern builder is already set!");
        }
    }
}
