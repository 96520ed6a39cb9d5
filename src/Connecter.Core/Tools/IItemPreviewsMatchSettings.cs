/*
 * Settings for matching image files to items as previews. They cover the scope and directory
 * relation, and paired match and exclude patterns for folders, items and images. They also set the
 * file formats considered and what to do with existing previews. Changes are announced through
 * INotifyPropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;


namespace Connecter.Tools {
  public interface IItemPreviewsMatchSettings : INotifyPropertyChanged {
    bool IncludeSubrepositories { get; set; }

    AutoAssignPreviewsRepositoryMode RepositoryMode { get; set; }

    ItemPreviewMatchDirectoryMode DirectoryMode { get; set; }

    IFoldersMatchPattern FoldersMatchPattern { get; set; }

    IFoldersMatchPattern FoldersExcludePattern { get; set; }

    IItemsMatchPattern ItemsMatchPattern { get; set; }

    IItemsMatchPattern ItemsExcludePattern { get; set; }

    IImagesMatchPattern ImageFilesMatchPattern { get; set; }

    IImagesMatchPattern ImageFilesExcludePattern { get; set; }

    /// <summary>
    /// The supported format lists are get-only, while the chosen ItemsFileFormats and
    /// ImagesFileFormats are settable.
    /// </summary>
    IEnumerable<string> SupportedFileFormats { get; }

    IEnumerable<string> SupportedImageFileFormats { get; }

    IEnumerable<string> ItemsFileFormats { get; set; }

    IEnumerable<string> ImagesFileFormats { get; set; }

    ExistingPreviewsMode ExistingPreviewsMode { get; set; }

    bool AddNewPreviewsAsLast { get; set; }

    bool AutoHideImageFilesAfterAutoAssignedAsPreviews { get; set; }

    bool IncludeLatestVersionItemsOnly { get; set; }

    bool IncludeLatestVersionImagesOnly { get; set; }
  }
}
