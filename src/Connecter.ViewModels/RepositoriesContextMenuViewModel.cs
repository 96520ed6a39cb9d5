/*
 * Drives the context menu of a repositories tree: it builds a fixed list of menu items (built-in
 * commands, one wrapper per imported IRepositoriesContextMenuCommand, a separator and two
 * checkboxes) and points them at whichever tree node the menu was opened on. SetTarget must be
 * called with that node before the menu is evaluated, because every can-execute, title, checked
 * and visibility delegate reads the target list it computes. Most actions first copy the targets
 * they need and then call SetTarget(null), so the work that follows no longer depends on menu
 * state. The work itself goes to IRepositoriesManager, the clipboard, the copy/move service and
 * message dialogs. Color changes go through a SelectColorMessage whose callbacks apply the chosen
 * color later.
 */
using Connecter.Composition;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;


namespace Connecter.ViewModels
{
    /// <summary>
    /// MEF exports this under a name, and the Shared creation policy gives one instance per
    /// container, so every menu opening reuses it and resets it through SetTarget.
    /// </summary>
    [ExportViewModel("RepositoriesContextMenuViewModel")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RepositoriesContextMenuViewModel : BaseViewModel, IRepositoriesContextMenuViewModel
    {
        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly IDispatcherService mDispatcher;
        private readonly IMessageMediator mMessageMediator;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
        private readonly ICopyMoveFilesApplicationService mCopyMoveFilesApplicationService;
        /// <summary>
        /// Imported command parts. ImportMany may supply none, in which case the menu holds only
        /// the built-in items.
        /// </summary>
        private readonly IEnumerable<IRepositoriesContextMenuCommand> mContextMenuCommands;
        /// <summary>
        /// The exact node passed to SetTarget. Cut, copy, paste folder and create-folder act on
        /// this node rather than on the computed target list.
        /// </summary>
        private IRepositoriesTreeNodeViewModel mTarget;
        /// <summary>
        /// Nodes the commands act on, derived from mTarget by GetContextCommandCommandTargets and
        /// empty when there is no target. Every predicate and title delegate below reads this
        /// array.
        /// </summary>
        private ImmutableArray<IRepositoriesTreeNodeViewModel> mContextMenuCommandTargets;

        [ImportingConstructor]
        public RepositoriesContextMenuViewModel(IFileSystem fileSystem, IMessageDialog messageDialog, IDispatcherService dispatcher, IMessageMediator messageMediator, IPermissionsManager permissionsManager, ICurrentStateService currentStateService, IRepositoriesManager repositoriesManager, IFolderBrowserDialog folderBrowserDialog, ILoadingDialogPresenterService loadingDialogPresenter, ICopyMoveFilesApplicationService copyMoveFilesApplicationService, [ImportMany] IEnumerable<IRepositoriesContextMenuCommand> contextMenuCommands)
        {
            mFileSystem = fileSystem;
            mDispatcher = dispatcher;
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
            mPermissionsManager = permissionsManager;
            mCurrentStateService = currentStateService;
            mRepositoriesManager = repositoriesManager;
            mFolderBrowserDialog = folderBrowserDialog;
            mLoadingDialogPresenter = loadingDialogPresenter;
            mCopyMoveFilesApplicationService = copyMoveFilesApplicationService;
            mContextMenuCommands = contextMenuCommands;
            // Starts as Empty rather than default, because touching Length or First on a default
            // ImmutableArray throws. This way predicates evaluated before the first SetTarget
            // simply see zero targets.
            mContextMenuCommandTargets = ImmutableArray<IRepositoriesTreeNodeViewModel>.Empty;

            // Each command gets this view model, its caption, an action and, optionally, a
            // can-execute predicate. Relocate, hide and star also pass a function that recomputes
            // the shown text from the current targets. Star passes null for the predicate.
            var openInExplorerCommand = new ViewModelCommand(this, "Open in Explorer", OpenInExplorerAction, CanOpenInExplorer);
            var renameCommand = new ViewModelCommand(this, "Rename", GoIntoEditModeCommandAction, CanGoIntoEditMode);
            var relocateCommand = new ViewModelCommand(this, "Relocate missing folder", RelocateRepositoryAction, CanRelocateRepository, GetRelocateRepositoryTitle);
            var hideCommand = new ViewModelCommand(this, "Hide", HideUnhideAction, CanUnhideHide, GetHideUnhideCommandTitle);
            var starCommand = new ViewModelCommand(this, "Star", StarUnstarAction, null, GetStarUnstarCommandTitle);
            var removeCommand = new ViewModelCommand(this, "Remove", RemoveRepositoryCommandAction, CanRemoveRepository);
            var changeColorCommand = new ViewModelCommand(this, "Change color", ShowColorPanelAction);
            var cutCommand = new ViewModelCommand(this, "Cut", CutRepositoryCommandAction, CanCutRepository);
            var copyCommand = new ViewModelCommand(this, "Copy", CopyRepositoryCommandAction, CanCopyRepository);
            var pasteFilesCommand = new ViewModelCommand(this, "Paste files", PasteFilesCommandAction, CanPasteFiles);
            var pasteFoldersCommand = new ViewModelCommand(this, "Paste folder", PasteFoldersCommandAction, CanPasteFolders);
            var deleteCommand = new ViewModelCommand(this, "Delete", DeleteRepositoryFromFSCommandAction, CanDeleteRepositoryFromFS);
            var createNewFolderCommand = new ViewModelCommand(this, "Create New Folder", CrateNewRepositoryInFSCommandAction, CanCreateNewRepositoryInFS);
            // The two checkbox commands share IsToggleShowFilesInSubfoldersCommandVisible, and so
            // does the separator added later, so all three show or hide together.
            var showFilesInSubfoldersCommand = new CheckBoxViewModelCommand(this, "Show files in subfolders", ToggleShowFilesInSubfoldersAction, IsShowFilesInSubfoldersChecked, IsToggleShowFilesInSubfoldersCommandVisible);
            var showFilesInSubfoldersApplyOnSubfoldersCommand = new CheckBoxViewModelCommand(this, "Apply on subfolders", ToggleShowFilesInSubfoldersApplyOnSubfoldersCommandAction, IsToggleShowFilesInSubfoldersApplyOnSubfoldersChecked, IsToggleShowFilesInSubfoldersCommandVisible);

            // The order here sets the menu order. Change color is placed after Create New Folder,
            // not in the order the commands were created.
            ContextMenuItems = ImmutableArray.Create<object>(openInExplorerCommand, renameCommand, relocateCommand, hideCommand, starCommand, removeCommand, cutCommand, copyCommand, pasteFilesCommand, pasteFoldersCommand, deleteCommand, createNewFolderCommand, changeColorCommand);
            // Every imported command is wrapped in a RepositoriesContextMenuCommandViewModel bound
            // to this view model, after the built-in commands.
            ContextMenuItems = ContextMenuItems.AddRange(mContextMenuCommands.Select(c => new RepositoriesContextMenuCommandViewModel(this, c)));
            ContextMenuItems = ContextMenuItems.Add(new SeparatorViewModel(IsToggleShowFilesInSubfoldersCommandVisible));
            ContextMenuItems = ContextMenuItems.Add(showFilesInSubfoldersCommand);
            ContextMenuItems = ContextMenuItems.Add(showFilesInSubfoldersApplyOnSubfoldersCommand);
        }

        /// <summary>
        /// Only the constructor assigns this. Each Add or AddRange returns a new immutable array,
        /// so the property is reassigned at every step.
        /// </summary>
        public ImmutableArray<object> ContextMenuItems { get; private set; }

        /// <summary>
        /// Null whenever there is no target. Otherwise it holds the clicked node's repository plus
        /// the repositories of all command targets, rebuilt by SetTarget.
        /// </summary>
        internal RepositoriesContextMenuCommandContext CurrentContext { get; private set; }

        private void OpenInExplorerAction()
        {
            // Runs only for a single target. The repository is read before SetTarget(null) empties
            // the target array.
            if (mContextMenuCommandTargets.Length != 1)
                return;

            var repository = mContextMenuCommandTargets.First().Repository;

            SetTarget(null);
            OpenRepositoryInExplorer(repository);
        }

        /// <summary>
        /// Offered only for exactly one target whose folder still exists on disk.
        /// </summary>
        private bool CanOpenInExplorer() => mContextMenuCommandTargets.Length == 1 && !mContextMenuCommandTargets.First().Repository.IsMissingInFS;

        private void OpenRepositoryInExplorer(IRepository repository)
        {
            try
            {
                // Hands the folder's full path to Process.Start. Any exception, such as a folder
                // that vanished after the menu opened, is logged and shown instead of propagating.
                Process.Start(repository.DirectoryPath.FullPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "exception while trying to open in explorer folder: " + repository.DirectoryPath);
                mMessageDialog.ShowError(ex, "Could not locate that folder :/");
            }
        }

        /// <summary>
        /// The finally block clears the target on every path, including the early return for no
        /// targets or no permission.
        /// </summary>
        private void ShowColorPanelAction()
        {
            try
            {
                // The repositories are copied into an array before the target is cleared, because
                // the color panel callbacks keep using this array after the menu state is gone.
                var repositories = mContextMenuCommandTargets.Select(r => r.Repository).ToArray();
                if (repositories.Length == 0 || !HasWritePermissions("b8e86f7d-23ba-4b05-8f5e-a26a8ed619c5"))
                    return;

                ShowColorsPanelForRepositories(repositories);
            }
            finally
            {
                SetTarget(null);
            }
        }

        /// <summary>
        /// Sets a global UI flag that stays true until the selector's closed callback,
        /// OnColorSelectorClosed, resets it.
        /// </summary>
        private void ShowColorsPanelForRepositories(IReadOnlyList<IRepository> repositories)
        {
            UIState.Instance.HasPendingRepositoryContextMenuCommands = true;

            // Item1 is the color to preselect (null when selected repositories disagree). Item2 is
            // the initial state of the apply-to-subfolders checkbox.
            var colorSelectorData = GetColorSelectorData(repositories);
            // Both lambdas capture the repositories list, so later panel events act on the
            // repositories chosen when the panel opened.
            var message = new SelectColorMessage("SELECT FOLDER COLOR", "Apply to sub-folders",
                                                 mRepositoriesManager.DefaultRepositoryColor,
                                                 colorSelectorData.Item1,
                                                 colorSelectorData.Item2,
                                                 (selectedColor, applyToSubfolders)
                                                     => OnColorSelected(repositories, selectedColor, applyToSubfolders),
                                                 (selectedColor, applyToSubfolders)
                                                     => OnApplyToSubfoldersChanged(repositories, selectedColor, applyToSubfolders),
                                                 OnColorSelectorClosed);
            mMessageMediator.SendMessage(message);
        }

        private void OnColorSelectorClosed()
        {
            UIState.Instance.HasPendingRepositoryContextMenuCommands = false;
        }

        /// <summary>
        /// Confirming a color replaces the color but keeps each colored repository's own
        /// apply-to-subfolders flag (preserveColor false, preserveApplyToSubfoldersValue true). The
        /// flags matter only when several repositories are selected.
        /// </summary>
        private void OnColorSelected(IReadOnlyList<IRepository> repositories, Color selectedColor, bool applyToSubfolders)
        {
            UpdateRepositoryColor(repositories, selectedColor, applyToSubfolders, false, true);
        }

        /// <summary>
        /// Toggling the checkbox changes only the apply flag: colored repositories keep their color
        /// (preserveColor true), and uncolored ones get the selected color or the default.
        /// </summary>
        private void OnApplyToSubfoldersChanged(IReadOnlyList<IRepository> repositories, Color? selectedColor, bool applyToSubfolders)
        {
            UpdateRepositoryColor(repositories, selectedColor, applyToSubfolders, true, false);
        }

        private Tuple<Color?, bool> GetColorSelectorData(IReadOnlyList<IRepository> repositories)
        {
            if (repositories.Count == 1)
                return GetSignleRepositoryColorSelectorValue(repositories.First());
            return GetRepositoriesColorSelectorValue(repositories);
        }

        /// <summary>
        /// The repository's own color wins, together with its apply flag. Otherwise a non-null
        /// result of GetParentColorWithApplyOnSuboflders supplies the color while the flag stays
        /// false. With neither, the manager's default color is shown.
        /// </summary>
        private Tuple<Color?, bool> GetSignleRepositoryColorSelectorValue(IRepository repository)
        {
            var color = mRepositoriesManager.DefaultRepositoryColor;
            var applyToSubfolders = false;

            if (repository.Color != null)
            {
                var repoColor = repository.Color;
                color = repoColor.Color;
                applyToSubfolders = repoColor.ApplyOnSubfolders;
            }
            else
            {
                var filteredParentColor = repository.GetParentColorWithApplyOnSuboflders();
                if (filteredParentColor != null)
                {
                    color = filteredParentColor.Color;
                }
            }

            return Tuple.Create<Color?, bool>(color, applyToSubfolders);
        }

        /// <summary>
        /// Folds each repository's single value into one. The color becomes null as soon as any
        /// repository differs, and stays null, because a Color never equals a null nullable. The
        /// flag becomes false as soon as any flag differs.
        /// </summary>
        private Tuple<Color?, bool> GetRepositoriesColorSelectorValue(IReadOnlyList<IRepository> repositories)
        {
            var firstItem = GetSignleRepositoryColorSelectorValue(repositories.First());
            var color = firstItem.Item1;
            var applyToSubfolders = firstItem.Item2;

            // Example: (Red, true), (Red, true), (Blue, true) gives (null, true). (Red, true),
            // (Red, false) gives (Red, false).
            for (var i = 1; i < repositories.Count; i++)
            {
                var repo = repositories[i];
                var repoColor = GetSignleRepositoryColorSelectorValue(repo);
                if (repoColor.Item1 == null || !repoColor.Item1.Equals(color))
                    color = null;

                if (repoColor.Item2 != applyToSubfolders)
                    applyToSubfolders = false;
            }

            return Tuple.Create(color, applyToSubfolders);
        }

        private void UpdateRepositoryColor(IReadOnlyList<IRepository> repositories, Color? selectedColor, bool applyToSubfolders, bool preserveColor, bool preserveApplyToSubfoldersValue)
        {
            // The task is not awaited by the caller. Any failure goes to OnError, which logs it
            // and shows an error dialog.
            UpdateRepositoriesColorAsync(repositories, selectedColor, applyToSubfolders, preserveColor, preserveApplyToSubfoldersValue).CaptureContext().OnError(ex =>
            {
                Log.Error(ex, "exception while trying to change color for repository");
                mMessageDialog.ShowError(ex, "Cloud not change color of folder\nSomething whent very wrong...");
            });
        }

        private async Task UpdateRepositoriesColorAsync(IReadOnlyList<IRepository> repositories, Color? selectedColor, bool applyToSubfolders, bool preserveColor, bool preserveApplyToSubfoldersValue)
        {
            // A single repository ignores both preserve flags and takes exactly the selected
            // values.
            if (repositories.Count == 1)
                await UpdateSingleRepositoryColor(repositories.First(), selectedColor, applyToSubfolders);
            else
                await UpdateRepositoriesColor(repositories, selectedColor, applyToSubfolders, preserveColor, preserveApplyToSubfoldersValue);
        }

        private async Task UpdateSingleRepositoryColor(IRepository repository, Color? selectedColor, bool applyToSubfolders)
        {
            // A null selection falls back to the manager's default color.
            var color = selectedColor ?? mRepositoriesManager.DefaultRepositoryColor;
            var newColorValue = new RepositoryColor(color, applyToSubfolders);
            var overrideSubfolderColors = false;
            // The override question is asked only when the color will cascade and
            // HasChildrenWithAssignedColorAsync reports colored children.
            if (newColorValue.ApplyOnSubfolders)
            {
                var hasChildrenWithAssignedColors = await mRepositoriesManager.HasChildrenWithAssignedColorAsync(repository);
                if (hasChildrenWithAssignedColors)
                {
                    var message = mMessageDialog.ShowQuestion("One or more subfolders already have assigned color.\n\nWould you like to override using the current color?", "Override", "Cancel", false, "Cancel");
                    // Only the primary answer sets override. Cancel or any other answer still
                    // saves the new color, just without overwriting the subfolders' colors.
                    overrideSubfolderColors = message == MessageDialogResult.Primary;
                }
            }

            await mRepositoriesManager.UpdateRepositoryColorAsync(repository, newColorValue, overrideSubfolderColors);
        }

        private async Task UpdateRepositoriesColor(IReadOnlyList<IRepository> repositories, Color? selectedColor, bool applyToSubfolders, bool preserveColor, bool preserveApplyToSubfoldersValue)
        {
            var overrideSubfolderColors = false;
            // The question depends on the applyToSubfolders argument, not on any preserved
            // per-repository flag. It is asked at most once, and the loop breaks at the first
            // repository with colored children. That single answer then applies to every
            // repository.
            if (applyToSubfolders)
            {
                foreach (var repository in repositories)
                {
                    var hasChildrenWithAssignedColors = await mRepositoriesManager.HasChildrenWithAssignedColorAsync(repository);
                    if (hasChildrenWithAssignedColors)
                    {
                        var message = mMessageDialog.ShowQuestion("One or more folders have subfolders with assigned color.\n\nWould you like to override using the current color?", "Override", "Cancel", false, "Cancel");
                        overrideSubfolderColors = message == MessageDialogResult.Primary;
                        break;
                    }
                }
            }

            var tasks = new List<Task>();
            // Updates start in order of ascending DirectoryPath.Length, so shorter paths start
            // first. None is awaited before the next starts, so this orders only the starts, not
            // the completions.
            repositories.OrderBy(r => r.DirectoryPath.Length)
                        .ForEach(r =>
                        {
                            var repositoryVm = r;
                            var color = Colors.Transparent;
                            var applyOnSubfolders = false;
                            RepositoryColor newColor = null;

                            // Example: with preserveApplyToSubfoldersValue set, a repository
                            // colored (Red, true) keeps true whatever the argument says. An
                            // uncolored repository takes the argument.
                            if (preserveApplyToSubfoldersValue && r.Color != null)
                                applyOnSubfolders = r.Color.ApplyOnSubfolders;
                            else
                                applyOnSubfolders = applyToSubfolders;

                            if (preserveColor && r.Color != null)
                                color = r.Color.Color;
                            else
                                // if it is not preserving the color then it's safe to assume that selectedColor has value because the ColorPicker's OK button is enabled
                                color = selectedColor ?? mRepositoriesManager.DefaultRepositoryColor;

                            newColor = new RepositoryColor(color, applyOnSubfolders);
                            // Each failure is logged here. The task is also collected, so
                            // Task.WhenAll below faults and the caller's OnError shows the error
                            // too.
                            var task = mRepositoriesManager.UpdateRepositoryColorAsync(repositoryVm, newColor, overrideSubfolderColors);
                            task.CaptureContext().OnError(ex =>
                            {
                                Log.Error(ex, "Error while updating repository color");
                            });
                            tasks.Add(task);
                        });

            await Task.WhenAll(tasks);
        }

        private void RelocateRepositoryAction()
        {
            // Usage is tracked before the checks, so it is recorded even when the action is
            // refused.
            Analytics.TrackFeature(Analytics.Features.Folders_LocateFolder);
            // Both refusal paths clear the target. The permission check shows its own error
            // dialog.
            if (mContextMenuCommandTargets.Length != 1 || !HasWritePermissions("7f48f65a-1a79-410c-8d81-4f8474c8239c"))
            {
                SetTarget(null);
                return;
            }

            var repository = mContextMenuCommandTargets.First().Repository;

            SetTarget(null);
            // A fresh action object is built for each run, from the shared services plus the
            // single repository captured before clearing.
            var command = new RelocateMissingRepositoryAction(mFileSystem, mMessageDialog, mMessageMediator,
                                                              mRepositoriesManager,
                                                              mFolderBrowserDialog,
                                                              mLoadingDialogPresenter,
                                                              new RelocateMissingRepositoryActionParams(repository));
            command.Execute();
        }

        /// <summary>
        /// Offered for one target that is missing on disk or is a user root.
        /// GetRelocateRepositoryTitle picks the wording.
        /// </summary>
        private bool CanRelocateRepository() => mContextMenuCommandTargets.Length == 1 && (mContextMenuCommandTargets.First().Repository.IsMissingInFS || mContextMenuCommandTargets.First().Repository.IsUserRoot);

        private string GetRelocateRepositoryTitle()
        {
            // An empty title when there is not exactly one target, matching the predicate refusing
            // that case.
            if (mContextMenuCommandTargets.Length != 1)
                return string.Empty;

            if (mContextMenuCommandTargets.First().Repository.IsMissingInFS)
                return "Relocate missing folder";

            return "Relocate folder";
        }

        private string GetStarUnstarCommandTitle()
        {
            if (mContextMenuCommandTargets.Length == 1)
            {
                if (!mContextMenuCommandTargets.First().Repository.IsStarred)
                    return "Star";
                return "Unstar";
            }

            // Several targets read "Unstar" only when none is unstarred, which includes zero
            // targets. One unstarred target among them makes it "Star".
            if (!mContextMenuCommandTargets.Any(r => !r.Repository.IsStarred))
                return "Unstar";
            return "Star";
        }

        private void StarUnstarAction()
        {
            if (mContextMenuCommandTargets.Length == 0)
            {
                SetTarget(null);
                return;
            }

            var tragets = mContextMenuCommandTargets;
            // The decision comes from the title while targets are still set, so the action always
            // matches the text the menu showed.
            var shouldStar = GetStarUnstarCommandTitle() == "Star";

            SetTarget(null);

            if (shouldStar)
                StartRepositories(tragets);
            else
                UnstartRepositories(tragets);
        }

        /// <summary>
        /// Already starred repositories are skipped, so "Star" on a mixed selection stars only the
        /// rest. The calls are started without waiting, and failures are only logged.
        /// </summary>
        private void StartRepositories(ImmutableArray<IRepositoriesTreeNodeViewModel> viewModels)
        {
            Analytics.TrackFeature(Analytics.Features.Folders_Star);

            var repositories = viewModels.Select(vm => vm.Repository)
                                         .Where(r => !r.IsStarred);

            foreach (var repository in repositories)
            {
                mRepositoriesManager.StarRepositoryAsync(repository)
                                    .CaptureContext()
                                    .OnError(x =>
                                    {
                                        Log.Error(x, "exception while trying to star repository - {0}", repository);
                                    });
            }
        }

        /// <summary>
        /// Mirrors the star path for starred repositories, without tracking usage.
        /// </summary>
        private void UnstartRepositories(ImmutableArray<IRepositoriesTreeNodeViewModel> viewModels)
        {
            var repositories = viewModels.Select(vm => vm.Repository)
                                         .Where(r => r.IsStarred);

            foreach (var repository in repositories)
            {
                mRepositoriesManager.UnstarRepositoryAsync(repository)
                                    .CaptureContext()
                                    .OnError(x =>
                                    {
                                        Log.Error(x, "exception while trying to unstar repository - {0}", repository);
                                    });
            }
        }

        private void ToggleShowFilesInSubfoldersAction()
        {
            if (mContextMenuCommandTargets.Length != 1)
                return;

            // Clicking an unselected node first makes its repository the selected one. The toggle
            // then acts on SelectedRepository as read back from the state service, and stops if
            // that is null.
            var target = mContextMenuCommandTargets.First();
            SetTarget(null);
            if (!target.IsSelected)
                mCurrentStateService.SelectedRepository = target.Repository;

            var repository = mCurrentStateService.SelectedRepository;
            if (repository == null)
                return;

            ToggleShowFilesInSubfoldersForRepository(repository);
        }

        /// <summary>
        /// This is async void, so the catch block is the only place its failures end up. They are
        /// tracked and logged, never shown.
        /// </summary>
        private async void ToggleShowFilesInSubfoldersForRepository(IRepository repository)
        {
            try
            {
                var oldValue = repository.ShowFilesInSubfolders.IsEnabled;
                // Off turns it on with applyOnSubfolders false. On turns it off entirely.
                if (!oldValue)
                {
                    Analytics.TrackFeature(Analytics.Features.Folders_ShowFiles);
                    await mRepositoriesManager.EnableShowFilesInSubfoldersAsync(repository, false);
                }
                else
                {
                    Analytics.TrackFeature(Analytics.Features.Folders_ShowFilesInSubfolders);
                    await mRepositoriesManager.DisableShowFilesInSubfoldersAsync(repository);
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackException(ex, "exception while changing ShowFilesInSubfolders");
                Log.Error(ex, "exception while changing ShowFilesInSubfolders");
            }
        }

        private bool IsShowFilesInSubfoldersChecked() => mContextMenuCommandTargets.Length == 1 && mContextMenuCommandTargets.First().Repository.ShowFilesInSubfolders.IsEnabled;

        /// <summary>
        /// The separator and both checkboxes show only for a single target with at least one child.
        /// </summary>
        private bool IsToggleShowFilesInSubfoldersCommandVisible() => mContextMenuCommandTargets.Length == 1 && mContextMenuCommandTargets.First().Repository.ChildrenCount > 0;

        private void ToggleShowFilesInSubfoldersApplyOnSubfoldersCommandAction()
        {
            if (mContextMenuCommandTargets.Length != 1)
                return;

            // Uses the same selection steps as ToggleShowFilesInSubfoldersAction.
            var target = mContextMenuCommandTargets.First();
            SetTarget(null);
            if (!target.IsSelected)
                mCurrentStateService.SelectedRepository = target.Repository;

            var repository = mCurrentStateService.SelectedRepository;
            if (repository == null)
                return;

            ToggleShowFilesInSubfoldersApplyOnSubfolders(repository);
        }

        private async void ToggleShowFilesInSubfoldersApplyOnSubfolders(IRepository repository)
        {
            try
            {
                // Both directions call EnableShowFilesInSubfoldersAsync, passing the inverted
                // ApplyOnSubfolders value.
                var newValue = !repository.ShowFilesInSubfolders.ApplyOnSubfolders;
                await mRepositoriesManager.EnableShowFilesInSubfoldersAsync(repository, newValue);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "exception while changing ShowFilesInSubfolders.ApplyOnSubfolders");
            }
        }

        private bool IsToggleShowFilesInSubfoldersApplyOnSubfoldersChecked() => mContextMenuCommandTargets.Length == 1 && mContextMenuCommandTargets.First().Repository.ShowFilesInSubfolders.ApplyOnSubfolders;

        private void GoIntoEditModeCommandAction()
        {
            if (mContextMenuCommandTargets.Length != 1)
                return;

            // The node is captured before SetTarget(null) empties the array, then switched into
            // inline rename.
            var target = mContextMenuCommandTargets.First();

            SetTarget(null);

            if (target != null)
                target.IsInEditMode = true;
        }

        /// <summary>
        /// Root directory paths cannot be renamed.
        /// </summary>
        private bool CanGoIntoEditMode() => mContextMenuCommandTargets.Length == 1 && !mContextMenuCommandTargets.First().Repository.DirectoryPath.IsRoot;

        private void HideUnhideAction()
        {
            var viewModels = mContextMenuCommandTargets;
            // The direction comes from the title before clearing, as in StarUnstarAction.
            var shouldHide = GetHideUnhideCommandTitle() == "Hide";

            SetTarget(null);

            if (viewModels.Length == 0)
                return;

            if (shouldHide)
                HideRepositories(viewModels);
            else
                UnhideUnhideRepositories(viewModels);
        }

        private string GetHideUnhideCommandTitle()
        {
            if (mContextMenuCommandTargets.Length == 1)
            {
                if (!mContextMenuCommandTargets.First().Repository.IsHidden)
                    return "Hide";

                return "Unhide";
            }

            // User roots are ignored. Several targets read "Unhide" only when every non-root
            // target is hidden. Example: [user root, hidden A, visible B] gives "Hide".
            if (!mContextMenuCommandTargets.Where(vm => !vm.Repository.IsUserRoot).Any(vm => !vm.Repository.IsHidden))
                return "Unhide";

            return "Hide";
        }

        /// <summary>
        /// One user root alone disables the command. With several targets, any node whose view
        /// model is not a user root enables it.
        /// </summary>
        private bool CanUnhideHide()
        {
            if (mContextMenuCommandTargets.Length == 0)
                return false;

            if (mContextMenuCommandTargets.Length == 1)
                return !mContextMenuCommandTargets.First().Repository.IsUserRoot;

            return mContextMenuCommandTargets.Any(vm => !vm.IsUserRoot);
        }

        private void HideRepositories(ImmutableArray<IRepositoriesTreeNodeViewModel> viewModels)
        {
            Analytics.TrackFeature(Analytics.Features.Folders_Hide);

            IEnumerable<IRepository> repositories = null;
            // User roots and already hidden repositories are skipped. Each hide is started without
            // waiting, and failures are only logged.
            repositories = viewModels.Select(vm => vm.Repository).Where(r => !r.IsUserRoot && !r.IsHidden);

            foreach (var repository in repositories)
            {
                mRepositoriesManager.HideRepositoryAsync(repository)
                                    .ContinueOnDefaultContext()
                                    .OnError(x =>
                                    {
                                        Log.Error(x, "exception while trying to hide repository - " + repository);
                                    });
            }
        }

        private void UnhideUnhideRepositories(ImmutableArray<IRepositoriesTreeNodeViewModel> viewModels)
        {
            // Only hidden repositories are unhidden. This filter does not exclude user roots.
            var repositories = viewModels.Select(vm => vm.Repository)
                                         .Where(r => r.IsHidden);

            foreach (var repository in repositories)
            {
                mRepositoriesManager.UnhideRepositoryAsync(repository)
                                    .ContinueOnDefaultContext()
                                    .OnError(x =>
                                    {
                                        Log.Error(x, "exception while trying to unhide repository - " + repository);
                                    });
            }
        }

        /// <summary>
        /// The predicate checks the target list, but the action cuts the folder of mTarget, the
        /// node that was clicked.
        /// </summary>
        private bool CanCutRepository() => mContextMenuCommandTargets.Count() == 1 && !mContextMenuCommandTargets.First().Repository.IsMissingInFS;

        private void CutRepositoryCommandAction()
        {
            var target = mTarget;
            SetTarget(null);

            if (target != null)
                ClipboardService.CutFile(target.Repository.DirectoryPath.FullPath);
        }

        private bool CanCopyRepository() => mContextMenuCommandTargets.Count() == 1 && !mContextMenuCommandTargets.First().Repository.IsMissingInFS;

        /// <summary>
        /// Copies mTarget's folder path to the clipboard. A clipboard failure is logged and the
        /// menu action ends quietly.
        /// </summary>
        private void CopyRepositoryCommandAction()
        {
            var target = mTarget;
            SetTarget(null);

            if (target != null)
            {
                try
                {
                    ClipboardService.CopyFileToClipboard(target.Repository.DirectoryPath.FullPath);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while copying files to clipboard");
                }
            }
        }

        /// <summary>
        /// The clipboard is queried every time the predicate runs, that is, on each refresh
        /// triggered by SetTarget.
        /// </summary>
        private bool CanPasteFiles()
        {
            return mContextMenuCommandTargets.Count() == 1 &&
                   ClipboardService.ContainsFilePathsInDropList() &&
                   !mContextMenuCommandTargets.First().Repository.IsMissingInFS;
        }

        /// <summary>
        /// This is async void, so the catch block logs every failure, including one from the
        /// copy/move service.
        /// </summary>
        private async void PasteFilesCommandAction()
        {
            try
            {
                // Stops when the clipboard has no preferred drop effect. An effect that includes
                // Move makes it a move; anything else copies.
                DragDropEffects effect = DragDropEffects.None;
                if (!ClipboardService.TryExtractPreferredDropEffect(out effect))
                    return;

                // The destination is the single target's folder. This action does not clear the
                // target.
                var destinationPath = mContextMenuCommandTargets.First().Repository.DirectoryPath;
                var options = effect.HasFlag(DragDropEffects.Move) ? CopyMoveOptions.MoveWithDefaultOptions : CopyMoveOptions.CopyWithDefaultOptions;
                IEnumerable<string> filePaths = null;
                if (ClipboardService.TryGetFilesDropList(out filePaths))
                    await mCopyMoveFilesApplicationService.CopyOrMoveItemsToRepositoryAsync(destinationPath, filePaths.ToFilePaths(), options);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while executing paste command");
            }
        }

        private bool CanPasteFolders()
        {
            return mContextMenuCommandTargets.Count() == 1 &&
                   ClipboardService.ContainsFolderPathsInDropList() &&
                   !mContextMenuCommandTargets.First().Repository.IsMissingInFS;
        }

        private void PasteFoldersCommandAction()
        {
            // Pastes into mTarget after clearing the menu state. It stops quietly if the clipboard
            // holds no folders, cannot yield them, or has no preferred drop effect.
            var target = mTarget;
            SetTarget(null);
            if (target == null)
                return;

            if (!ClipboardService.ContainsFolderPathsInDropList())
                return;

            IEnumerable<string> folderPaths = null;
            if (!ClipboardService.TryGetFolderPathsFromDropList(out folderPaths))
                return;

            DragDropEffects effect = DragDropEffects.None;
            if (!ClipboardService.TryExtractPreferredDropEffect(out effect))
                return;

            var options = effect.HasFlag(DragDropEffects.Move) ? CopyMoveOptions.MoveWithDefaultOptions : CopyMoveOptions.CopyWithDefaultOptions;
            // The node shows as busy until the copy/move task finishes. WhenFinishes then clears
            // the flag.
            target.SetIsBusy(true);
            mCopyMoveFilesApplicationService.CopyOrMoveMultipleRepositoriesToNewParentAsync(target.Repository.DirectoryPath, folderPaths.ToDirectoryPaths(), options)
                .CaptureContext()
                .WhenFinishes(() =>
                {
                    target.SetIsBusy(false);
                });
        }

        /// <summary>
        /// Remove is offered only when every target is missing on disk or is a user root, and never
        /// for zero targets. Folders that exist are handled by Delete instead.
        /// </summary>
        private bool CanRemoveRepository()
        {
            if (mContextMenuCommandTargets.Length == 0)
                return false;

            return mContextMenuCommandTargets.All(vm => vm.Repository.IsMissingInFS || vm.Repository.IsUserRoot);
        }

        private void RemoveRepositoryCommandAction()
        {
            var viewModels = mContextMenuCommandTargets;

            SetTarget(null);

            // After clearing, it checks permission and then asks for confirmation. The title is
            // singular or plural by target count.
            if (viewModels.Length == 0 || !HasWritePermissions("0309b0fb-5fe6-49ec-a780-64450ffbb312"))
                return;

            var title = viewModels.Length == 1 ? "Remove folder?" : "Remove folders?";
            var result = mMessageDialog.ShowQuestion(title, "Yes, remove", "No", false, "Cancel");

            // Only the primary answer proceeds with the removal; any other answer stops.
            if (result != MessageDialogResult.Primary)
                return;

            RemoveRepositories(viewModels);
        }

        /// <summary>
        /// All removals run at once. Each completion appends either null or its exception, and the
        /// completion that brings the count to tasksCount shows one summary dialog.
        /// </summary>
        private void RemoveRepositories(ImmutableArray<IRepositoriesTreeNodeViewModel> viewModels)
        {
            Analytics.TrackFeature(Analytics.Features.Folders_Remove);

            var tasksCount = viewModels.Length;
            var finisedTaskExceptions = new List<Exception>(tasksCount);

            foreach (var viewModelVar in viewModels)
            {
                var viewModel = viewModelVar;
                // Busy and deleting flags are set before the call and reset in the finally block,
                // whatever the outcome.
                viewModel.SetIsBusy(true);
                viewModel.SetIsDeleting(true);
                mRepositoriesManager.RemoveRepositoryAsync(viewModel.Repository)
                                    .CaptureContext()
                                    .WhenFinishes(t =>
                                    {
                                        try
                                        {
                                            if (t.IsFaulted)
                                            {
                                                finisedTaskExceptions.Add(t.Exception);
                                                Log.Error(t.Exception, "exception while trying to delete the repository: {0}", viewModel.Repository);
                                            }
                                            else
                                            {
                                                finisedTaskExceptions.Add(null);
                                            }
                                        }
                                        finally
                                        {
                                            viewModel.SetIsBusy(false);
                                            viewModel.SetIsDeleting(false);

                                            // Example with 3 removals: 1 failure gives the
                                            // single-folder message, 3 failures give "these
                                            // folders", and 2 give "some folders". No failures
                                            // shows nothing.
                                            if (finisedTaskExceptions.Count == tasksCount)
                                            {
                                                var failedTasks = finisedTaskExceptions.Where(e => e != null).Count();
                                                if (failedTasks > 0)
                                                {
                                                    if (failedTasks == 1)
                                                        mMessageDialog.ShowError(t.Exception, "Could not delete that folder.\nSomething went very wrong ...");
                                                    else if (failedTasks == tasksCount)
                                                        mMessageDialog.ShowError("Could not delete these folders.\nSomething went very wrong ...", "OK");
                                                    else
                                                        mMessageDialog.ShowError("Could not delete some folders.\nSomething went very wrong ...", "OK");
                                                }
                                            }
                                        }
                                    });
            }
        }

        /// <summary>
        /// Enabled when any target still exists on disk and is not a user root.
        /// </summary>
        public bool CanDeleteRepositoryFromFS() => mContextMenuCommandTargets.Any(r => !r.Repository.IsMissingInFS && !r.IsUserRoot);

        public async void DeleteRepositoryFromFSCommandAction()
        {
            try
            {
                var repositories = mContextMenuCommandTargets;
                SetTarget(null);

                if (repositories.Length == 0)
                    return;

                // The whole target list is handed to the first node's DeleteFoldersFromFSAsync,
                // which receives every selected node. This is async void, so failures are only
                // logged.
                var target = repositories.First();
                await target.DeleteFoldersFromFSAsync(repositories);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while deleting repository from FS");
            }
        }

        private void CrateNewRepositoryInFSCommandAction()
        {
            // Acts on mTarget and leaves the menu state as it is.
            mTarget.CreateNewRepositoryInFS();
        }

        private bool CanCreateNewRepositoryInFS() => mTarget != null && !mTarget.Repository.IsMissingInFS;

        /// <summary>
        /// Call this with the clicked node before showing the menu, and with null to reset. Every
        /// menu predicate and title reads the state set here.
        /// </summary>
        public void SetTarget(IRepositoriesTreeNodeViewModel target)
        {
            mTarget = target;

            if (target == null)
            {
                CurrentContext = null;
                mContextMenuCommandTargets = ImmutableArray<IRepositoriesTreeNodeViewModel>.Empty;
            }
            else
            {
                // The target list can hold more nodes than the clicked one, as decided by the
                // node's GetContextCommandCommandTargets.
                mContextMenuCommandTargets = target.GetContextCommandCommandTargets().ToImmutableArray();
                CurrentContext = new RepositoriesContextMenuCommandContext(
                    target.Repository,
                    mContextMenuCommandTargets.Select(vm => vm.Repository)
                                          .ToArray());
            }

            var items = ContextMenuItems;
            // Every menu item implementing IRefreshableViewModel re-evaluates its delegates, so
            // captions, enabled, checked and visible states follow the new targets.
            foreach (var item in items.OfType<IRefreshableViewModel>())
            {
                item.RefreshProperties();
            }
        }

        /// <summary>
        /// The string is passed unchanged to HasPermissionsFor as the permission to check. A denial
        /// shows an error dialog here, so callers just stop on false.
        /// </summary>
        private bool HasWritePermissions(string commandName)
        {
            if (!mPermissionsManager.HasPermissionsFor(commandName))
            {
                mMessageDialog.ShowError("You don't have permissions to perform this action", "OK");
                return false;
            }

            return true;
        }
    }
}
