/*
 * Contract for the tile viewer: CanShow checks an item, a path or an extension, and Show opens a
 * path, an item, bitmap data or an archive entry.
 */
namespace Connecter.Components.TileViewer
{
    using System.Windows;

    public interface ITileViewerPresenterService : IPreviewToolPresenterService
    {
        bool CanShow(Connecter.IO.FilePath filePath);

        bool CanShow(Connecter.Model.BusinessObjects.IBaseItem item);

        bool CanShow(Connecter.IO.FileExtension fileExtension);

        void Show(Connecter.IO.FilePath filePath);

        void Show(Connecter.Model.BusinessObjects.IBaseItem item);

        void Show(Connecter.BitmapFromFileData data);

        void Show(Connecter.ArchiveEntryPath archiveEntryPath);
    }
}
