/*
 * View model for a dialog that catalogues files from the selected repository's directory into
 * tags. The user picks model and image file extensions and option flags, and may name a category.
 * Start validates these choices, saves the settings, closes the dialog and runs the cataloguer in
 * the background behind a cancellable loading dialog that shows progress counts. Undo closes the
 * dialog and asks the cataloguer to reverse its last operations.
 */
using System.ComponentModel.Composition;
using System;
using sybelio.Diagnostics;
using System.Collections.Generic;
using sybelio.Collections;
using System.Linq;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System.Threading.Tasks;
using Connecter.Components.ImageItemsCatalogger;
using Connecter.Components.ItemsCatalogger;
using Connecter.IO;
using Connecter.Model.Items;
using Connecter.Model;
using System.Collections.Immutable;
using sybelio.Presentation.WPF.Commands;
using System.Windows.Input;
using sybelio;
using System.Threading;
using System.Windows.Data;
using System.ComponentModel;
using Connecter.Composition;

namespace Connecter.ViewModels.ItemsCatalogger
{
    [ExportViewModel("ItemsCataloggerViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ItemsCataloggerViewModel : BaseViewModel, ICloseRequestViewModel 
    {
        // services
        private readonly IRootTagsContainer mTagsContainer;
        private readonly IItemsCatalogger mItemsCatalogger;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IMessageDialog mMessageDialog;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
        private readonly ItemsCataloggerSettingsHelper mSettingsHelper;


        //data
        private readonly ViewModelRequest mCloseRequest;
        /// <summary>
        /// Backing lists for the extension checkboxes. The select and deselect commands and
        /// CreateOptions read or change IsChecked on these lists directly. The ListCollectionView
        /// fields wrap the same lists for binding.
        /// </summary>
        private readonly List<FileExtensionViewModel> mModelExtensions;
        private readonly ListCollectionView mModelExtensionsCollectionView;
        private readonly List<FileExtensionViewModel> mImageExtensions;
        private readonly ListCollectionView mImageExtensionsCollectionView;

        public IViewModelRequest CloseRequest { get { return mCloseRequest; } }
        public ICollectionView ModelExtensions {get { return mModelExtensionsCollectionView; }}
        internal IEnumerable<FileExtensionViewModel> ModelExtensionsInternal { get { return mModelExtensions; } }
        public ICollectionView ImageExtensions {get { return mImageExtensionsCollectionView; } }
        internal IEnumerable<FileExtensionViewModel> ImageExtensionsInternal { get { return mImageExtensions; } }



        //ui
        private bool mUsePatternMatching;
        private bool mCreateTagsFromFoldersWithoutItems;
        private bool mUppercaseFirstLetterInTagNames;
        private bool mIgnoreWhitespaceInNames;

        private DelegateCommand mSelectAll3DFilesCommand;
        private DelegateCommand mDeselectAll3DFilesCommand;
        private DelegateCommand mSelectAllImageFilesCommand;
        private DelegateCommand mDeselectAllImageFilesCommand;
        private DelegateCommand mStartCommand;
        private DelegateCommand mUndoLastOperationCommand;


        //////////////////////
        //ui properties 


        public bool UsePatternMatching
        {
            get { return mUsePatternMatching; }
            set
            {
                if (mUsePatternMatching == value) return;
                mUsePatternMatching = value;
                OnPropertyChanged("UsePatternMatching");
            }
        }

        public bool CreateTagsFromFoldersWithoutItems
        {
            get { return mCreateTagsFromFoldersWithoutItems; }
            set
            {
                if (mCreateTagsFromFoldersWithoutItems == value) return;
                mCreateTagsFromFoldersWithoutItems = value;
                OnPropertyChanged("CreateTagsFromFoldersWithoutItems");
            }
        }

        public bool UppercaseFirstLetterInTagNames
        {
            get { return mUppercaseFirstLetterInTagNames; }
            set
            {
                if (mUppercaseFirstLetterInTagNames == value) return;
                mUppercaseFirstLetterInTagNames = value;
                OnPropertyChanged("UppercaseFirstLetterInTagNames");
            }
        }

        public bool IgnoreWhitespaceInNames
        {
            get { return mIgnoreWhitespaceInNames; }
            set
            {
                if (mIgnoreWhitespaceInNames == value) return;
                mIgnoreWhitespaceInNames = value;
                OnPropertyChanged("IgnoreWhitespaceInNames");
            }
        }

        private string mCategoryName;
        public string CategoryName
        {
            get { return mCategoryName; }
            set
            {
                if (string.Equals(mCategoryName, value)) return;
                mCategoryName = value;
                OnPropertyChanged("CategoryName");
            }
        }

        /// <summary>
        /// Set only in the constructor, with no change notification, so it reflects whether the
        /// cataloguer had last operations when the dialog opened.
        /// </summary>
        public bool IsUndoLastOperationButtonVisible { get; private set; }

        /// <summary>
        /// Also a snapshot taken at construction. StartAction checks the repository again because
        /// the selection can change while the dialog is open.
        /// </summary>
        public bool CanStart { get; private set; }

        [ImportingConstructor]
        public ItemsCataloggerViewModel(
            IItemTypeSystem typeSystem,
            IRootTagsContainer tagsContainer,
            IItemsCatalogger itemsCatalogger,
            ICurrentStateService currentStateService,
            IComponentSettingsProvider settingsProvider,
            IMessageDialog messageDialog,
            ILoadingDialogPresenterService loadingDialogPresenter)
        {
            mTagsContainer = tagsContainer;
            mItemsCatalogger = itemsCatalogger;
            mCurrentStateService = currentStateService;
            mMessageDialog = messageDialog;
            mLoadingDialogPresenter = loadingDialogPresenter;

            mModelExtensions = typeSystem.ModelItemType.AllExtensions.Select(e => new FileExtensionViewModel(e, true)).ToList();
            mModelExtensionsCollectionView = new ListCollectionView(mModelExtensions);
            mImageExtensions = typeSystem.ImageItemType.AllExtensions.Select(e => new FileExtensionViewModel(e, true)).ToList();
            mImageExtensionsCollectionView = new ListCollectionView(mImageExtensions);

            mStartCommand = new DelegateCommand(StartAction);
            mUndoLastOperationCommand = new DelegateCommand(UndoLastOperationAction);
            mSelectAll3DFilesCommand = new DelegateCommand(SelectAll3DFilesAction);
            mSelectAllImageFilesCommand = new DelegateCommand(SelectAllImageFilesAction);
            mDeselectAll3DFilesCommand = new DelegateCommand(DeselectAll3DFilesAction);
            mDeselectAllImageFilesCommand = new DelegateCommand(DeselectAllImageFilesAction);

            mCloseRequest = new ViewModelRequest(this);
            IsUndoLastOperationButtonVisible = mItemsCatalogger.HasLastOperations;

            // Created last, after the lists and commands exist, because the helper is handed this
            // view model itself.
            mSettingsHelper = new ItemsCataloggerSettingsHelper(this, settingsProvider);
            mSettingsHelper.InitializeSettings();

            CanStart = mCurrentStateService.SelectedRepository != null;
        }

        #region mSelectAll3DFilesCommand

        public ICommand SelectAll3DFileCommand { get { return mSelectAll3DFilesCommand; } }

        private void SelectAll3DFilesAction()
        {
            foreach (var item in mModelExtensions)
            {
                item.IsChecked = true;
            }
        }

        #endregion



        #region mDeselectAll3DFilesCommand

        public ICommand DeselectAll3DFilesCommand { get { return mDeselectAll3DFilesCommand; } }

        private void DeselectAll3DFilesAction()
        {
            foreach (var item in mModelExtensions)
            {
                item.IsChecked = false;
            }
        }

        #endregion

        #region mSelectAllImageFilesCommand

        public ICommand SelectAllImageFilesCommand { get { return mSelectAllImageFilesCommand; } }

        private void SelectAllImageFilesAction()
        {
            foreach (var item in mImageExtensions)
            {
                item.IsChecked = true;
            }
        }

        #endregion

        #region mDeselectAllImageFilesCommand

        public ICommand DeselectAllImageFilesCommand { get { return mDeselectAllImageFilesCommand; } }

        private void DeselectAllImageFilesAction()
        {
            foreach (var item in mImageExtensions)
            {
                item.IsChecked = false;
            }
        }

        #endregion

        #region mStartCommand

        public ICommand StartCommand { get { return mStartCommand; } }

        private void StartAction()
        {
            // Settings are saved before validation, so the user's choices persist even when the
            // checks below reject the start.
            mSettingsHelper.TrySaveSettings();

            var repository = mCurrentStateService.SelectedRepository;
            if (repository == null)
            {
                mMessageDialog.ShowError("Select repository first", "OK");
                return;
            }


            // Both lists are checked together: one checked image extension and no checked model
            // extensions is enough to proceed.
            if (!mImageExtensions.Any(vm => vm.IsChecked) && !mModelExtensions.Any(vm => vm.IsChecked))
            {
                mMessageDialog.ShowError("Select extensions first", "OK");
                return;
            }

            var categoryName = CategoryName;
            // A null or empty category name skips this check entirely. If a name is given but no
            // tag with it exists, the user is asked first. Only a No answer aborts; any other
            // result continues.
            if (!string.IsNullOrEmpty(categoryName))
            {
                var exists = Model.BusinessObjects.ITagExtensions.ExistsTagWithName(mTagsContainer, categoryName, true);
                if (!exists)
                {
                    var result = mMessageDialog.ShowQuestion("Category doesn't exist. Add it as root?", "Yes", "No");
                    if (result == MessageDialogResult.No) return;
                }
            }
            // The dialog is closed before the work starts. The task is not awaited, so StartAction
            // returns at once, and any fault the task still surfaces is only logged through
            // OnError.
            mCloseRequest.Raise();
            CatalogueItemsAsync(repository, categoryName).CaptureContext().OnError(ex =>
            {
                Log.Error(ex, "Error while catalogging items");
            });
        }

        /// <summary>
        /// Runs one cataloguing pass and owns its loading dialog from start to finish.
        /// Cancellation, failure and success each end the dialog in a different way.
        /// </summary>
        private async Task CatalogueItemsAsync(IRepository repository, string categoryName)
        {
            var tokenSource = new CancellationTokenSource();
            var loadingDialog = mLoadingDialogPresenter.CreateLoadingDialog("Working...");
            // Not awaited, so the dialog stays up while the work runs below. The dialog gets the
            // token source so its cancel button can cancel the token passed to the cataloguer.
            loadingDialog.ShowDialogWithCancelButtonAsync(tokenSource);
            try
            {
                // Progress<T> posts each report to the synchronization context captured here, so
                // the message is updated on the context that started this method.
                var progress = new Progress<IItemsCataloggerProgressInfo>((info) =>
                {
                    loadingDialog.UpdateLoadingMessage(GetProgressText(info));
                });
                var param = new CatalogueItemsActionParams(categoryName, repository.DirectoryPath, tokenSource.Token, CreateOptions());
                await mItemsCatalogger.CatalogueItemsAsync(param, progress);
                // On success, the last progress message stays visible and is marked Finished.
                loadingDialog.StopLoading(loadingDialog.LoadingMessage, LoadingDialogStatusMessage.Finished);
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the dialog without an error text. Any other exception is
                // logged and ends it with "Error", so nothing propagates out of this method.
                loadingDialog.StopLoading();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while matching files");
                loadingDialog.StopLoading("Error");
            }
           
        }

        private string GetProgressText(IItemsCataloggerProgressInfo info)
        {
            // Example: with 3 directories, 12 files, 1 new category and 5 files added to 2
            // categories, this gives "Processed directories: 3", "Processed files: 12", "1 new
            // categories created" and "5 files added to 2 categories", separated by blank lines.
            return $"Processed directories: {info.ProcessedDirectoriesCount}\n\nProcessed files: {info.ProcessedFilesCount}\n\n{info.AddedCategoriesCount} new categories created\n\n{info.AddedFilesCount} files added to {info.TagsWithAddedFilesCount} categories";
        }

        /// <summary>
        /// Builds the options from the current checkbox and flag state when Start runs. Only
        /// checked extensions are included, so one of the two arrays can be empty.
        /// </summary>
        private ItemsCatalogueOptions CreateOptions()
        {
            var modeExtensionsArray = mModelExtensions.Where(vm => vm.IsChecked).Select(vm => vm.Extension).ToImmutableArray();
            var imageExtensionsArray = mImageExtensions.Where(vm => vm.IsChecked).Select(vm => vm.Extension).ToImmutableArray();
            // UsePatternMatching chooses between the two modes: true selects MatchByPattern and
            // false selects TagsFromSubfolders. The three other flags pass through as they are.
            return new ItemsCatalogueOptions(UsePatternMatching ? ItemsCatalogueMode.MatchByPattern : ItemsCatalogueMode.TagsFromSubfolders, IgnoreWhitespaceInNames, UppercaseFirstLetterInTagNames, CreateTagsFromFoldersWithoutItems, modeExtensionsArray, imageExtensionsArray);
        }

        #endregion

        #region mUndoLastOperationCommand

        public ICommand UndoLastOperationCommand { get { return mUndoLastOperationCommand; } }

        /// <summary>
        /// This method is async void, so the catch below is what keeps exceptions from escaping.
        /// The dialog is closed first, and the loading dialog here has no cancel button.
        /// </summary>
        private async void UndoLastOperationAction()
        {
            mCloseRequest.Raise();
            var loadingDialog = mLoadingDialogPresenter.CreateLoadingDialog("Working...");
            loadingDialog.ShowDialogAsync();
            try
            {
                await mItemsCatalogger.UndoLastOperationsAsync();
                // Success ends the dialog with no message. A failure is logged and ends it with
                // "Error".
                loadingDialog.StopLoading();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while undoing operation");
                loadingDialog.StopLoading("Error");
            }
        }

        #endregion
    }
}
