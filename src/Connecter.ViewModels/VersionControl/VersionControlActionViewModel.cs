/*
 * Wraps one version control queue action for display, exposing its file name, a formatted file
 * size and a preview thumbnail. Thumbnail fetching and lightbox opening are delegated to services
 * held by the parent queue view model, and the parent's cancellation token is passed to the
 * preview fetch. The size is set at construction if it is already known, and again whenever the
 * action raises FileSizeCalculated. That event is unsubscribed on dispose.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.ViewModels.Previews;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.Components.Lightbox;

namespace Connecter.ViewModels.VersionControl
{
    internal class VersionControlActionViewModel : ActionInQueueViewModel<IVersionControlItemAction>
    {
        private readonly VersionControlSyncQueueViewModel mParent;


        private string mSize;


        /// <summary>
        /// Appending an empty string turns a null file name into an empty string for binding.
        /// </summary>
        public string Filename => Action.Item.FileName + string.Empty;


        public string Size
        {
            get => mSize;
            private set
            {
                if (mSize == value)
                    return;

                mSize = value;
                OnPropertyChanged();
            }
        }


        public PreviewThumbnailViewModel ThumbnailViewModel { get; private set; }


        public VersionControlActionViewModel(VersionControlSyncQueueViewModel parent, IVersionControlItemAction action) : base(parent, action)
        {
            mParent = parent;

            ThumbnailViewModel = new PreviewThumbnailViewModel(GetThumbnailAsync, OpenInLightbox);

            Refresh();

            Action.FileSizeCalculated += OnActionFileSizeCalculatedEventHandler;
        }


        /// <summary>
        /// The thumbnail load is started when the view loads, not at construction.
        /// </summary>
        protected override void OnViewLoaded() => ThumbnailViewModel.LoadThumbnailIfNotLoaded();


        private void OpenInLightbox() => mParent.LightboxPresenterService.ShowAsync(Action.Item);


        private Task<BitmapSource> GetThumbnailAsync() => mParent.ItemPreviewsManager.GetMainPreviewThumbnailAsync(Action.Item, mParent.Cancellation);


        protected override void Refresh()
        {
            base.Refresh();

            RefreshFileSize();
        }


        private void RefreshFileSize()
        {
            // A size of zero or less leaves Size unchanged, so it stays null until the first
            // positive value arrives, instead of showing a formatted zero.
            if (Action.FileSize > 0)
                Size = FileAttributesFormatter.FormatFileSize(Action.FileSize);
        }


        /// <summary>
        /// The refresh is handed to the dispatcher service to run when the application is idle,
        /// instead of running inside the event handler.
        /// </summary>
        private void OnActionFileSizeCalculatedEventHandler(object sender, EventArgs e) => mParent.DispatcherService.OnApplicationIdle(() => RefreshFileSize());


        protected override void OnDispose()
        {
            base.OnDispose();

            Action.FileSizeCalculated -= OnActionFileSizeCalculatedEventHandler;
        }
    }
}
