/*
 * Edits the auto-assign settings for image files: match and exclude name patterns, the image
 * latest-version-only flag and the selected image formats. The constructor loads each value from
 * the injected settings into two pattern builders, the inherited flag and a private list. The base
 * class's OnApply writes them back through OnSetMatchPattern, OnSetExcludePattern and OnSetFormats
 * in that order. It reads and writes the image-specific settings members, which are separate from
 * the ones for item files.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Components.AutoAssignPreviews;
using Connecter.Composition;

namespace Connecter.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("AutoAssignPreviewsImageFilesSettingsViewModel")]
    internal class AutoAssignPreviewsImageFilesSettingsViewModel :
      AutoAssignPreviewsFileFormatsAndPatternsViewModelBase
    {
        private readonly IItemPreviewsMatchSettings mMatchSettings;

        /// <summary>
        /// Mutable copy of the selected image formats, changed in place by the file formats view
        /// model as rows are checked or unchecked.
        /// </summary>
        private readonly List<string> mExtensions;
        private readonly IEnumerable<string> mAllExtensions;

        private readonly IMatchPatternBuilder<IImagesMatchPattern> mMatchPatternBuilder;
        private readonly IExcludePatternBuilder<IImagesMatchPattern> mExcludePatternBuilder;

        public override string Title
        {
            get { return "Images"; }
        }

        protected override string MatchPatternTitle
        {
            get { return "Image file names"; }
        }

        protected override string ExcludePatternTitle
        {
            get { return "Ignore image files named"; }
        }

        protected override string FileFormatsTitle
        {
            get { return "Image file formats"; }
        }

        protected override PatternType PatternType
        {
            get { return PatternType.Images; }
        }

        protected override IList<string> Extensions
        {
            get { return mExtensions; }
        }

        protected override IEnumerable<string> AllExtensions
        {
            get { return mAllExtensions; }
        }

        protected override IMatchPatternBuilder MatchPatternBuilder
        {
            get { return mMatchPatternBuilder; }
        }

        protected override IMatchPatternBuilder ExcludePatternBuilder
        {
            get { return mExcludePatternBuilder; }
        }

        [ImportingConstructor]
        public AutoAssignPreviewsImageFilesSettingsViewModel(
          IItemPreviewsMatchSettings matchSettings,
          IMatchPatternBuilder<IImagesMatchPattern> matchPatternBuilder,
          IExcludePatternBuilder<IImagesMatchPattern> excludePatternBuilder)
        {
            mMatchSettings = matchSettings;

            IImagesMatchPattern matchPattern = mMatchSettings.ImageFilesMatchPattern;

            mMatchPatternBuilder = matchPatternBuilder;
            mMatchPatternBuilder.Initialize(matchPattern.PatternEntries, matchPattern.IsActive);

            IncludeLatestVersionFilesOnly = mMatchSettings.IncludeLatestVersionImagesOnly;

            IImagesMatchPattern excludePattern = mMatchSettings.ImageFilesExcludePattern;

            mExcludePatternBuilder = excludePatternBuilder;
            mExcludePatternBuilder.Initialize(excludePattern.PatternEntries,
              excludePattern.IsActive);

            // Links the builders after both are initialized from the stored patterns.
            mExcludePatternBuilder.SetMatchPatternBuilder(mMatchPatternBuilder);

            mExtensions = mMatchSettings.ImagesFileFormats.ToList();
            // Array of all supported image formats; one checkbox row is built for each entry.
            mAllExtensions = mMatchSettings.SupportedImageFileFormats.ToArray();
        }

        protected override void OnSetMatchPattern()
        {
            IImagesMatchPattern buildPattern = mMatchPatternBuilder.Pattern;

            // An empty built pattern keeps the stored match pattern. The exclude pattern is
            // written even when empty, and the latest-version flag is saved either way.
            if (!buildPattern.IsEmpty)
            {
                mMatchSettings.ImageFilesMatchPattern = buildPattern;
            }

            mMatchSettings.IncludeLatestVersionImagesOnly = IncludeLatestVersionFilesOnly;
        }

        protected override void OnSetExcludePattern()
        {
            mMatchSettings.ImageFilesExcludePattern = mExcludePatternBuilder.Pattern;
        }

        protected override void OnSetFormats()
        {
            // Saves the list as the format rows left it, with kept entries in their original order
            // and newly checked ones appended.
            mMatchSettings.ImagesFileFormats = Extensions.ToArray();
        }
    }
}
