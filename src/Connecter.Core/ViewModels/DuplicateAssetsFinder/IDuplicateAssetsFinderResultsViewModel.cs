/*
 * The duplicate results view: an observable list of the selected result rows and a command that
 * clears the search string.
 */
using sybelio.Collections;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    public interface IDuplicateAssetsFinderResultsViewModel
    {
        DelegateCommand ClearSearchStringCommand { get; }
        ObservableCollectionEx<IDuplicateAssetsFinderResultsGroupResultViewModel> SelectedResults { get; }
    }
}
