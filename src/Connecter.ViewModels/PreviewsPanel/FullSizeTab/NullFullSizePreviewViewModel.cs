/*
 * Implements the full-size preview contract with no behaviour, shared through Instance. The state
 * stays NotLoaded, the other properties stay null or false, and Start, HandleFileChangedInFS and
 * Dispose do nothing. Code can therefore hold this object where a full-size preview view model is
 * expected without checking for null.
 */
using System;
using System.Windows.Media.Imaging;
using Connecter.IO;
using sybelio.ComponentModel;

namespace Connecter.ViewModels.PreviewsPanel.FullSizeTab
{
    internal class NullFullSizePreviewViewModel : IFullSizePreviewViewModel, IDisposable
    {
        /// <summary>
        /// The private constructor makes this the only instance.
        /// </summary>
        public static readonly NullFullSizePreviewViewModel Instance = new NullFullSizePreviewViewModel();

        private NullFullSizePreviewViewModel()
        {
            PreviewState = FullSizePreviewState.NotLoaded;
        }

        public Model.BusinessObjects.IBaseItem Asset
        {
            get;
            private set;
        }

        public void Start()
        {

        }

        /// <summary>
        /// Never raised, so subscribers are never called.
        /// </summary>
        public event sybelio.SingleValueArgsEventHandler<string> LoadingPreviewFailed;

        public string AssetName
        {
            get;
            private set;
        }

        public string PreviewName
        {
            get;
            private set;
        }

        public bool IsLoading
        {
            get;
            private set;
        }

        public BitmapSource FullSizeImage
        {
            get;
            private set;
        }

        public FullSizePreviewState PreviewState
        {
            get;
            private set;
        }

        public void HandleFileChangedInFS(FilePath filePath)
        {
        }

        public void Dispose()
        {
        }
    }
}
