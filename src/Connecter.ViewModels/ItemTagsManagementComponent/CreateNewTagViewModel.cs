/*
 * Runs a mode for creating a tag: the user types a name, may check a node in a tag tree to choose
 * the parent, and confirms to add the tag and apply it to a fixed list of items. Confirming by
 * command or Ctrl+Return awaits the add-and-tag work. It then leaves the mode with a status,
 * clears the name, the search text and the tree checks, and raises an exited event. When a tree
 * node becomes checked, unchecking of every other node is queued on the dispatcher. That
 * unchecking runs under a guard that the node-change handler also uses. Disposal unhooks both
 * child view models' events and then disposes those children.
 */
using sybelio;
using sybelio.Presentation.WPF.Commands;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    internal class CreateNewTagViewModel : BaseViewModel, ICreateNewTagViewModel
    {
        private readonly ItemsManagemenetComponentServices mServices;
        private readonly IReadOnlyList<IBaseItem> mItems;
        /// <summary>
        /// Shared by UncheckNodesExcept, which runs its pass through ActivateFor, and the
        /// node-change handler, which wraps its work in Guard.
        /// </summary>
        private readonly EventCascadeGuard mEventCascadeGuard = new EventCascadeGuard();

        /// <summary>
        /// Set for the length of one add-and-tag run, so pressing the command or Ctrl+Return again
        /// during the await is ignored.
        /// </summary>
        private bool mIsCreatingNewTag;
        private string mNewTagName;
        private bool mIsInCreateNewTagMode;
        private DelegateCommand mCreateNewTagCommand;

        public TagsTreeViewModel TagsTreeViewModel { get; private set; }
        public ItemTagsManagementComponentSearchViewModel SearchViewModel { get; private set; }

        public string NewTagName
        {
            get { return mNewTagName; }
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so setting the
                // same text raises no PropertyChanged.
                if (string.Equals(mNewTagName, value))
                {
                    return;
                }

                mNewTagName = value;
                OnPropertyChanged(nameof(NewTagName));
            }
        }

        public bool IsInCreateNewTagMode
        {
            get { return mIsInCreateNewTagMode; }
            private set
            {
                if (mIsInCreateNewTagMode == value)
                {
                    return;
                }

                mIsInCreateNewTagMode = value;
                OnPropertyChanged(nameof(IsInCreateNewTagMode));
            }
        }

        public ICommand CreateNewTagCommand { get { return mCreateNewTagCommand; } }
        private void CreateNewTagAction()
        {
            TryCreateNewTag();
        }

        public event EventHandler CreateNewTagEntered;
        public event SingleValueArgsEventHandler<CreateNewTagStatus> CreateNewTagExited;

        public CreateNewTagViewModel(
            ItemsManagemenetComponentServices services,
            IReadOnlyList<IBaseItem> items,
            IRootTagsContainer rootTagsContainer)
        {
            mServices = services;
            mItems = items;
            mCreateNewTagCommand = new DelegateCommand(CreateNewTagAction);

            TagsTreeViewModel = new TagsTreeViewModel(mServices);
            SearchViewModel = new ItemTagsManagementComponentSearchViewModel(TagsTreeViewModel, rootTagsContainer);

            SearchViewModel.SearchModeExited += OnSearchViewModelSearchModeExitedEventHandler;
            TagsTreeViewModel.NodePropertyChanged += OnTagsTreeViewModelNodePropertyChangedEventHandler;
        }

        public void OnKeyDown(Key key, ModifierKeys activeModifiers)
        {
            // Compares the whole modifier set, so Ctrl+Shift+Return does not match; only Control
            // alone with Return does.
            if (key == Key.Return && activeModifiers == ModifierKeys.Control)
            {
                TryCreateNewTag();
            }
        }

        public void EnterCreateNewTagMode(string initialNewTagName)
        {
            // The name is set before the mode flag and the entered event, so listeners of both
            // already see the initial text.
            NewTagName = initialNewTagName;
            IsInCreateNewTagMode = true;

            RaiseCreateNewTagModeEntered();
        }

        public void CancelCreateNewTag()
        {
            ExitCreateNewTagMode(CreateNewTagStatus.Canceled);
        }

        /// <summary>
        /// async void because the command and the key handler cannot await it. A null or empty name
        /// does nothing and leaves the mode open.
        /// </summary>
        private async void TryCreateNewTag()
        {
            if (!StringUtil.IsNullOrEmpty(NewTagName) && !mIsCreatingNewTag)
            {
                mIsCreatingNewTag = true;
                try
                {
                    // Exceptions from the service calls are caught inside and turned into Errored,
                    // so the mode is exited for Success, Canceled and Errored alike.
                    var operationStatus = await TryCreateNewTagAndTagItemsAsync(NewTagName);
                    ExitCreateNewTagMode(operationStatus);
                }
                finally
                {
                    // In finally, so the flag is cleared even if exiting the mode or raising the
                    // exited event throws.
                    mIsCreatingNewTag = false;
                }
            }
        }

        private async Task<CreateNewTagStatus> TryCreateNewTagAndTagItemsAsync(string newTagName)
        {
            CreateNewTagStatus operationStatus;
            ITag tagParent = null;
            // The parent is the first node in this walk whose TaggedState is true; nodes that are
            // false or null are skipped. If no node is checked, tagParent stays null.
            var selectedTagNode = TagsTreeViewModel.GetTagViewModels()
                .SelectMany(v => v.DescendantsAndSelf()).FirstOrDefault(v => v.TaggedState.HasValue && v.TaggedState.Value);
            if(selectedTagNode != null)
            {
                tagParent = selectedTagNode.Tag;
            }
            ITag newTag = null;
            try
            {
                var addTagResult = await mServices.TagsApplicationSErvice.AddTagAsync(newTagName, tagParent);
                // A canceled add gives Canceled and skips tagging the items.
                if (addTagResult.IsCanceled)
                {
                    operationStatus = CreateNewTagStatus.Canceled;
                }
                else
                {
                    newTag = addTagResult.Tag;
                    // If tagging throws here, the tag has already been added, yet the result is
                    // Errored.
                    await mServices.ItemsTaggingApplicationService.TagItemsAsync(mItems, newTag);
                    operationStatus = CreateNewTagStatus.Success;
                }
            }
            catch (Exception)
            {
                operationStatus = CreateNewTagStatus.Errored;
            }

            return operationStatus;
        }

        private void ResetState()
        {
            // Clearing the search string and the tree checks means the next entry starts with no
            // parent selected.
            NewTagName = string.Empty;
            SearchViewModel.SearchString = string.Empty;
            TagsTreeViewModel.CleanTags();
        }

        private void ExitCreateNewTagMode(CreateNewTagStatus status)
        {
            // The mode is switched off and the state reset before the exited event is raised, so
            // handlers see the cleared state together with the status.
            IsInCreateNewTagMode = false;
            ResetState();

            RaiseCreateNewTagModeExited(status);
        }

        /// <summary>
        /// Sets TaggedState to false on every node except lastAffectedNode, which is compared by
        /// reference.
        /// </summary>
        private void UncheckNodesExcept(TagTreeNodeViewModel lastAffectedNode)
        {
            mEventCascadeGuard.ActivateFor(
                () =>
                {
                    foreach(var tagViewModel in TagsTreeViewModel.GetTagViewModels().DescendantsAndSelf())
                    {
                        if (!ReferenceEquals(tagViewModel, lastAffectedNode))
                        { 
                            tagViewModel.TaggedState = false;
                        }
                    }
                });
        }

        private void RaiseCreateNewTagModeEntered()
        {
            CreateNewTagEntered?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseCreateNewTagModeExited(CreateNewTagStatus status)
        {
            CreateNewTagExited?.Invoke(this, new SingleValueEventArgs<CreateNewTagStatus>(status));
        }

        private void OnSearchViewModelSearchModeExitedEventHandler(object sender, EventArgs e)
        {
            // Leaving search mode clears all tree checks, which also drops any chosen parent.
            TagsTreeViewModel.CleanTags();
        }

        private void OnTagsTreeViewModelNodePropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            mEventCascadeGuard.Guard(() =>
            {
                if (e.PropertyName == nameof(TagTreeNodeViewModel.TaggedState))
                {
                    var lastAffectedNode = sender as TagTreeNodeViewModel;
                    // Only a change to true schedules the unchecking; a change to false or null
                    // leaves the other nodes alone.
                    if (lastAffectedNode != null && lastAffectedNode.TaggedState.HasValue)
                    {
                        if (lastAffectedNode.TaggedState.Value)
                        {
                            // BeginInvoke queues the pass instead of running it inside the current
                            // property-change notification.
                            mServices.Dispatcher.BeginInvoke(() =>
                            {
                                UncheckNodesExcept(lastAffectedNode);
                            });
                        }
                    }
                }
            });
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            // The handlers are detached before the children are disposed, so events from them do
            // not reach this instance during their disposal.
            SearchViewModel.SearchModeExited -= OnSearchViewModelSearchModeExitedEventHandler;
            TagsTreeViewModel.NodePropertyChanged -= OnTagsTreeViewModelNodePropertyChangedEventHandler;

            SearchViewModel.Dispose();
            TagsTreeViewModel.Dispose();
        }
    }
}
