/*
 * Keeps a tag tree for a set of items: it builds first-level tag nodes, records each connected
 * node in a map keyed by its tag, and recomputes per-tag item counts and tagged state for those
 * items. Adding and deleting tags go through the services' tags application service
 * asynchronously. While a new tag's name is being typed, a placeholder node holds its place in the
 * tree. Node property changes re-sort the affected collection view and are forwarded through
 * NodePropertyChanged. That handler runs through a guard that is also activated around bulk
 * rebuilds and refreshes. ShowTagsForItems is the usual entry point: it sets the first level, then
 * refreshes counts and tagged state.
 */
namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    using Connecter.Model.BusinessObjects;
    using Connecter.Services;
    using sybelio.Diagnostics;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.Specialized;
    using System.Threading.Tasks;
    using System.ComponentModel;
    using sybelio;

    internal class TagsTreeViewModel : TreeBaseViewModel<ITag>
    {
        /// <summary>
        /// The same guard wraps SetFirstLevelTags and RefreshItemsInfo through ActivateFor, and
        /// wraps the node property handler through Guard.
        /// </summary>
        EventCascadeGuard mNodePropertyChangedGuard = new EventCascadeGuard();

        readonly TagTreeComparer mComparer;
        /// <summary>
        /// Maps each tag to its connected node. ConnectNode and DisconnectNode check it, so a node
        /// is only connected and subscribed once, and only disconnected if it is mapped.
        /// </summary>
        readonly Dictionary<ITag, TagTreeNodeViewModel> mTagViewModelMap;
        bool mHasTags;

        public TagsTreeViewModel(ItemsManagemenetComponentServices services)
        {
            Services = services;
            mComparer = new TagTreeComparer();
            mTagViewModelMap = new Dictionary<ITag, TagTreeNodeViewModel>();
            // The first level is sorted by this comparer. BeginAddNewTag switches its
            // IsInAddNewTagMode flag on, and a confirm or reject switches it off again.
            mFirstLevelCollectionView.CustomSort = mComparer;
        }

        internal IComparer Comparer { get { return mComparer; } }
        internal ItemsManagemenetComponentServices Services { get; private set; }

        public bool HasTags
        {
            get {return mHasTags;}
            set
            {
                // Assigning the current value raises no PropertyChanged.
                if (mHasTags.Equals(value)) return;

                mHasTags = value;
                OnPropertyChanged("HasTags");
            }
        }

        public bool HasOpenedContextMenus
        {
            get
            {
                // Walks every first-level tag node and its descendants, and is true if any of them
                // has its context menu open.
                return this.GetTagViewModels().DescendantsAndSelf().Any(vm => vm.ContextMenuViewModel.IsContextMenuOpened);
            }
        }

        public bool HasViewModelsInEditMode
        {
            get
            {
                // Starts from the node base type rather than GetTagViewModels, so placeholder
                // nodes are checked here too.
                return mFirstLevel.OfType<TagTreeNodeViewModelBase>().DescendantsAndSelf().Any(vm => vm.IsInEditMode);
            }
        }

        public event SingleValueArgsEventHandler<ITag> TagDeleted;

        public event PropertyChangedEventHandler NodePropertyChanged;

        public event SingleValueArgsEventHandler<TagItemsChange> TagItemsChanged;

        public bool CloseOpenedContextMenus()
        {
            // The query is deferred, so Any and the foreach each evaluate it. The method returns
            // true only if at least one menu was open and has been closed.
            var allOpenedContextMenus = this.GetTagViewModels().DescendantsAndSelf()
                .Where(vm => vm.ContextMenuViewModel.IsContextMenuOpened);

            if (allOpenedContextMenus.Any())
            {
                foreach (var contextMenu in allOpenedContextMenus)
                {
                    contextMenu.ContextMenuViewModel.IsContextMenuOpened = false;
                }

                return true;
            }

            return false;
        }

        public IEnumerable<TagTreeNodeViewModel> GetTagViewModels()
        {
            // Keeps only TagTreeNodeViewModel entries, so first-level placeholders are skipped.
            return mFirstLevel.OfType<TagTreeNodeViewModel>();
        }

        public void CleanTags()
        {
            // Empties the tag map, so later ConnectNode calls for the same tags pass its duplicate
            // check.
            mTagViewModelMap.Clear();

            CleanCollection();
        }

        public void ShowTagsForItems(IEnumerable<IBaseItem> items, ItemsCountDisplayMode itemsCountDisplayMode)
        {
            // Flattens the tags of all items, repeats included, and hands them all to the factory.
            var firsLevelTags = TagTreeNodeViewModelFactory.Create(this, items.SelectMany(i => i.GetTags()));
            SetFirstLevelTags(firsLevelTags);
            RefreshItemsInfo(items, itemsCountDisplayMode);
        }

        public void SetFirstLevelTags(IEnumerable<TagTreeNodeViewModel> firsLevelTags)
        {
            // The first level is cleared and refilled inside the guard, and the collection is then
            // marked initialized. InitializeCollection is empty, so this is where the tree gets
            // populated.
            mNodePropertyChangedGuard.ActivateFor(() =>
            {
                CleanTags();
                foreach (var tagVM in firsLevelTags)
                {
                    AddAndConnectFirstLevelTagVM(tagVM);
                }

                mIsCollectionInitialized = true;
            });
        }

        public void RefreshItemsInfo(IEnumerable<IBaseItem> items, ItemsCountDisplayMode itemsCountDisplayMode)
        {
            mNodePropertyChangedGuard.ActivateFor(() =>
            {
                // Counts are recomputed only in Tree display mode, while the tagged state is
                // refreshed in every mode.
                if (itemsCountDisplayMode == ItemsCountDisplayMode.Tree)
                {
                    RefreshItemsCount(items);
                }

                RefreshItemsSelectionTaggedState(items);
            });
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so failures are caught here. A
        /// failure shows an error dialog and leaves the node in the tree, and loading stops in
        /// either case.
        /// </summary>
        async public void DeleteTag(TagTreeNodeViewModel nodevm)
        {
            try
            {
                nodevm.StartLoading();
                await Services.TagsApplicationSErvice.DeleteTagAsync(nodevm.WrappedObject);

                // This simple hack make the animation more appealing.
                // The operation is so fast that the animation has no time to play
                await Task.Delay(TimeSpan.FromSeconds(1d));

                // A null parent means the node sits at the first level. Otherwise the parent
                // removes it from its children.
                var parentVM = (TagTreeNodeViewModel)nodevm.Parent;

                if (parentVM == null)
                {
                    RemoveMeFromFirstLevel(nodevm);
                }

                else
                {
                    parentVM.RemoveChildTag(nodevm);
                }

                // Drops the deleted tag from the map and then notifies TagDeleted subscribers with
                // the node's tag.
                mTagViewModelMap.Remove(nodevm.WrappedObject);
                RaiseTagDeletedEvent(nodevm.Tag);
            }
            catch (Exception ex)
            {
                // Logging runs on the thread pool, and the dialog is shown without waiting for it.
                Task.Run(() => Log.Error(ex, "exception while trying to delete tag: {0}", nodevm.WrappedObject));
                Services.MessageDialog.ShowError(ex, "Could not delete the tag.\nSomething went very wrong ...");
            }
            finally
            {
                nodevm.StopLoading();
            }
        }

        public void CancelAllAddNewTagOperations()
        {
            // Searches the whole tree, because a placeholder can sit at the first level or under a
            // parent that is in add-new-child mode.
            var addNewViewModels = mFirstLevel.OfType<TagTreeNodeViewModelBase>().DescendantsAndSelf().OfType<NewTagPlaceholderTreeNodeViewModel>();
            foreach (var vm in addNewViewModels)
            {
                vm.CancelAddNewTag();
            }
        }

        public void BeginAddNewTag(TagTreeNodeViewModel parentVM)
        {
            // Add-new mode is switched on before the placeholder enters any collection.
            mComparer.IsInAddNewTagMode = true;
            var vm = new NewTagPlaceholderTreeNodeViewModel(this, parentVM);

            // A null parentVM means a new top-level tag, so the placeholder goes straight into the
            // first level.
            if (parentVM == null)
            {
                mFirstLevel.Add(vm);
            }

            else
            {
                parentVM.EnterAddNewChildMode(vm);
            }

            // Name edits on the placeholder get the same re-sort and forwarding as real nodes. The
            // handler is removed again on confirm or reject.
            vm.PropertyChanged += OnNodePropertyChangedEventHandler;
        }

        public void RejectAddnewTag(NewTagPlaceholderTreeNodeViewModel newTagPlaceholderVm)
        {
            // Undoes BeginAddNewTag: the placeholder is removed from wherever it was placed, then
            // disposed and unsubscribed, and add-new mode is switched off.
            if (newTagPlaceholderVm.ParentTag == null)
            {
                mFirstLevel.Remove(newTagPlaceholderVm);
            }

            else
            {
                newTagPlaceholderVm.ParentTag.ExitAddNewChildMode(newTagPlaceholderVm);
            }

            newTagPlaceholderVm.Dispose();
            newTagPlaceholderVm.PropertyChanged -= OnNodePropertyChangedEventHandler;
            mComparer.IsInAddNewTagMode = false;
        }

        async public void ConfirmAddNewTag(NewTagPlaceholderTreeNodeViewModel newTagPlaceholderVm)
        {
            try
            {
                // Add-new mode is cleared before the await, so sorting leaves that mode while the
                // service call is still running.
                mComparer.IsInAddNewTagMode = false;

                newTagPlaceholderVm.StartLoading();
                // A null parent tag asks the service for a top-level tag.
                var tag = newTagPlaceholderVm.ParentTag == null ? null : newTagPlaceholderVm.ParentTag.WrappedObject;
                var result = await Services.TagsApplicationSErvice.AddTagAsync(newTagPlaceholderVm.Name, tag);

                // This simple hack make the animation more appealing.
                // The operation is so fast that the animation has no time to play
                if(!result.IsCanceled)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1d));
                }

                var parentVM = newTagPlaceholderVm.ParentTag;

                // The placeholder is always removed. A new node is added only if the result was
                // not canceled.
                if (parentVM == null)
                {
                    mFirstLevel.Remove(newTagPlaceholderVm);

                    if (!result.IsCanceled)
                    {
                        // A top-level tag is wrapped and connected here, while a child tag is
                        // created through the parent's AddChild.
                        var vm = new TagTreeNodeViewModel(this, result.Tag);
                        AddAndConnectFirstLevelTagVM(vm);
                    }


                }

                else
                {
                    parentVM.ExitAddNewChildMode(newTagPlaceholderVm);

                    if (!result.IsCanceled)
                    {
                        parentVM.AddChild(result.Tag);
                    }
                }

                newTagPlaceholderVm.Dispose();
                newTagPlaceholderVm.PropertyChanged -= OnNodePropertyChangedEventHandler;
            }
            catch(Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while adding tag"));
                // Any failure, including one during the delay or node creation, falls back to the
                // reject path. That path removes and disposes the placeholder and switches add-new
                // mode off.
                RejectAddnewTag(newTagPlaceholderVm);
            }
        }

        public void OnTagItemsChanged(TagTreeNodeViewModel tagVM, NotifyCollectionChangedEventArgs e)
        {
            // Copying the delegate to a local means the null check and the call use the same
            // subscriber list.
            var handler = TagItemsChanged;
            if (handler != null)
            {
                handler(this, new SingleValueEventArgs<TagItemsChange>(new TagItemsChange(tagVM, e)));
            }
        }

        void RefreshItemsCount(IEnumerable<IBaseItem> items)
        {
            // Builds a map from each tag to the set of items carrying it, for example items A(x,y)
            // and B(x) give x→{A,B} and y→{A}. Each tag node then reads its count from this map.
            var tagitems = new DictionaryOfHashSet<ITag, IBaseItem>();

            foreach (var item in items)
            {
                foreach (var tag in item.GetTags())
                {
                    tagitems.AddOrUpdate(tag, item);
                }
            }

            // DescendantsAndSelf makes sure nested tag nodes are refreshed too, not only the first
            // level.
            foreach (var tagVM in this.GetTagViewModels().DescendantsAndSelf())
            {
                tagVM.RefreshItemsCount(tagitems);
            }
        }

        void RefreshItemsSelectionTaggedState(IEnumerable<IBaseItem> items)
        {
            // Counts how many items carry each tag, for example three items of which two carry x
            // give x→2.
            var distinctTags = new Dictionary<ITag, int>();

            foreach (var item in items)
            {
                foreach (var tag in item.GetTags())
                {
                    if (distinctTags.ContainsKey(tag))
                    {
                        distinctTags[tag] = distinctTags[tag] + 1;
                    }
                    else
                    {
                        distinctTags[tag] = 1;
                    }
                }
            }

            // The foreach casts every first-level entry to TagTreeNodeViewModel, so this expects
            // no placeholder at the first level.
            foreach (TagTreeNodeViewModel tagVM in mFirstLevel)
            {
                RefreshItemsTaggedState(items, distinctTags, tagVM);
            }
        }

        /// <summary>
        /// Left empty on purpose, since SetFirstLevelTags populates the tree.
        /// </summary>
        protected override void InitializeCollection()
        {
        }

        protected override void ConnectNode(TreeNodeBaseViewModel<ITag> nodevm)
        {
            // A node whose tag is already mapped is skipped, so it is never connected or
            // subscribed twice.
            if (!mTagViewModelMap.ContainsKey(nodevm.WrappedObject))
            {
                base.ConnectNode(nodevm);
                var tagVM = (TagTreeNodeViewModel)nodevm;
                mTagViewModelMap.Add(tagVM.Tag, tagVM);
                tagVM.PropertyChanged += OnNodePropertyChangedEventHandler;
            }
        }

        protected override void DisconnectNode(TreeNodeBaseViewModel<ITag> nodevm)
        {
            // Mirrors ConnectNode: only a node whose tag is mapped gets disconnected and
            // unsubscribed.
            if (mTagViewModelMap.ContainsKey(nodevm.WrappedObject))
            {
                base.DisconnectNode(nodevm);
                var tagVM = (TagTreeNodeViewModel)nodevm;
                mTagViewModelMap.Remove(nodevm.WrappedObject);
                tagVM.PropertyChanged -= OnNodePropertyChangedEventHandler;
            }
        }

        void RaiseTagDeletedEvent(ITag tag)
        {
            var handler = TagDeleted;
            if (handler != null)
            {
                handler(this, new SingleValueEventArgs<ITag>(tag));
            }
        }

        void AddAndConnectFirstLevelTagVM(TagTreeNodeViewModel tagVM)
        {
            // The node is added to the first level before it is connected and mapped.
            mFirstLevel.Add(tagVM);
            this.ConnectNode(tagVM);
        }

        void RefreshItemsTaggedState(IEnumerable<IBaseItem> items, Dictionary<ITag, int> distinctTags, TagTreeNodeViewModel nodevm)
        {
            int count = 0;
            int itemsCount = items.Count();

            // With 3 items, a tag counted 3 times gets All, a tag counted 1 time gets Some, and a
            // tag missing from the map gets None.
            if (distinctTags.TryGetValue(nodevm.WrappedObject, out count))
            {
                if (count == itemsCount)
                {
                    nodevm.TrySetTaggedStateInternal(SelectionTaggedState.All);
                }

                else
                {
                    nodevm.TrySetTaggedStateInternal(SelectionTaggedState.Some);
                }
            }

            else
            {
                nodevm.TrySetTaggedStateInternal(SelectionTaggedState.None);
            }

            // Recursion evaluates each child against the same totals, so a child's state does not
            // depend on its parent's.
            foreach (TagTreeNodeViewModel childVM in nodevm.Children)
            {
                RefreshItemsTaggedState(items, distinctTags, childVM);
            }
        }

        protected override void OnFirstLevelCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnFirstLevelCollectionChanged(e);

            // Counts every first-level entry, so a lone top-level placeholder also makes HasTags
            // true.
            HasTags = mFirstLevel.Any();
        }

        void OnNodePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            mNodePropertyChangedGuard.Guard(() =>
            {
                // if a name changes we need to refresh the VM's place in the 
                // collection view so the sorting is applied again
                if (e.PropertyName == "Name")
                {
                    // sender may be a tag node or a placeholder; a placeholder refreshes the
                    // first-level view.
                    var tagVM = sender as TagTreeNodeViewModel;

                    if (tagVM != null && tagVM.Parent != null)
                    {
                        ((TagTreeNodeViewModel)(tagVM.Parent)).RefreshChildrenCollectionView();
                    }

                    else
                    {
                        mFirstLevelCollectionView.Refresh();
                    }
                }

                // Forwarded with the original sender, so subscribers receive the node rather than
                // the tree.
                var handler = NodePropertyChanged;
                if (handler != null)
                {
                    handler(sender, e);
                }
            });
        }

        protected override void OnDispose()
        {
            // ToArray takes a snapshot, so removing from mFirstLevel does not change the sequence
            // being enumerated. First-level placeholders are removed before the base disposal
            // runs.
            var newTagVMs = mFirstLevel.OfType<NewTagPlaceholderTreeNodeViewModel>().ToArray();

            foreach (var vm in newTagVMs)
            {
                mFirstLevel.Remove(vm);
            }

            base.OnDispose();
        }
    }
}
