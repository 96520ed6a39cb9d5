using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Connecter.Components.PdfCatalogueGenerator;
using Connecter.Composition;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.UI;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.PDFCatalogueGnerator
{
    /// <summary>
    /// View model of the "Export catalog" window (022 PDFCatalogueGeneratorWindow): the catalogue
    /// options, kept in the tool's component settings, and the Export command that writes a PDF
    /// catalogue of the items shown in the gallery, or of the selected ones. Written from the
    /// window, the settings keys and IPdfCatalogueGenerator.
    /// </summary>
    [ExportViewModel("PDFCatalogueGeneratorViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class PDFCatalogueGeneratorViewModel : BaseViewModel
    {
        private const string ComponentName = "PDFCatalogueGenerator";

        private readonly IComponentSettingsProvider mSettingsProvider;
        private readonly IItemsView mItemsView;
        private readonly IPdfCatalogueGenerator mPdfCatalogueGenerator;
        private readonly IFileBrowserDialog mFileBrowserDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IBackgroundProcessesManager mBackgroundProcessesManager;

        private bool mShowCatalogueName;
        private string mCatalogueName;
        private bool mShowFileNames;
        private bool mReplaceFileNamesWithNumbers;
        private bool mExportSelectedFilesOnly;

        [ImportingConstructor]
        public PDFCatalogueGeneratorViewModel(IComponentSettingsProvider settingsProvider, IItemsView itemsView,
            IPdfCatalogueGenerator pdfCatalogueGenerator, IFileBrowserDialog fileBrowserDialog,
            IPopupNotificationsQueue popupNotificationsQueue, IBackgroundProcessesManager backgroundProcessesManager)
        {
            mSettingsProvider = settingsProvider;
            mSettingsProvider.Initialize(ComponentName);
            mItemsView = itemsView;
            mPdfCatalogueGenerator = pdfCatalogueGenerator;
            mFileBrowserDialog = fileBrowserDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mBackgroundProcessesManager = backgroundProcessesManager;
            ExportCommand = new DelegateCommand(ExportCommandAction);

            TryLoadSettings();
        }

        public bool ShowCatalogueName
        {
            get { return mShowCatalogueName; }
            set
            {
                if (mShowCatalogueName == value)
                    return;
                mShowCatalogueName = value;
                OnPropertyChanged(nameof(ShowCatalogueName));
            }
        }

        /// <summary>
        /// No settings key holds the name, so it lives as long as the window.
        /// </summary>
        public string CatalogueName
        {
            get { return mCatalogueName; }
            set
            {
                if (mCatalogueName == value)
                    return;
                mCatalogueName = value;
                OnPropertyChanged(nameof(CatalogueName));
            }
        }

        public bool ShowFileNames
        {
            get { return mShowFileNames; }
            set
            {
                if (mShowFileNames == value)
                    return;
                mShowFileNames = value;
                OnPropertyChanged(nameof(ShowFileNames));
            }
        }

        public bool ReplaceFileNamesWithNumbers
        {
            get { return mReplaceFileNamesWithNumbers; }
            set
            {
                if (mReplaceFileNamesWithNumbers == value)
                    return;
                mReplaceFileNamesWithNumbers = value;
                OnPropertyChanged(nameof(ReplaceFileNamesWithNumbers));
            }
        }

        public bool ExportSelectedFilesOnly
        {
            get { return mExportSelectedFilesOnly; }
            set
            {
                if (mExportSelectedFilesOnly == value)
                    return;
                mExportSelectedFilesOnly = value;
                OnPropertyChanged(nameof(ExportSelectedFilesOnly));
            }
        }

        public ICommand ExportCommand { get; private set; }

        /// <summary>
        /// The window's own Click handler closes it before the command runs, so the settings are
        /// already saved (OnDispose); they are saved again here in case the window stays open. The
        /// items are taken before the path is asked for, as the gallery showed them when Export was
        /// pressed.
        /// </summary>
        private void ExportCommandAction()
        {
            TrySaveSettings();

            var items = (ExportSelectedFilesOnly ? mItemsView.GetSelectedItems() : mItemsView.GetVisibleItems()).ToArray();
            var options = new FileBrowserDialogOptions("Save catalog as")
            {
                Filter = DialogFilesFilter.ForExtension(".pdf"),
                ShowErrorIfFileDoesntExist = false
            };

            var result = mFileBrowserDialog.ShowDialog(options);
            if (result.UserChoice == DialogUserChoice.Cancel)
                return;

            var configuration = new PdfGenerationConfiguration(result.FilePath)
            {
                CatalogueName = ShowCatalogueName ? CatalogueName : null,
                ShowFileNames = ShowFileNames,
                ReplaceFileNamesWithNumbers = ReplaceFileNamesWithNumbers
            };
            GenerateCatalogueAsync(items, configuration);
        }

        /// <summary>
        /// Started without being awaited, so the command returns at once; it runs as a background
        /// process that can be stopped, and every exception is caught here and reported as a
        /// notification, as the tags-from-keywords run does.
        /// </summary>
        private async Task GenerateCatalogueAsync(IBaseItem[] items, PdfGenerationConfiguration configuration)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var reporter = new BackgroundProcessReporter("Export catalog", "Creates a PDF catalog of the files",
                BackgroundProcessStartupType.Automatic, false, true, false, 20, null,
                async () => cancellationTokenSource.Cancel());
            try
            {
                reporter.Status = BackgroundProcessStatus.Running;
                mBackgroundProcessesManager.RegisterProcess(reporter);
                mPopupNotificationsQueue.PushNotification("The catalog is being created", configuration.PdfFilePath.FullPath);
                await mPdfCatalogueGenerator.GenerateCatalogueAsync(items, configuration, cancellationTokenSource.Token).ConfigureAwait(false);
                mPopupNotificationsQueue.PushNotification("The catalog has been created", configuration.PdfFilePath.FullPath);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while creating the PDF catalog {0}", configuration.PdfFilePath);
                mPopupNotificationsQueue.PushErrorNotification("Creating the catalog failed", "Unexpected error occured");
            }
            finally
            {
                reporter.Status = BackgroundProcessStatus.Finished;
                mBackgroundProcessesManager.UnregisterProcess(reporter);
            }
        }

        /// <summary>
        /// A failure to read is only logged; the options then keep their defaults.
        /// </summary>
        private void TryLoadSettings()
        {
            try
            {
                ShowFileNames = mSettingsProvider.TryGetBoolValue(PDFCatalogueGeneratorSettingsKeys.ShowFileNames, true);
                ReplaceFileNamesWithNumbers = mSettingsProvider.TryGetBoolValue(PDFCatalogueGeneratorSettingsKeys.ReplaceFileNamesWithNumbers);
                ExportSelectedFilesOnly = mSettingsProvider.TryGetBoolValue(PDFCatalogueGeneratorSettingsKeys.ExportSelectedFilesOnly);
                ShowCatalogueName = mSettingsProvider.TryGetBoolValue(PDFCatalogueGeneratorSettingsKeys.ShowCatalogueName, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while getting settings");
            }
        }

        /// <summary>
        /// A failure to save is only logged.
        /// </summary>
        private void TrySaveSettings()
        {
            try
            {
                mSettingsProvider.SetBoolValue(PDFCatalogueGeneratorSettingsKeys.ShowFileNames, ShowFileNames);
                mSettingsProvider.SetBoolValue(PDFCatalogueGeneratorSettingsKeys.ReplaceFileNamesWithNumbers, ReplaceFileNamesWithNumbers);
                mSettingsProvider.SetBoolValue(PDFCatalogueGeneratorSettingsKeys.ExportSelectedFilesOnly, ExportSelectedFilesOnly);
                mSettingsProvider.SetBoolValue(PDFCatalogueGeneratorSettingsKeys.ShowCatalogueName, ShowCatalogueName);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while saving settings");
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // The window disposes its view model when it closes, however it is closed.
            TrySaveSettings();
        }
    }
}
