/*
 * Edits the folder settings for auto-assign previews: the folder mode plus folder match and
 * exclude name patterns, with no file format list. The constructor reads the mode and both stored
 * patterns into the FolderMode property and two pattern builders, then links the exclude builder
 * to the match builder. OnApply runs the base apply steps first and then writes the folder mode
 * back.
 */
using Connecter.Composition;
using System.ComponentModel.Composition;
using Connecter.Components.AutoAssignPreviews;

namespace Connecter.ViewModels
{
  [PartCreationPolicy(CreationPolicy.NonShared)]
  [ExportViewModel("AutoAssignPreviewsFoldersSettingsViewModel")]
  internal class AutoAssignPreviewsFoldersSettingsViewModel :
    AutoAssignPreviewsPatternsViewModelBase
  {
    private readonly IItemPreviewsMatchSettings mMatchSettings;

    private ItemPreviewMatchFolderMode mFolderMode;
    public ItemPreviewMatchFolderMode FolderMode
    {
      get => mFolderMode;
      set
      {
        if (mFolderMode == value)
          return;

        mFolderMode = value;
        OnPropertyChanged(nameof(FolderMode));
      }
    }

    private readonly IMatchPatternBuilder<IFoldersMatchPattern> mMatchPatternBuilder;

    private readonly IExcludePatternBuilder<IFoldersMatchPattern> mExcludePatternBuilder;

    public override string Title => "Folders";

    protected override string MatchPatternTitle => "Only folders named";

    protected override string ExcludePatternTitle => "Ignore folders named";

    protected override PatternType PatternType => PatternType.Folders;

    protected override IMatchPatternBuilder MatchPatternBuilder => mMatchPatternBuilder;

    protected override IMatchPatternBuilder ExcludePatternBuilder => mExcludePatternBuilder;

    [ImportingConstructor]
    public AutoAssignPreviewsFoldersSettingsViewModel(
      IItemPreviewsMatchSettings matchSettings,
      IMatchPatternBuilder<IFoldersMatchPattern> matchPatternBuilder,
      IExcludePatternBuilder<IFoldersMatchPattern> excludePatternBuilder)
    {
      mMatchSettings = matchSettings;

      FolderMode = DirectoryModeToFolderMode(mMatchSettings.DirectoryMode);

      IFoldersMatchPattern matchPattern = mMatchSettings.FoldersMatchPattern;

      mMatchPatternBuilder = matchPatternBuilder;

      mMatchPatternBuilder.Initialize(matchPattern.PatternEntries, matchPattern.IsActive);

      IFoldersMatchPattern excludePattern = mMatchSettings.FoldersExcludePattern;

      mExcludePatternBuilder = excludePatternBuilder;

      mExcludePatternBuilder.Initialize(excludePattern.PatternEntries,
        excludePattern.IsActive);

      // Called after both builders are initialized, passing this instance's match builder.
      mExcludePatternBuilder.SetMatchPatternBuilder(mMatchPatternBuilder);
    }

    protected override void OnSetMatchPattern()
    {
      // Written even when the built pattern is empty, unlike the image and 3D file view models,
      // which keep the stored pattern in that case.
      mMatchSettings.FoldersMatchPattern = mMatchPatternBuilder.Pattern;
    }

    protected override void OnSetExcludePattern()
    {
      mMatchSettings.FoldersExcludePattern = mExcludePatternBuilder.Pattern;
    }

    protected override void OnApply()
    {
      base.OnApply();

      mMatchSettings.DirectoryMode = FolderModeToDirectoryMode(FolderMode);
    }

    private ItemPreviewMatchFolderMode DirectoryModeToFolderMode(
      ItemPreviewMatchDirectoryMode dirMode)
    {
      // A plain numeric cast: each member maps to the directory mode member with the same
      // underlying value, and an undefined number passes through unchanged instead of failing.
      return (ItemPreviewMatchFolderMode)dirMode;
    }

    private ItemPreviewMatchDirectoryMode FolderModeToDirectoryMode(
      ItemPreviewMatchFolderMode folderMode)
    {
      // The reverse of DirectoryModeToFolderMode, so a round trip returns the same underlying
      // value.
      return (ItemPreviewMatchDirectoryMode)folderMode;
    }
  }
}
