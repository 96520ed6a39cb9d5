using System.ComponentModel.Composition;
using System.Windows;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Views;

namespace Connecter.Components.TileViewer
{
    /// <summary>
    /// Opens the tile viewer window, owned by the main window, on an item, a file, bitmap data or
    /// an archive entry. One tile viewer is open at a time: showing another closes the open one.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPreviewToolPresenterService))]
    [Export(typeof(ITileViewerPresenterService))]
    internal class TileViewerPresenterService :
            PreviewToolPresenterServiceBase<ITileViewerPresenterService>,
            ITileViewerPresenterService
    {
        [ImportingConstructor]
        public TileViewerPresenterService(ICanShowTileViewerCondition condition, IDispatcherService dispatcher)
            : base(dispatcher)
        {
            mCondition = condition;
        }

        public bool CanShow(FilePath filePath)
        {
            return mCondition.CanShow(filePath);
        }

        public bool CanShow(IBaseItem item)
        {
            return mCondition.CanShow(item);
        }

        public bool CanShow(FileExtension fileExtension)
        {
            return mCondition.CanShow(fileExtension);
        }

        public void Show(FilePath filePath)
        {
            Show(FileContentSource.For(filePath));
        }

        public void Show(IBaseItem item)
        {
            Show(FileContentSource.For(item));
        }

        public void Show(BitmapFromFileData data)
        {
            Show(FileContentSource.For(data));
        }

        public void Show(ArchiveEntryPath archiveEntryPath)
        {
            Show(FileContentSource.For(archiveEntryPath));
        }

        private void Show(FileContentSource contentSource)
        {
            CloseIfAlreadyOpened();

            var window = new TileViewerWindow
            {
                Owner = Application.Current.MainWindow
            };

            window.InitDimensions();
            window.Initialize(contentSource);

            OnToolOpened(window);
            window.Show();
        }

        readonly ICanShowTileViewerCondition mCondition;
    }
}
