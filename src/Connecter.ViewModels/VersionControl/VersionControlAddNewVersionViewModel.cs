/*
 * View model for a dialog that adds a new version, adds a variant, or rolls back to a version for
 * the items in its options, depending on the dialog mode. The composition container builds it
 * through the importing constructor, and Initialize must then run before the commands are used,
 * because almost every member reads Options. Initialize seeds the description, prepares the
 * previews, and sets the title, button caption, status pickers, comment field and history link
 * from the mode, the items and the version control permissions. Any change to Description
 * recomputes CanAddVersion. AddVersionCommand sends the description, chosen statuses, comment and
 * custom previews to IVersionControlSystem, and failures go to HandleException, which shows either
 * a fixed authentication message or a general error dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Services;
using Connecter.UI;
using Connecter.UI.Items;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.Composition;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.VersionControl
{
    /// <summary>
    /// NonShared gives each import its own instance, so each dialog gets fresh state, including the
    /// workflow list that RefreshStatuses appends to.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("VersionControlAddNewVersionViewModel")]
    internal class VersionControlAddNewVersionViewModel : WindowAwareViewModelBase, IInitializableViewModel<AddNewVersionDialogOptions>
    {
        /// <summary>
        /// Shown in place of the exception details whenever the failure is an
        /// AuthenticationException.
        /// </summary>
        private const string AuthenticationErrorMessage = "Error while authenticating\n\n" +
                                                          "Check that Connecter still has access";

        #region Fields

        private string mTitle;
        private string mDescription;
        /// <summary>
        /// Bound caret position in the description box; Initialize sets it to the initial text's
        /// length so the caret lands after that text.
        /// </summary>
        private int mDescriptionTextCarentIndex;
        private bool mCanAddVersion;
        private bool mCanOpenVersionHistory;
        /// <summary>
        /// One WorkflowEnum per workflow in WorkflowsContainer, in container order; each produces
        /// exactly one entry in Statuses.
        /// </summary>
        private readonly List<WorkflowEnum> mWorkflowEnums = new List<WorkflowEnum>();
        /// <summary>
        /// Caption for AddNewVersion mode; the SetTitle methods replace it only for the variant and
        /// rollback modes.
        /// </summary>
        private string mAddVersionButtonCaption = "ADD VERSION";
        private bool mShowStatuses;
        /// <summary>
        /// Starts empty rather than null, so the status filter in AddNewVersionOrVariantAsync
        /// yields nothing when the status pickers are never shown.
        /// </summary>
        private IEnumerable<VersionStatusViewModel> mStatuses = Enumerable.Empty<VersionStatusViewModel>();
        private bool mShowComment;
        private string mComment;

        #endregion

        #region Properties

        internal IFileSystem FileSystem { get; private set; }

        internal IMessageDialog MessageDialog { get; private set; }

        internal IItemTypeSystem ItemTypeSystem { get; private set; }

        internal IFileBrowserDialog FileBrowserDialog { get; private set; }

        internal IPreviewsGenerator PreviewsGenerator { get; private set; }

        internal IWorkflowsContainer WorkflowsContainer { get; private set; }

        internal IVersionControlSystem VersionControlSystem { get; private set; }

        internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }

        internal IDragDropDataObjectManager DragDropDataObjectManager { get; private set; }

        internal IVersionHistoryPresenterService VersionHistoryPresenterService { get; private set; }

        internal AddNewVersionDialogOptions Options { get; private set; }

        public string Title
        {
            get { return this.mTitle; }
            set
            {
                // Ordinal comparison where two nulls count as equal, so setting the same text
                // again raises no notification.
                if (string.Equals(this.mTitle, value))
                {
                    return;
                }

                this.mTitle = value;
                this.OnPropertyChanged("Title");
            }
        }

        public string Description
        {
            get { return this.mDescription; }
            set
            {
                if (string.Equals(this.mDescription, value))
                {
                    return;
                }

                this.mDescription = value;
                this.OnPropertyChanged("Description");
                // Runs only when the text actually changes, so CanAddVersion stays in step with
                // every edit, including the initial value assigned in Initialize.
                this.OnDescriptionChanged();
            }
        }

        private void OnDescriptionChanged()
        {
            this.RefreshCanAddVersion();
        }

        public int DescriptionTextCarentIndex
        {
            get { return this.mDescriptionTextCarentIndex; }
            set
            {
                if (this.mDescriptionTextCarentIndex == value)
                {
                    return;
                }

                this.mDescriptionTextCarentIndex = value;
                this.OnPropertyChanged("DescriptionTextCarentIndex");
            }
        }

        public bool CanAddVersion
        {
            get { return this.mCanAddVersion; }
            set
            {
                if (this.mCanAddVersion == value)
                {
                    return;
                }

                this.mCanAddVersion = value;
                this.OnPropertyChanged("CanAddVersion");
            }
        }

        public bool CanOpenVersionHistory
        {
            get { return this.mCanOpenVersionHistory; }
            set
            {
                if (this.mCanOpenVersionHistory == value)
                {
                    return;
                }

                this.mCanOpenVersionHistory = value;
                this.OnPropertyChanged("CanOpenVersionHistory");
            }
        }
        
        public string AddVersionButtonCaption
        {
            get { return this.mAddVersionButtonCaption; }
            set
            {
                if (this.mAddVersionButtonCaption == value)
                {
                    return;
                }

                this.mAddVersionButtonCaption = value;
                this.OnPropertyChanged("AddVersionButtonCaption");
            }
        }

        public VersionPreviewsViewModel VersionPreviewsViewModel { get; private set; }

        #region Statuses

        public bool ShowStatuses
        {
            get { return this.mShowStatuses; }
            set
            {
                if (this.mShowStatuses == value)
                {
                    return;
                }

                this.mShowStatuses = value;
                this.OnPropertyChanged("ShowStatuses");
            }
        }

        public IEnumerable<VersionStatusViewModel> Statuses
        {
            get { return this.mStatuses; }
            // Unlike the other setters, there is no equality check here, so every assignment
            // raises a change notification.
            set
            {
                this.mStatuses = value;
                this.OnPropertyChanged("Statuses");
            }
        }

        #endregion

        #region Comment

        public bool ShowComment
        {
            get { return this.mShowComment; }
            set
            {
                // Object.Equals on two booleans gives the same result as ==; the values are only
                // boxed first.
                if (Equals(this.mShowComment, value))
                {
                    return;
                }

                this.mShowComment = value;
                this.OnPropertyChanged("ShowComment");
            }
        }

        public string Comment
        {
            get { return this.mComment; }
            set
            {
                if (string.Equals(this.mComment, value))
                {
                    return;
                }

                this.mComment = value;
                this.OnPropertyChanged("Comment");
            }
        }

        #endregion

        #region Commands

        #region AddVersionCommand

        public DelegateCommand AddVersionCommand { get; private set; }

        /// <summary>
        /// Async void because DelegateCommand takes a plain action; the try/catch below keeps
        /// exceptions from escaping onto the UI context. A null or empty description returns
        /// silently; the button's enabled state comes separately from CanAddVersion.
        /// </summary>
        private async void AddNewVersionCommandAction()
        {
            if (this.Description.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                // Rollback is handled first and returns at once. Any mode other than the three
                // named ones falls through and does nothing.
                if (this.Options.Mode == AddNewVersionDialogMode.RollbackToVersion)
                {
                    await this.RollbackToVersionAsync();

                    return;
                }

                if (this.Options.Mode == AddNewVersionDialogMode.AddNewVersion ||
                    this.Options.Mode == AddNewVersionDialogMode.AddNewVariant)
                {
                    await this.AddNewVersionOrVariantAsync();
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex, "Error while adding new version");
            }
        }

        private Task RollbackToVersionAsync()
        {
            // The description typed in the dialog is passed as the text for the rollback.
            return this.VersionControlSystem.RollbackToVersionAsync(this.Options.RollbackToVersionData, this.Description);
        }

        /// <summary>
        /// Builds the custom preview list, then dispatches on mode. Every exception, including the
        /// NotSupportedException from the default branch, is logged here and rethrown, so a failed
        /// add or variant reaches HandleException and shows an error dialog.
        /// </summary>
        private async Task AddNewVersionOrVariantAsync()
        {
            try
            {
                var previews = new List<CustomVersionPreviewSource>();
                // Only previews with a custom file path become sources. A preview without a path
                // leaves the source null and is skipped below.
                foreach (VersionPreviewViewModel preview in this.VersionPreviewsViewModel.CustomPreviews)
                {
                    CustomVersionPreviewSource customVersionPreviewSource = null;
                    if (preview.CustomPreviewFilePath.IsNotNullOrEmpty())
                    {
                        try
                        {
                            // ConfigureAwait(false) lets the rest of this method resume on a
                            // thread pool thread instead of the UI thread.
                            customVersionPreviewSource = await this.VersionControlSystem.GetCustomVersionPreviewSourceAsync(preview.CustomPreviewFilePath).ConfigureAwait(false);
                        }
                        catch (Exception)
                        {
                            // A single failed preview stops the whole add, and nothing is sent to
                            // version control. The error dialog is not awaited, and this path
                            // returns normally rather than throwing.
                            this.MessageDialog.ShowErrorAsync("Generating previews failed");

                            return;
                        }
                    }

                    // The source is null when the preview had no path or the service returned
                    // null.
                    if (customVersionPreviewSource != null)
                    {
                        previews.Add(customVersionPreviewSource);
                    }
                }

                switch (this.Options.Mode)
                {
                    case AddNewVersionDialogMode.AddNewVersion:
                        var statuses = new List<Status>();
                        // Only pickers set to a real value are used; each is mapped back to a
                        // Status, and a mapping that comes back as none is dropped.
                        foreach (VersionStatusViewModel vs in this.Statuses.Where(s => s.Value.IsNotNone))
                        {
                            Status status = this.WorkflowsContainer.TryGetForEnum(vs.Value);
                            if (status.IsNotNone)
                            {
                                statuses.Add(status);
                            }
                        }

                        // Comment stays null when the comment field was never shown or never
                        // edited, and statuses is empty when no picker was set.
                        await
                            this.VersionControlSystem.AddNewVersionAsync(this.Options.AddNewVersionData, this.Description,
                                statuses, this.Comment, previews).ConfigureAwait(false);
                        break;

                    case AddNewVersionDialogMode.AddNewVariant:
                        await this.VersionControlSystem.AddNewVariantAsync(this.Options.AddNewVariantData, this.Description, previews).ConfigureAwait(false);
                        break;

                    default:
                        throw new NotSupportedException("Mode is not supported");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while adding new version");
                throw;
            }
        }

        private void HandleException(Exception ex, string errorMessage)
        {
            Log.Error(ex, errorMessage);

            // The error is logged in both branches, but an authentication failure shows the fixed
            // message instead of the exception text.
            if (ex is AuthenticationException)
            {
                this.HandleAuthenticationException();

                return;
            }

            this.MessageDialog.ShowErrorAsync(ex, errorMessage);
        }

        /// <summary>
        /// Async void so HandleException can fire it without awaiting; its own catch logs any error
        /// raised while the dialog is shown.
        /// </summary>
        private async void HandleAuthenticationException()
        {
            try
            {
                await this.MessageDialog.ShowErrorAsync(AuthenticationErrorMessage);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while handling authentication error");
            }
        }

        #endregion

        #region OpenVersionHistoryCommand

        public DelegateCommand OpenVersionHistoryCommand { get; private set; }

        private void OpenVersionHistoryCommandAction()
        {
            // The dialog closes before the history opens for the first item. With navigation
            // option None, the command is enabled only when there is exactly one item and it has
            // versions.
            this.RaiseCloseRequest();
            this.VersionHistoryPresenterService.Show(this.Options.Items.First());
        }

        #endregion

        #endregion

        #endregion

        [ImportingConstructor]
        public VersionControlAddNewVersionViewModel(IFileSystem fileSystem, IMessageDialog messageDialog,
            IItemTypeSystem itemTypeSystem, IFileBrowserDialog fileBrowserDialog, IPreviewsGenerator previewsGenerator,
            IWorkflowsContainer workflowsContainer, IVersionControlSystem versionControlSystem,
            IPopupNotificationsQueue popupNotificationsQueue, IDragDropDataObjectManager dragDropDataObjectManager,
            IVersionHistoryPresenterService versionHistoryPresenterService)
        {
            this.FileSystem = fileSystem;
            this.MessageDialog = messageDialog;
            this.ItemTypeSystem = itemTypeSystem;
            this.PreviewsGenerator = previewsGenerator;
            this.WorkflowsContainer = workflowsContainer;
            this.FileBrowserDialog = fileBrowserDialog;
            this.VersionControlSystem = versionControlSystem;
            this.PopupNotificationsQueue = popupNotificationsQueue;
            this.DragDropDataObjectManager = dragDropDataObjectManager;
            this.VersionHistoryPresenterService = versionHistoryPresenterService;
            // The previews view model receives this instance as its owner and is disposed along
            // with it in OnDispose.
            this.VersionPreviewsViewModel = new VersionPreviewsViewModel(this);

            // No can-execute predicate is passed to either command; the view binds to
            // CanAddVersion and CanOpenVersionHistory instead.
            this.AddVersionCommand = new DelegateCommand(this.AddNewVersionCommandAction);
            this.OpenVersionHistoryCommand = new DelegateCommand(this.OpenVersionHistoryCommandAction);
        }

        public void Initialize(AddNewVersionDialogOptions options)
        {
            // When version control is disabled, the message is shown without awaiting, the window
            // closes, and the method returns before Options is set, so none of the Refresh steps
            // run.
            if (!this.VersionControlSystem.IsEnabled)
            {
                this.MessageDialog.ShowVersionControlNotAvailableMessageAsync();
                this.CloseWindow();

                return;
            }

            this.Options = options;
            this.Description = options.InitialDescription;
            // Places the caret after the initial text; for example, an initial description of
            // "Fix" gives index 3.
            this.DescriptionTextCarentIndex = this.Description.Length;

            // Previews are set up before the Refresh calls; those calls depend only on Options,
            // the workflows and the version control permissions.
            this.VersionPreviewsViewModel.Initialize();

            this.RefreshTitles();
            this.RefreshStatuses();
            this.RefreshShowComment();
            this.RefreshCanOpenVersionHistory();
        }

        private void RefreshTitles()
        {
            // More than one item uses the plural titles. A single item with no versions always
            // gets "Add to Version Control" and keeps the default caption, whatever the mode.
            if (this.Options.Items.Count() > 1)
            {
                this.SetTitleBasedOnDialogModeForMultipleItems();
                return;
            }

            IBaseItem item = this.Options.Items.First();
            if (item.HasVersions())
            {
                this.SetTitleBasedOnDialogMode();
                return;
            }

            this.Title = "Add to Version Control";
        }

        private void RefreshStatuses()
        {
            // The status pickers appear only when all three hold: AddNewVersion mode, at least one
            // workflow, and permission to change workflow statuses.
            if (this.Options.Mode == AddNewVersionDialogMode.AddNewVersion && this.WorkflowsContainer.Any() &&
                this.VersionControlSystem.HasPermissionsToChangeWorkflowsStatuses())
            {
                // Each workflow creates its enum, and each enum becomes one picker, preselected by
                // CreateStatusViewModel.
                this.mWorkflowEnums.AddRange(this.WorkflowsContainer.Select(s => s.CreateEnum()));
                this.Statuses =
                    this.mWorkflowEnums.Select(w => this.CreateStatusViewModel(w))
                        .ToArray();
                this.ShowStatuses = true;
            }
        }

        private void RefreshShowComment()
        {
            // The comment field appears only in AddNewVersion mode when the version control system
            // grants comment permission.
            if (this.Options.Mode == AddNewVersionDialogMode.AddNewVersion &&
                this.VersionControlSystem.HasPermissionsToComment())
            {
                this.ShowComment = true;
            }
        }

        private void RefreshCanAddVersion()
        {
            // True only when the description contains a non-whitespace character; for example, "
            // " gives false and " a " gives true.
            this.CanAddVersion = this.Description.IsNotNullOrEmpty() && this.Description.IsNotNullOrWhiteSpace();
        }

        private void RefreshCanOpenVersionHistory()
        {
            // Navigation options other than these two leave CanOpenVersionHistory unchanged, which
            // is false unless set earlier.
            switch (this.Options.NavigationOptions)
            {
                case AddNewVersionDialogNavigationOptions.None:
                    this.CanOpenVersionHistory = this.Options.Items.Count() == 1 && this.Options.Items.First().HasVersions();
                    break;

                case AddNewVersionDialogNavigationOptions.DontAllowVersionHistoryNavigation:
                    this.CanOpenVersionHistory = false;
                    break;
            }
        }

        private void SetTitleBasedOnDialogMode()
        {
            // Used only for a single item that already has versions. AddNewVersion keeps the
            // default "ADD VERSION" caption.
            switch (this.Options.Mode)
            {
                case AddNewVersionDialogMode.AddNewVersion:
                    this.Title = "Add to Version Control";
                    break;

                case AddNewVersionDialogMode.AddNewVariant:
                    this.AddVersionButtonCaption = "ADD VARIANT";
                    this.Title = "Add New Variant";
                    break;

                case AddNewVersionDialogMode.RollbackToVersion:
                    this.AddVersionButtonCaption = "ROLLBACK";
                    this.Title = "Rollback to Version";
                    break;
            }
        }

        private void SetTitleBasedOnDialogModeForMultipleItems()
        {
            // Same as SetTitleBasedOnDialogMode, except that the variant mode uses plural wording;
            // rollback uses the same caption and title for one item or many.
            switch (this.Options.Mode)
            {
                case AddNewVersionDialogMode.AddNewVersion:
                    this.Title = "Add to Version Control";
                    break;

                case AddNewVersionDialogMode.AddNewVariant:
                    this.AddVersionButtonCaption = "ADD VARIANTS";
                    this.Title = "Add Variants";
                    break;

                case AddNewVersionDialogMode.RollbackToVersion:
                    this.AddVersionButtonCaption = "ROLLBACK";
                    this.Title = "Rollback to Version";
                    break;
            }
        }

        private VersionStatusViewModel CreateStatusViewModel(WorkflowEnum workflowEnum)
        {
            // The picker starts at the workflow's none value. It is replaced only when
            // Options.Statuses holds a status for this workflow's name and that status maps to an
            // enum value; if several match, the first one is used.
            StatusEnumValue statusEnum = workflowEnum.NoneStatus;
            if (this.Options.Statuses.Any())
            {
                Status status = this.Options.Statuses.GetStatusesForWorkflow(workflowEnum.Name).FirstOrDefault();
                if (status != null)
                {
                    StatusEnumValue newStatusEnum = workflowEnum.GetEnumForStatus(status);
                    if (newStatusEnum != null)
                    {
                        statusEnum = newStatusEnum;
                    }
                }
            }

            return new VersionStatusViewModel(statusEnum);
        }

        protected override void OnDispose()
        {
            // The base class cleanup runs first, then the owned previews view model is disposed.
            base.OnDispose();

            this.VersionPreviewsViewModel.Dispose();
        }
    }
}
