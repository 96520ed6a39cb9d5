using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF.Commands;

using Connecter.Components.Lightbox;
using Connecter.Components.ManageExternalFiles;
using Connecter.Composition;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.ViewModels.ManageExternalFiles
{
    /// <summary>
    /// Main view model of the manage-external-files dialog: reads the external files referenced by
    /// the scene files of the given items or repositories, one <see cref="ExternalFileViewModel"/>
    /// per referenced path, and runs the page actions (rename, search, copy) on them one at a time.
    /// Written from its callers (the dialog window and the page view models of this folder).
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ManageExternalFilesMainViewModel")]
    internal class ManageExternalFilesMainViewModel : BaseViewModel, IManageExternalFilesMainViewModel
    {
        private readonly IMaxAssetsManager mMaxAssetsManager;
        private readonly ExternalFilesUpdater mExternalFilesUpdater;
        private readonly List<ExternalFileViewModel> mExternalFiles = new List<ExternalFileViewModel>();
        private readonly ListCollectionView mExternalFilesView;
        private readonly ExternalFilesChangeSet mChangeSet = new ExternalFilesChangeSet();
        private readonly CancellationTokenSource mCancellation = new CancellationTokenSource();
        private ExternalFilesMenu mActiveMenu = ExternalFilesMenu.None;
        private bool mIsInRenameMode;
        private bool mIsLoading;

        [ImportingConstructor]
        public ManageExternalFilesMainViewModel(
            IFileSystem fileSystem, IDispatcherService dispatcher, IMessageDialog messageDialog,
            IFolderBrowserDialog folderBrowserDialog, ILightboxPresenterService lightBox,
            IPreviewsGenerator previewsGenerator, IMaxAssetsManager maxAssetsManager,
            Messaging.IMessageMediator messageMediator, ILoadingDialogPresenterService loadingDialogPresenterService,
            IComponentSettingsProvider componentSettingsProvider)
        {
            FileSystem = fileSystem;
            Dispatcher = dispatcher;
            MessageDialog = messageDialog;
            FolderBrowserDialog = folderBrowserDialog;
            LightBox = lightBox;
            PreviewsGenerator = previewsGenerator;
            mMaxAssetsManager = maxAssetsManager;

            SettingsProvider = new ExternalFilesSettingsProvider(componentSettingsProvider);
            StateViewModel = new ExternalFilesStateViewModel(SettingsProvider);
            StateViewModel.PropertyChanged += OnStatePropertyChangedEventHandler;
            SizeViewModel = new DataGridSizeViewModel();
            SizeViewModel.Initialize(SettingsProvider.MEFWindowSettings ?? MEFWindowSettings.Default());
            CloseRequest = new ViewModelRequest(this);

            mExternalFilesUpdater = new ExternalFilesUpdater(messageDialog, dispatcher, messageMediator, maxAssetsManager, loadingDialogPresenterService);
            mExternalFilesView = new ListCollectionView(mExternalFiles) { Filter = IsShown };

            SearchViewModel = new SearchExternalFilesViewModel(this, mExternalFilesUpdater);
            CopyViewModel = new CopyExternalFilesViewModel(this, mExternalFilesUpdater);

            UndoChangesCommand = new DelegateCommand(UndoChangesAction);
            SetNewFilePathCommand = new DelegateCommand<ExternalFileViewModel>(SetNewFilePathAction);
            CloseCommand = new DelegateCommand(() => CloseRequest.Raise());
        }

        #region Services used by the pages and the files

        public IFileSystem FileSystem { get; private set; }
        public IDispatcherService Dispatcher { get; private set; }
        public IMessageDialog MessageDialog { get; private set; }
        public IFolderBrowserDialog FolderBrowserDialog { get; private set; }
        public ILightboxPresenterService LightBox { get; private set; }
        public IPreviewsGenerator PreviewsGenerator { get; private set; }
        public ExternalFilesSettingsProvider SettingsProvider { get; private set; }

        #endregion

        public ExternalFilesStateViewModel StateViewModel { get; private set; }
        public SearchExternalFilesViewModel SearchViewModel { get; private set; }
        public CopyExternalFilesViewModel CopyViewModel { get; private set; }
        public DataGridSizeViewModel SizeViewModel { get; private set; }

        public ViewModelRequest CloseRequest { get; private set; }
        IViewModelRequest IManageExternalFilesMainViewModel.CloseRequest { get { return CloseRequest; } }

        public ICommand UndoChangesCommand { get; private set; }

        /// <summary>
        /// Points a file's scenes at the folder where a search found it (its FoundInDirectoryFullPath).
        /// </summary>
        public ICommand SetNewFilePathCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// The files shown by the dialog, filtered by the search string and the missing-only switch.
        /// </summary>
        public ICollectionView ExternalFiles { get { return mExternalFilesView; } }

        internal IReadOnlyList<ExternalFileViewModel> ExternalFilesInternal { get { return mExternalFiles; } }

        internal IReadOnlyList<ExternalFileViewModel> SelectedExternalFilesInternal
        {
            get { return mExternalFiles.Where(f => f.IsSelected).ToList(); }
        }

        public bool IsLoading
        {
            get { return mIsLoading; }
            private set
            {
                if (mIsLoading == value)
                    return;
                mIsLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// The page in use; the page view models (de)activate themselves when it changes.
        /// </summary>
        public ExternalFilesMenu ActiveMenu
        {
            get { return mActiveMenu; }
            set
            {
                if (mActiveMenu == value)
                    return;
                mActiveMenu = value;
                OnPropertyChanged("ActiveMenu");
                OnPropertyChanged("IsRemoveMenuActive");
                OnPropertyChanged("IsCopyMenuActive");
                OnPropertyChanged("IsSearchMenuActive");
            }
        }

        /// <summary>
        /// The toolbar toggles of the pages: checking one makes its page the active one, unchecking it leaves none.
        /// </summary>
        public bool IsRemoveMenuActive { get { return ActiveMenu == ExternalFilesMenu.Remove; } set { ActiveMenu = value ? ExternalFilesMenu.Remove : ExternalFilesMenu.None; } }
        public bool IsCopyMenuActive { get { return ActiveMenu == ExternalFilesMenu.Copy; } set { ActiveMenu = value ? ExternalFilesMenu.Copy : ExternalFilesMenu.None; } }
        public bool IsSearchMenuActive { get { return ActiveMenu == ExternalFilesMenu.Search; } set { ActiveMenu = value ? ExternalFilesMenu.Search : ExternalFilesMenu.None; } }

        public bool IsInRenameMode
        {
            get { return mIsInRenameMode; }
            private set
            {
                if (mIsInRenameMode == value)
                    return;
                mIsInRenameMode = value;
                OnPropertyChanged("IsInRenameMode");
            }
        }

        public async void Initialize(ManageExternalFilesParams prms)
        {
            IsLoading = true;
            try
            {
                var filePaths = GetSceneFilePaths(prms);
                var results = await mMaxAssetsManager.GetAssetsFromFilesAsync(filePaths, mCancellation.Token);
                if (mCancellation.IsCancellationRequested)
                    return;

                foreach (var result in results)
                {
                    if (!result.IsSuccessful)
                    {
                        Log.Warn("Could not read the external files of {0}: {1}", result.FilePath, result.Status);
                        continue;
                    }
                    foreach (var assetMeta in result.MaxAssets.AssetsMetadata)
                    {
                        var file = mExternalFiles.FirstOrDefault(f => f.CanAddAssetMetadata(assetMeta));
                        if (file == null)
                        {
                            file = new ExternalFileViewModel(assetMeta.Path, this);
                            mExternalFiles.Add(file);
                        }
                        file.AddAssetMetadata(assetMeta);
                    }
                }

                foreach (var file in mExternalFiles)
                {
                    file.PropertyChanged += OnExternalFilePropertyChangedEventHandler;
                    file.ApplyStatus(file.CalculateStatus());
                }
                mExternalFilesView.Refresh();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while reading the external files");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Puts the selected file (the first one if several) into edit mode.
        /// </summary>
        public void EnterRenameMode()
        {
            var file = SelectedExternalFilesInternal.FirstOrDefault();
            if (file == null)
                return;

            file.NewFileName = file.FileName.Value;
            file.IsInEditMode = true;
            ActiveMenu = ExternalFilesMenu.Rename;
            IsInRenameMode = true;
        }

        public void ExitRenameMode()
        {
            foreach (var file in mExternalFiles.Where(f => f.IsInEditMode))
            {
                file.IsInEditMode = false;
            }
            IsInRenameMode = false;
            if (ActiveMenu == ExternalFilesMenu.Rename)
                ActiveMenu = ExternalFilesMenu.None;
        }

        internal async void ConfirmRename(ExternalFileViewModel file, FileName newFileName)
        {
            ExitRenameMode();
            if (newFileName == file.FileName)
                return;

            // With "apply to all instances" every file of the same path gets the new name.
            var files = StateViewModel.ApplyToAllInstances
                ? mExternalFiles.Where(f => DirectoryUtils.EqualPaths(f.Path, file.Path)).ToArray()
                : new[] { file };
            foreach (var f in files)
            {
                await ExecuteActionAsync(new RenameExternalFileAction(mExternalFilesUpdater, new RenameExternalFileActionParams(f, newFileName)));
            }
        }

        internal void CancelRename(ExternalFileViewModel file)
        {
            ExitRenameMode();
        }

        /// <summary>
        /// Runs one action; then the changes it made are kept for undo and the affected files get
        /// their status again.
        /// </summary>
        internal async Task<TAction> ExecuteActionAsync<TAction>(TAction action) where TAction : IExternalFilesAction
        {
            try
            {
                await action.ExecuteAsync();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while executing {0}", action.GetType().Name);
            }

            foreach (var file in action.AffectedExternalFiles.ToArray())
            {
                mChangeSet.RegisterChanges(file.CommitChanges());
                file.SyncWithAssets();
                file.ApplyStatus(file.CalculateStatus());
            }
            mExternalFilesView.Refresh();
            return action;
        }

        private async void SetNewFilePathAction(ExternalFileViewModel file)
        {
            var pair = new ExternalFileNewDirectoryPathPair(file, file.FoundInDirectoryFullPath.FullPath);
            await ExecuteActionAsync(new SetNewExternalFileDirectoryPathAction(mExternalFilesUpdater,
                new SetNewExternalFileDirectoryPathActionParams(new[] { pair })));
        }

        private async void UndoChangesAction()
        {
            if (mChangeSet.IsEmpty)
                return;

            var action = new UndoExternalFileChangesAction(mExternalFilesUpdater,
                new UndoExternalFileChangesActionParams(mExternalFiles.ToImmutableArray(), mChangeSet));
            await action.ExecuteAsync();
            foreach (var file in action.AffectedExternalFiles)
            {
                file.SyncWithAssets();
                file.ApplyStatus(file.CalculateStatus());
            }
            mExternalFilesView.Refresh();
        }

        private IEnumerable<FilePath> GetSceneFilePaths(ManageExternalFilesParams prms)
        {
            if (prms.Items != null)
            {
                return prms.Items
                    .Select(i => i.FilePath)
                    .Where(p => mMaxAssetsManager.SupportsExtension(p.FileExtension))
                    .Distinct()
                    .ToArray();
            }

            var result = new List<FilePath>();
            foreach (var repositoryPath in prms.RepositoryPaths ?? Enumerable.Empty<DirectoryPath>())
            {
                result.AddRange(FileSystem.EnumerateFiles(repositoryPath.FullPath, "*.*", SearchOption.AllDirectories)
                    .Select(p => p.ToFilePath())
                    .Where(p => mMaxAssetsManager.SupportsExtension(p.FileExtension)));
            }
            return result;
        }

        private bool IsShown(object obj)
        {
            var file = (ExternalFileViewModel)obj;
            if (StateViewModel.ShowOnlyMissingFiles && !file.IsMissingInFS)
                return false;

            var searchString = StateViewModel.SearchString;
            return string.IsNullOrEmpty(searchString)
                || file.FileName.Value.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void OnStatePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SearchString":
                case "ShowOnlyMissingFiles":
                    mExternalFilesView.Refresh();
                    break;
                case "SelectAllExternalFiles":
                    foreach (ExternalFileViewModel file in mExternalFilesView)
                    {
                        file.IsSelected = StateViewModel.SelectAllExternalFiles;
                    }
                    break;
                case "ShowPreviews":
                    foreach (var file in mExternalFiles)
                    {
                        if (StateViewModel.ShowPreviews)
                            file.ReloadThumbnail();
                        else
                            file.UnloadThumbnail();
                    }
                    break;
            }
        }

        /// <summary>
        /// A selection change is a property change of the main view model too, so the active page
        /// can refresh what it counts.
        /// </summary>
        private void OnExternalFilePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
                OnPropertyChanged("SelectedExternalFilesInternal");
        }

        protected override void OnDispose()
        {
            mCancellation.Cancel();
            // Leaving the active page deactivates it, which stops a running search.
            ActiveMenu = ExternalFilesMenu.None;
            CopyViewModel.CancelCurrentCopy();
            StateViewModel.PropertyChanged -= OnStatePropertyChangedEventHandler;
            foreach (var file in mExternalFiles)
            {
                file.PropertyChanged -= OnExternalFilePropertyChangedEventHandler;
                file.Dispose();
            }
            SettingsProvider.MEFWindowSettings = SizeViewModel.GetMEFWindowSettings();
            base.OnDispose();
        }
    }
}
