/*
 * Enums for auto-assigning previews: folder scope, where a preview may sit relative to its item,
 * how existing previews are handled, and run state. A view model exposes a close request.
 */
using Connecter.Model.Items;

namespace Connecter.ViewModels
{
    public enum AutoAssignPreviewsRepositoryMode { AllFolders, SelectedFolder }
    public enum ItemPreviewMatchFolderMode { None, SameFolder, Subfolders, SameLevelFolders, ParentFolder }
    public enum ExistingImagePreviewsMode { RemoveExistingPreviews, KeepExistingPreviews, IgnoreItemsWithExistingPreviews }
    public enum AutoAssignPreviewsState { None, Cancelled, Errored, Running, Paused, Finished }

    public interface IAutoAssignPreviewsViewModel
    {
        IViewModelRequest CloseWindowRequest { get; }
    }
}
