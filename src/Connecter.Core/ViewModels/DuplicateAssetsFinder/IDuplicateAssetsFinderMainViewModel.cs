/*
 * The duplicate finder's main window: its visibility, the state of its file format dropdowns, and
 * requests it raises to show the process and results views.
 */
namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    public interface IDuplicateAssetsFinderMainViewModel
    {
        bool ShowWindow { get; set; }
        bool HasFileFormatsDropDownOpened { get; }
        IViewModelRequest<IDuplicateAssetsFinderProcessViewModel> ShowProcessRequest { get; }
        IViewModelRequest<IDuplicateAssetsFinderResultsViewModel> ShowResultsRequest { get; }

        void CloseOpenedFileFormatsDropdowns();
    }
}
