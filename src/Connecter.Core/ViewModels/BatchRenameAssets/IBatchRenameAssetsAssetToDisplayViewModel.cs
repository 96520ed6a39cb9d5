/*
 * Describes one asset row in a batch rename list. It holds the asset with its current and new file
 * names, a display form of each, its file and directory paths, selection, view-loaded and hover
 * flags, and a settable rename status. Calls enter edit mode, switch preview display, rename the
 * asset and undo; rename and undo run asynchronously.
 */
using System.Threading.Tasks;
using Connecter.Components.BatchRenameAssets;
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.ViewModels.BatchRenameAssets
{
    public interface IBatchRenameAssetsAssetToDisplayViewModel
    {
        IBaseItem Asset { get; }
        bool IsSelected { get; set; }
        bool IsViewLoaded { get; set; }
        bool IsMouseOverFileName { get; set; }
        bool IsInEditMode { get; }
        bool CanUndo { get; }

        FileName FileName { get; }
        string FileNameToDisplay { get; }

        string NewFileName { get; set; }
        string NewFileNameToDisplay { get; }

        FilePath FilePath { get; }
        DirectoryPath DirectoryPath { get; }

        BatchRenameAssetsResultType Status { get; set; }
        bool ShouldShowViewModel();

        void ShowPreviewsChanged(bool showPreviews);

        void GoToEditMode();

        Task RenameAssetAsync();
        Task UndoAsync();
    }
}
