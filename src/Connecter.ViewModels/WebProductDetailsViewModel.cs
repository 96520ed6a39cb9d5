/*
 * Runs one product details window. Services arrive through the importing constructor, and the
 * product arrives later through Initialize. Initialize is the only place that builds the gallery,
 * description and files tab view models, and it does so only for IDCWebProduct. Changing tabs goes
 * through SelectedTabIndex, which loads gallery previews whenever tab 0 is chosen. When the window
 * lifetime service reports the window closed, IsDetailsWindowClosed is set and each tab is
 * disposed; the files tab reads that flag and MessageDialog before it shows any dialog.
 */
using Connecter.Composition;
using Connecter.Components.Lightbox;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Services;
using sybelio.Linq;
using sybelio.Presentation.WPF;
using sybelio.Presentation.WPF.Commands;
using System.ComponentModel.Composition;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
    /// <summary>
    /// A new instance is made for each details window, since each window shows its own product.
    /// </summary>
    [ExportViewModel("WebProductDetailsViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WebProductDetailsViewModel : BaseViewModel, IWebProductDetailsViewModel
    {
        readonly IMessageMediator mMessageMediator;
        readonly ILightboxPresenterService mLightBoxService;
        readonly IWindowLifetimeService mWindowLifetimeService;
        readonly IMessageDialog mMessageDialog;
        
        /// <summary>
        /// Stays null until Initialize, so members test mIsInitialized instead of this field.
        /// </summary>
        IWebProduct mWebProduct;

        /// <summary>
        /// Set once in Initialize and never reset; Name, the web-page command and its CanExecute
        /// all depend on it.
        /// </summary>
        bool mIsInitialized;
        /// <summary>
        /// The setter is private, so only OnDetailsWindowClosed can turn this on, and nothing turns
        /// it off again.
        /// </summary>
        internal bool IsDetailsWindowClosed { get; private set; }

        DelegateCommand mOpenProductWebPageCommand;

        /// <summary>
        /// Tab view models show their info and error messages through this shared dialog service
        /// instead of holding their own.
        /// </summary>
        internal IMessageDialog MessageDialog
        {
            get { return mMessageDialog; }
        }

        public string Name
        {
            get
            {
                // Bindings can read this before Initialize has run; an empty name stops a null
                // dereference.
                if (!mIsInitialized)
                    return "";

                return mWebProduct.Name;
            }
        }
        public System.Windows.Input.ICommand OpenProductWebPageCommand
        {
            get { return mOpenProductWebPageCommand; }
        }
        /// <summary>
        /// Repeats the CanOpenProductWebPage test, so a direct call before Initialize returns
        /// instead of dereferencing a null product.
        /// </summary>
        void OpenProductWebPageAction()
        {
            if (!mIsInitialized)
                return;

            Connecter.WindowsUtils.TryOpenUrl(mWebProduct.Link);
        }
        /// <summary>
        /// Stays false until Initialize calls RaiseCanExecuteChanged, which makes bound controls
        /// ask again.
        /// </summary>
        bool CanOpenProductWebPage()
        {
            return mIsInitialized;
        }

        int mSelectedTabIndex;
        public int SelectedTabIndex
        {
            get { return mSelectedTabIndex; }
            set
            {
                // Returning when the value is unchanged avoids repeated change notifications and
                // repeated tab work.
                if (mSelectedTabIndex == value)
                    return;

                mSelectedTabIndex = value;
                OnPropertyChanged("SelectedTabIndex");

                // Runs after the change notification, so the view already shows the new tab when
                // its preview loading starts.
                OnSelectedTabIndexChanged(value);
            }
        }
        void OnSelectedTabIndexChanged(int newValue)
        {
            // The null check covers selection before Initialize and products that are not DC.
            // InitializePreviews runs again every time the user comes back to tab 0.
            if (newValue == 0 && mGalleryTabViewModel != null)
            {
                mGalleryTabViewModel.InitializePreviews();
            }
        }

        /// <summary>
        /// The tab properties have private setters that raise change notifications, so the view
        /// picks up the view models that Initialize creates after binding.
        /// </summary>
        WebProductDetailsGalleryViewModelBase mGalleryTabViewModel;
        public WebProductDetailsGalleryViewModelBase GalleryTabViewModel
        {
            get { return mGalleryTabViewModel; }
            private set
            {
                mGalleryTabViewModel = value;
                OnPropertyChanged("GalleryTabViewModel");
            }
        }
        WebProductDetailsDescriptionViewModelBase mDescriptionTabViewModel;
        public WebProductDetailsDescriptionViewModelBase DescriptionTabViewModel
        {
            get { return mDescriptionTabViewModel; }
            private set
            {
                mDescriptionTabViewModel = value;
                OnPropertyChanged("DescriptionTabViewModel");
            }
        }
        WebProductDetailsFilesViewModelBase mFilesTabViewModel;
        public WebProductDetailsFilesViewModelBase FilesTabViewModel
        {
            get { return mFilesTabViewModel; }
            private set
            {
                mFilesTabViewModel = value;
                OnPropertyChanged("FilesTabViewModel");
            }
        }
        [ImportingConstructor]
        public WebProductDetailsViewModel(IMessageDialog messageDialog,
                   ILightboxPresenterService lightboxPresenterService,
                   IWindowLifetimeService windowLifetimeService,
                   IMessageMediator messageMediator)
        {
            mMessageDialog = messageDialog;
            mLightBoxService = lightboxPresenterService;
            mWindowLifetimeService = windowLifetimeService;
            mMessageMediator = messageMediator;

            // This is an assignment, not an event subscription, so any earlier close action on
            // this service instance is replaced.
            mWindowLifetimeService.OnWindowClosedAction = () => OnDetailsWindowClosed();
            mOpenProductWebPageCommand = new DelegateCommand(OpenProductWebPageAction, CanOpenProductWebPage);

            // Opens on the description tab (1). The field is set directly, so the gallery stays
            // unloaded until tab 0 is chosen.
            mSelectedTabIndex = 1;
        }

        /// <summary>
        /// The context must be an IWebProduct, otherwise the cast throws. Only IDCWebProduct
        /// creates tab view models.
        /// </summary>
        public void Initialize(object context)
        {
            // The product is stored and the flag set before the tab view models are built, because
            // their constructors can read the product through this view model.
            mWebProduct = (IWebProduct)context;

            mIsInitialized = true;

            // The files tab's constructor counts the already matched files here, which sets the
            // baseline for its first matching report.
            InitializeTabViewModels();

            OnPropertyChanged("Name");
            // The web-page button becomes enabled now that mIsInitialized is true.
            mOpenProductWebPageCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Tab indexes are 0 gallery, 1 description, 2 files; choosing the tab that is already
        /// selected does nothing, because the setter returns early.
        /// </summary>
        public void SwitchToGalleryTab()
        {
            SelectedTabIndex = 0;
        }
        public void SwitchToDescriptionTab()
        {
            SelectedTabIndex = 1;
        }
        public void SwitchToFilesTab()
        {
            SelectedTabIndex = 2;
        }
        /// <summary>
        /// Marks the window closed first, so callbacks from matching that finish late skip their
        /// dialogs. The tab properties are null when the product was not an IDCWebProduct.
        /// </summary>
        void OnDetailsWindowClosed()
        {
            IsDetailsWindowClosed = true;

            if (GalleryTabViewModel != null)
                GalleryTabViewModel.Dispose();
            if (DescriptionTabViewModel != null)
                DescriptionTabViewModel.Dispose();
            if (FilesTabViewModel != null)
                FilesTabViewModel.Dispose();
        }
        /// <summary>
        /// For a product that is not DC, nothing is assigned and all three tab properties stay
        /// null. The gallery is the only tab that gets the lightbox service, and the files tab is
        /// the only one that gets the message mediator.
        /// </summary>
        void InitializeTabViewModels()
        {
            var dcwebproduct = mWebProduct as IDCWebProduct;

            if (dcwebproduct != null)
            {
                GalleryTabViewModel = new DCWebProductDetailsGalleryViewModel(
                                          dcwebproduct, this, mLightBoxService);
                DescriptionTabViewModel = new DCWebProductDetailsDescriptionViewModel(
                                                dcwebproduct, this);
                FilesTabViewModel = new DCWebProductDetailsFilesViewModel(
                                          dcwebproduct, mMessageMediator,
                                          this);
            }
        }
    }
}
