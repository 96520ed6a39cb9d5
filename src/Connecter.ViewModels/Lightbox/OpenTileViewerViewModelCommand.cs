/*
 * Opens the tile viewer for whatever the lightbox currently shows. ExecuteCommand switches on the
 * context type and hands the item, file path, bitmap data or archive entry path to the matching
 * Show overload. SupportsContext gates the command by asking the same presenter service's CanShow
 * about the same source, except for bitmaps. Web products and unlisted types neither open anything
 * nor count as supported.
 */
using Connecter.Components.TileViewer;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Lightbox
{
    /// <summary>
    /// Opens the tiling viewer for an item, a file, an in-memory bitmap or an archive entry.
    /// </summary>
    internal class OpenTileViewerViewModelCommand : LightboxItemsCommandBase
    {
        private readonly ITileViewerPresenterService mTileViewerPresenterService;
        
        public OpenTileViewerViewModelCommand(LightboxViewModel lightboxViewModel, ITileViewerPresenterService tileViewerPresenterService) : 
            base("Tile Image", IconConfigurations.TileImage, lightboxViewModel)
        {
            this.mTileViewerPresenterService = tileViewerPresenterService;
        }

        protected override void ExecuteCommand()
        {
            // The switch reads its type from this snapshot, but each case reads the lightbox's
            // Context again to get its data.
            var currentContext = mLightboxViewModel.Context;

            switch (currentContext.Type)
            {
                case LightboxContextType.Item:
                    this.mTileViewerPresenterService.Show(mLightboxViewModel.Context.Item);
                    break;
                case LightboxContextType.File:
                    this.mTileViewerPresenterService.Show(mLightboxViewModel.Context.FileData.FilePath);
                    break;
                case LightboxContextType.Bitmap:
                    this.mTileViewerPresenterService.Show(mLightboxViewModel.Context.BitmapData);
                    break;
                case LightboxContextType.ArchiveEntry:
                    this.mTileViewerPresenterService.Show(mLightboxViewModel.Context.ArchiveEntryPath);
                    break;
                // Web products fall through to default, so executing in that context opens
                // nothing.
                case LightboxContextType.WebProduct:
                default:
                    break;
            }
        }

        protected override bool SupportsContext(LightboxContext context)
        {
            switch (context.Type)
            {
                case LightboxContextType.Item:
                    // Item and archive-entry cases read the context argument.
                    return mTileViewerPresenterService.CanShow(context.Item);
                case LightboxContextType.File:
                    return mTileViewerPresenterService.CanShow(context.FileData.FilePath);
                case LightboxContextType.Bitmap:
                    // Bitmap data is always accepted with no further check.
                    return true;
                case LightboxContextType.ArchiveEntry:
                    // An archive entry is judged by its file extension alone; the entry's contents
                    // are not checked here.
                    return mTileViewerPresenterService.CanShow(context.ArchiveEntryPath.FileExtension);
                case LightboxContextType.WebProduct:
                // Any context type not listed above also makes the command unavailable.
                default:
                    return false;
            }
        }
    }
}
