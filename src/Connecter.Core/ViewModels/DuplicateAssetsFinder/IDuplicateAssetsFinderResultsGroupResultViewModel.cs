/*
 * One file row inside a duplicate results group. It exposes the row's name, path, content type and
 * alternation index, along with selection, view-loaded and hover flags and a check for whether to
 * show it.
 */
using Connecter.Components.DuplicateAssetsFinder;
using Connecter.IO;

namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    public interface IDuplicateAssetsFinderResultsGroupResultViewModel
    {
        int AlternationIndex { get; }
        bool IsSelected { get; set; }
        ComparisonResultAssetContentType ContentType { get; }
        string FileName { get; }
        FilePath FilePath { get; }
        bool IsViewLoaded { get; set; }
        bool IsMouseOverFileName { get; set; }

        bool ShouldShowViewModel();
    }
}
