/*
 * Predicate that decides whether the tile viewer can show an item, a file path or an extension.
 */
namespace Connecter.Components.TileViewer
{
    using Connecter.Model.BusinessObjects;

    public interface ICanShowTileViewerCondition
    {
        bool CanShow(IBaseItem item);

        bool CanShow(Connecter.IO.FilePath filePath);

        bool CanShow(Connecter.IO.FileExtension fileExtension);
    }
}
