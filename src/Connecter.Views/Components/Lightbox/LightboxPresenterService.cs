using System;
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Views;

namespace Connecter.Components.Lightbox
{
    /// <summary>
    /// Opens the lightbox window, owned by the main window, on what it is given to browse. One
    /// lightbox is open at a time: showing another content closes the open one first. The onClosed
    /// callback runs when the window closes.
    /// </summary>
    [Export(typeof(ILightboxPresenterService))]
    [Export(typeof(IPreviewToolPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class LightboxPresenterService : PreviewToolPresenterServiceBase<ILightboxPresenterService>, ILightboxPresenterService
    {
        [ImportingConstructor]
        public LightboxPresenterService(IDispatcherService dispatcher)
            : base(dispatcher)
        {
        }

        public bool IsLightboxOpened => IsToolOpened;

        public void Show(FilePath filePath, Action onClosed = null)
        {
            Show(window => window.Initialize(filePath), onClosed);
        }

        public void Show(BitmapFromFileData bitmapData, Action onClosed = null)
        {
            Show(window => window.Initialize(bitmapData), onClosed);
        }

        public void Show(LightboxFilesSequence sequence, Action onClosed = null)
        {
            Show(window => window.Initialize(sequence), onClosed);
        }

        public void Show(LightboxArchiveEntriesSequence sequence, Action onClosed = null)
        {
            Show(window => window.Initialize(sequence), onClosed);
        }

        public void Show(ILightboxSequence sequence, Action onClosed = null)
        {
            Show(sequence, 0, onClosed);
        }

        public void Show(ILightboxSequence sequence, int previewIndex, Action onClosed = null)
        {
            Show(window => window.Initialize(sequence, previewIndex), onClosed);
        }

        public void Show(IContainsPreviews obj, int previewIndex, Action onClosed = null)
        {
            Show(window => window.Initialize(obj, previewIndex), onClosed);
        }

        private void Show(Action<LightboxWindow> initialize, Action onClosed)
        {
            CloseIfAlreadyOpened();

            var window = new LightboxWindow();
            window.Owner = Application.Current.MainWindow;
            window.InitDimensions();
            initialize(window);

            if (onClosed != null)
                window.Closed += (o, e) => onClosed();

            OnToolOpened(window);
            window.Show();
        }
    }
}
