/*
 * Checks whether a file format can be shown and opens a modal window for comparing several images,
 * through one shared instance exported under two contracts. Show picks the window by file count:
 * two files open the differences viewer, three or more open the multi-image viewer. Each path
 * calls CloseIfAlreadyOpened, sets the main window as owner, sizes and initializes the window with
 * the source, passes it to OnToolOpened and then blocks in ShowDialog until it closes.
 */
using Connecter.IO;
using Connecter.Model;
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.Components.MultiImageViewer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPreviewToolPresenterService))]
    [Export(typeof(IMultiImageViewerPresenterService))]
    class MultiImageViewerPresenterService : 
            PreviewToolPresenterServiceBase<IMultiImageViewerPresenterService>,
            IMultiImageViewerPresenterService
    {
        [ImportingConstructor]
        public MultiImageViewerPresenterService(
            ICanShowImageInMultiImageViewerCondition condition,
            Services.IDispatcherService dispatcher) :
            base(dispatcher)
        {
            mCondiiton = condition;
        }

        public int MinImagesCount => MIN_IMAGES_COUNT;
        public int MaxImagesCount => MAX_IMAGES_COUNT;

        /// <summary>
        /// The format check is handed entirely to the condition the container supplied at
        /// construction.
        /// </summary>
        public bool CanShow(FileExtension format)
        {
            return mCondiiton.CanShow(format);
        }

        public OpenMultiImageViewerResult Show(MultipleFilesContentSource source)
        {
            OpenMultiImageViewerResult result = null;

            // With fewer than two files nothing opens and a NotOpened result is returned;
            // MaxImagesCount is not checked here.
            if (source.Count < MinImagesCount)
            {
                result = OpenMultiImageViewerResult.Failed(OpenMultiImageViewerStatus.NotOpened, OpenMultiImageViewerErrorCodes.LessThanMinImages);
            }
            else
            {
                // Example: a source with 2 files opens the differences window, while one with 3 or
                // 4 files opens the multi-image window.
                if (source.Count == 2)
                    OpenImageDifferencesViewerWindow(source);
                else
                    OpenMultiImageViewerWindow(source);

                // Successful is returned only after ShowDialog has returned, so the caller regains
                // control once the viewer window has closed.
                result = OpenMultiImageViewerResult.Successful();
            }

            return result;
        }

        void OpenImageDifferencesViewerWindow(MultipleFilesContentSource source)
        {
            CloseIfAlreadyOpened();
            
            var view = new Views.ImageDifferencesViewerWindow
            {
                Owner = Application.Current.MainWindow
            };

            view.InitDimensions();
            view.Initialize(source);

            OnToolOpened(view);
            view.ShowDialog();
        }

        void OpenMultiImageViewerWindow(MultipleFilesContentSource source)
        {
            CloseIfAlreadyOpened();

            var view = new Views.MultiImageViewerWindow
            {
                Owner = Application.Current.MainWindow
            };

            view.InitDimensions();
            // The multi-image window is also given the minimum count of 2, the same value that
            // MinImagesCount exposes.
            view.Initialize(source, MIN_IMAGES_COUNT);

            OnToolOpened(view);
            view.ShowDialog();
        }

        readonly ICanShowImageInMultiImageViewerCondition mCondiiton;

        private const int MIN_IMAGES_COUNT = 2;
        private const int MAX_IMAGES_COUNT = 4;
    }
}
