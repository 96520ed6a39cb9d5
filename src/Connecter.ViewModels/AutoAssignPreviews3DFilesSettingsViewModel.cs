/*
 * Edits the auto-assign settings for 3D item files: match and exclude name patterns, the
 * latest-version-only flag and the selected file formats. The constructor reads each value from
 * the injected settings into two pattern builders, the inherited flag and a private list of
 * formats, so edits stay local until applied. On apply, the base class calls OnSetMatchPattern,
 * OnSetExcludePattern and OnSetFormats in that order, and each one writes its part back to the
 * same settings object.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Components.AutoAssignPreviews;
using Connecter.Composition;

namespace Connecter.ViewModels
{
    [ExportViewModel("AutoAssignPreviews3DFilesSettingsViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class AutoAssignPreviews3DFilesSettingsViewModel :
      AutoAssignPreviewsFileFormatsAndPatternsViewModelBase
    {
        private readonly IItemPreviewsMatchSettings mMatchSettings;

        /// <summary>
        /// Mutable copy of the selected formats. The file formats view model adds and removes
        /// entries in this same list as rows are checked, and OnSetFormats writes its contents
        /// back.
        /// </summary>
        private readonly List<string> mExtensions;
        private readonly IEnumerable<string> mAllExtensions;

        private readonly IMatchPatternBuilder<IItemsMatchPattern> mMatchPatternBuilder;
        private readonly IExcludePatternBuilder<IItemsMatchPattern> mExcludePatternBuilder;

        public override string Title
        {
            get { return "3d files"; }
        }

        protected override string MatchPatternTitle
        {
            get { return "3d file names"; }
        }

        protected override string ExcludePatternTitle
        {
            get { return "Ignore 3d files named"; }
        }

        protected override string FileFormatsTitle
        {
            get { return "3d file formats"; }
        }

        protected override PatternType PatternType
        {
            get { return PatternType.Models; }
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
        public AutoAssignPreviews3DFilesSettingsViewModel(IItemPreviewsMatchSettings matchSettings,
            IMatchPatternBuilder<IItemsMatchPattern> matchPatternBuilder,
            IExcludePatternBuilder<IItemsMatchPattern> excludePatternBuilder)
        {
            mMatchSettings = matchSettings;

            IItemsMatchPattern matchPattern = mMatchSettings.ItemsMatchPattern;

            mMatchPatternBuilder = matchPatternBuilder;

            // Seeds the builder with the stored entries and the active flag, so editing starts
            // from the saved match pattern.
            mMatchPatternBuilder.Initialize(matchPattern.PatternEntries,
              matchPattern.IsActive);

            IncludeLatestVersionFilesOnly = mMatchSettings.IncludeLatestVersionItemsOnly;

            IItemsMatchPattern excludePattern = mMatchSettings.ItemsExcludePattern;

            mExcludePatternBuilder = excludePatternBuilder;

            mExcludePatternBuilder.Initialize(excludePattern.PatternEntries,
              excludePattern.IsActive);

            // Done after both builders are initialized. The exclude builder receives a reference
            // to this view model's own match builder.
            mExcludePatternBuilder.SetMatchPatternBuilder(mMatchPatternBuilder);

            mExtensions = mMatchSettings.ItemsFileFormats.ToList();
            // Snapshot of every supported format; the file formats view model builds one checkbox
            // row for each entry.
            mAllExtensions = mMatchSettings.SupportedFileFormats.ToArray();
        }

        protected override void OnSetMatchPattern()
        {
            IItemsMatchPattern buildPattern = mMatchPatternBuilder.Pattern;

            // An empty built match pattern leaves the stored one as it was, whereas the exclude
            // pattern below is written even when empty. The latest-version flag is saved either
            // way.
            if (!buildPattern.IsEmpty)
            {
                mMatchSettings.ItemsMatchPattern = mMatchPatternBuilder.Pattern;
            }

            mMatchSettings.IncludeLatestVersionItemsOnly = IncludeLatestVersionFilesOnly;
        }

        protected override void OnSetExcludePattern()
        {
            mMatchSettings.ItemsExcludePattern = mExcludePatternBuilder.Pattern;
        }

        protected override void OnSetFormats()
        {
            mMatchSettings.ItemsFileFormats = Extensions.ToArray();
        }
    }
}
