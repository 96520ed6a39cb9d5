/*
 * Turns a batch of item-and-images pairs into match pattern pairs, building each through its own
 * BuildMatchPatternAction. The batch fails as a whole when no pair is non-empty or when any
 * non-empty pair comes back Invalid. Otherwise it succeeds with one PreviewsMatchPatternPair per
 * non-empty pair, in input order. PreviewMatchPatternPairResult carries either a built pair with
 * Valid status or the shared Invalid instance.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Connecter.Components.FilenameAnalizer;

namespace Connecter.Components.AutoAssignPreviews {
    /// <summary>
    /// MEF shares one service instance among importers; its only state is the analyzer.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPatternBuilderService))]
    class PatternBuilderService : IPatternBuilderService {
        private readonly IFilenameAnalizer mFilenameAnalizer;

        [ImportingConstructor]
        public PatternBuilderService(IFilenameAnalizer filenameAnalizer)
        {
            mFilenameAnalizer = filenameAnalizer;
        }

        public PatternBuilderServiceResult Build(IEnumerable<FileWithImagesPair> fileWithImagesPairs)
        {
            // An empty sequence, or one whose pairs are all empty, fails at once; empty pairs
            // inside a valid batch are skipped.
            if (fileWithImagesPairs.Any(p => p.IsNotEmpty))
            {
                var previewMatchPatternPairs = new List<PreviewsMatchPatternPair>();
                foreach (FileWithImagesPair fileWithImagesPair in fileWithImagesPairs)
                {
                    if (fileWithImagesPair.IsNotEmpty)
                    {
                        PreviewMatchPatternPairResult result = BuildMatchPattern(fileWithImagesPair);
                        // One invalid pair fails the whole batch, and the patterns built so far
                        // are discarded.
                        if (result.Status == PatternPairResultStatus.Invalid)
                        {
                            return PatternBuilderServiceResult.Failed;
                        }
                        previewMatchPatternPairs.Add(result.PreviewsMatchPatternPair);
                    }
                }
                return PatternBuilderServiceResult.OK(previewMatchPatternPairs);
            }
            return PatternBuilderServiceResult.Failed;
        }

        private PreviewMatchPatternPairResult BuildMatchPattern(FileWithImagesPair fileWithImagesPair)
        {
            // A new action is made for each pair, because the action's options objects are changed
            // during Execute and become part of that pair's result.
            var buildMatchPattern = new BuildMatchPatternAction(mFilenameAnalizer, fileWithImagesPair);
            return buildMatchPattern.Execute();
        }

    }

    class PreviewMatchPatternPairResult
    {
        /// <summary>
        /// This shared instance holds a null pair, so callers check Status before reading
        /// PreviewsMatchPatternPair.
        /// </summary>
        public static readonly PreviewMatchPatternPairResult Invalid = new PreviewMatchPatternPairResult(null, PatternPairResultStatus.Invalid);

        public static PreviewMatchPatternPairResult Valid(PreviewsMatchPatternPair pair)
        {
            return new PreviewMatchPatternPairResult(pair, PatternPairResultStatus.Valid);
        }

        public PreviewsMatchPatternPair PreviewsMatchPatternPair { get; private set; }
        
        public PatternPairResultStatus Status { get; private set; }

        public PreviewMatchPatternPairResult(PreviewsMatchPatternPair pair, PatternPairResultStatus status)
        {
            PreviewsMatchPatternPair = pair;
            Status = status;
        }
    }
}
