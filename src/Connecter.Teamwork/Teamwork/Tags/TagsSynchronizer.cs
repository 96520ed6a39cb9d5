/*
 * Keeps the in-memory tag tree in step with category events raised by the workspace.
 * HandleEventAsync sends added, removed, changed and moved events to handlers, and each handler
 * wraps one async operation with an error logger. The in-memory tree is changed inside exclusive
 * transactions opened with the Commit option. Tag rows are read through workspace queries, and
 * attribute rows are written through workspace commands that save changes. Unobserved removals
 * only clean up stored attributes, and renames also take a per-tag lock before their transaction.
 */
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Tags;
using sybelio.Diagnostics;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Tags
{
    /// <summary>
    /// Exported for MEF as an IWorkspaceEventsHandler with the NonShared policy, so each import
    /// receives its own instance rather than a shared one.
    /// </summary>
    [Export(typeof(IWorkspaceEventsHandler)), PartCreationPolicy(CreationPolicy.NonShared)]
    internal class TagsSynchronizer : WorkspaceEventsHandlerBase
    {
        /// <summary>
        /// The shared in-memory tree that every handler searches by GUID and changes only from
        /// inside a transaction.
        /// </summary>
        private readonly ITagsTree mTagsTree;
        private readonly ITagFactory mTagFactory;
        private readonly IConcurrencyManager mConcurrencyManager;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        public override string ID { get { return "TagsSynchronizer"; } }

        [ImportingConstructor]
        public TagsSynchronizer(ITagsTree tagsTree, ITagFactory tagFactory, IConcurrencyManager concurrencyManager, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider)
        {
            mTagsTree = tagsTree;
            mTagFactory = tagFactory;
            mConcurrencyManager = concurrencyManager;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
        }

        #region Public Methods


        /// <summary>
        /// Chooses a handler by the event's runtime type, and returns an already completed task for
        /// any other event so callers can always await the result.
        /// </summary>
        public override System.Threading.Tasks.Task HandleEventAsync(WorkspaceEventData eventData)
        {
            var evnt = eventData.Event;
            if (evnt is CategoryAddedWorkspaceEvent)
            {
                return OnTagAddedEventHandler((CategoryAddedWorkspaceEvent)evnt);
            }
            else if (evnt is CategoryRemovedWorkspaceEvent)
            {
                return OnTagRemovedEventHandler((CategoryRemovedWorkspaceEvent)evnt);
            }
            else if (evnt is CategoryChangedWorkspaceEvent)
            {
                return OnTagChangedEventHandler((CategoryChangedWorkspaceEvent)evnt);
            }
            else if (evnt is CategoryMovedWorkspaceEvent)
            {
                return OnTagMovedEventHandler((CategoryMovedWorkspaceEvent)evnt);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Only removals are acted on here; the handler deletes persisted attributes for the GUID
        /// and leaves the tree alone.
        /// </summary>
        public override System.Threading.Tasks.Task HandleUnobservedEventAsync(IWorkspaceEvent evnt) 
        {
            if (evnt is CategoryRemovedWorkspaceEvent)
            {
                return OnUnobservedTagRemovedEventHandler((CategoryRemovedWorkspaceEvent)evnt);
            }
            return Task.FromResult(true);
        }

        #endregion Public Methods

        #region TagWorkspaceEvent Handlers

        /// <summary>
        /// GUIDs are converted with ToGuid before the call, and the attached logger includes the
        /// whole event in its message.
        /// </summary>
        private Task OnTagAddedEventHandler(CategoryAddedWorkspaceEvent evnt) 
        {
            return AddTagAsync(evnt.CategoryGuid.ToGuid(), evnt.ParentGuid.ToGuid())
                .OnError(ex => Log.Error(ex, "Error while handling {0}", evnt));
        }

        private Task OnTagRemovedEventHandler(CategoryRemovedWorkspaceEvent evnt)
        {
            return RemoveTagAsync(evnt.CategoryGuid.ToGuid())
                .OnError(ex => Log.Error(ex, "Error while handling {0}", evnt));
        }

        /// <summary>
        /// Reacts only to the property names Name, Color and Icon, passing PropertyValue on as a
        /// raw string; any other name completes at once with no change. These error messages log
        /// the category GUID rather than the whole event.
        /// </summary>
        private Task OnTagChangedEventHandler(CategoryChangedWorkspaceEvent evnt) 
        {
            if (evnt.PropertyName == "Name")
            {
                return RenameTagAsync(evnt.CategoryGuid.ToGuid(), evnt.PropertyValue).OnError(
                    ex =>
                    {
                        Log.Error(ex, "Error while renaming tag {0}", evnt.CategoryGuid);
                    });
            }
            else if (evnt.PropertyName == "Color")
            {
                return ChangeTagColorAsync(evnt.CategoryGuid.ToGuid(), evnt.PropertyValue).OnError(
                    ex =>
                    {
                        Log.Error(ex, "Error while changing color of tag {0}", evnt.CategoryGuid);
                    });
            }
            else if (evnt.PropertyName == "Icon")
            {
                return ChangeTagIconAsync(evnt.CategoryGuid.ToGuid(), evnt.PropertyValue).OnError(
                    ex =>
                    {
                        Log.Error(ex, "Error while changing icon tag {0}", evnt.CategoryGuid);
                    });
            }
            return Task.FromResult(true);
        }

        private Task OnTagMovedEventHandler(CategoryMovedWorkspaceEvent evnt)
        {
            return MoveTagAsync(evnt.CategoryGuid.ToGuid(), evnt.ParentGuid.ToGuid())
                .OnError(ex => Log.Error(ex, "Error while handling {0}", evnt));
        }

        private Task OnUnobservedTagRemovedEventHandler(CategoryRemovedWorkspaceEvent evnt)
        {
            return RemoveTagAttributesAsync(evnt.CategoryGuid.ToGuid())
                .OnError(ex => Log.Error(ex, "Error while handling {0}", evnt));
        }

        #endregion

        #region TagEvents Handlers

        /// <summary>
        /// Adds a tag at most once: if the tree already holds the GUID, the transaction body
        /// returns before any database query.
        /// </summary>
        private async Task AddTagAsync(Guid tagGuid, Guid parentGuid)
        {
            await mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async (tx) =>
            {
                if (mTagsTree.ContainsWithGuid(tagGuid))
                    return;

                TagEntity tagEntity = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(
                    (queryContext) => queryContext.GetDataProvider<ITagsDataProvider>().FindByGuid(tagGuid)
                    ).ConfigureAwait(false);

                // A GUID that is not found in the database is logged and the add stops, so the
                // tree is left unchanged.
                if (tagEntity == null)
                {
                    Log.Error("Error while trying to get tag with GUID {0} from db", tagGuid);
                    return;
                }

                // Root tags keep a null parent. For a non-root tag whose parent is missing from
                // the tree, only an error is logged, and the tag is still passed to AddNewTag with
                // a null parent.
                Tag parentTag = null;
                if (!tagEntity.IsRoot)
                {
                    parentTag = mTagsTree.TryGetTagByGuid(parentGuid) as Tag;
                    if (parentTag == null)
                    {
                        Log.Error("Cannot find parent with GUID {0} for added tag {1}", parentGuid, tagEntity);
                    }
                }

                Tag tag = mTagFactory.CreateTag(tagEntity, true).Tag;

                mTagsTree.AddNewTag(tx, tag, parentTag);

                // The ordering priority write is started but not awaited, so the transaction can
                // commit before it finishes; a failure there is only logged.
                this.UpdateTagOrderingPriorityAsync(tag)
                    .CaptureContext().OnError(ex => Log.Error(ex, "Error while updating ordering priority for tag"));
            }).ConfigureAwait(false);
        }        

        /// <summary>
        /// Removing a GUID that is not in the tree does nothing. A found tag is taken out of the
        /// tree inside the transaction.
        /// </summary>
        private async Task RemoveTagAsync(Guid tagGuid)
        {
            await mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, (tx) =>
            {
                var tag = mTagsTree.TryGetTagByGuid(tagGuid);
                if (tag == null)
                    return;

                mTagsTree.RemoveTag(tx, tag);

                // Attribute cleanup is started after the tree change and is not awaited; it runs
                // as its own workspace command, outside this transaction's result.
                RemoveTagAttributesAsync(tag.Guid).ContinueOnDefaultContext().OnError(
                    ex =>
                    {
                        Log.Error(ex, "Error while removing attributes for tag {0}", tagGuid);
                    });
            }).ConfigureAwait(false);
        }        

        /// <summary>
        /// Deletes all stored attributes for the GUID in one command that saves changes. Both the
        /// observed and the unobserved removal paths use it, and it does not need the tag to be in
        /// the tree.
        /// </summary>
        private Task RemoveTagAttributesAsync(Guid tagGuid)
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (cmdContext) =>
            {
                cmdContext.GetDataProvider<ITagAttributesDataProvider>().CleanupAttributes(tagGuid);
            });
        }

        /// <summary>
        /// The tag is looked up before the lock is taken; a missing tag ends the rename quietly.
        /// The lock is then held across the whole transaction and released when the using block
        /// disposes it.
        /// </summary>
        private async Task RenameTagAsync(Guid tagGuid, string newName)
        {
            var tag = mTagsTree.TryGetTagByGuid(tagGuid) as Tag;
            if (tag == null)
                return;

            using (await mConcurrencyManager.AcquireLockForTagAsync(tag).ConfigureAwait(false))
            {
                await mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive,
                    TransactionOptions.Commit, (tx) =>
                    {
                        tag.ChangeName(tx, newName);
                    }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A null or empty value clears the colour by passing null. A value that fails to parse is
        /// logged inside the transaction body, so the exception does not escape and the tag keeps
        /// its old colour.
        /// </summary>
        private async Task ChangeTagColorAsync(Guid tagGuid, string colorValue)
        {
            await mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive,
                TransactionOptions.Commit, (tx) =>
                {
                    var tag = mTagsTree.TryGetTagByGuid(tagGuid) as Tag;
                    if (tag == null)
                        return;                    

                    if (colorValue.IsNullOrEmpty())
                    {
                        tag.ChangeColor(tx, null, false);
                        return;
                    }

                    try
                    {
                        tag.ChangeColor(tx, TagAttributesSerializer.DeserializeColor(colorValue), false);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while converting string attribute to Color");
                    }
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Mirrors the colour handler: an empty value clears the icon, and a value that fails to
        /// parse is logged and leaves the icon unchanged.
        /// </summary>
        private async Task ChangeTagIconAsync(Guid tagGuid, string iconValue)
        {
            await mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive,
                TransactionOptions.Commit, (tx) =>
                {
                    var tag = mTagsTree.TryGetTagByGuid(tagGuid) as Tag;
                    if (tag == null)
                        return;                    

                    if (iconValue.IsNullOrEmpty())
                    {
                        tag.ChangeIcon(tx, null, false);
                        return;
                    }

                    try
                    {
                        tag.ChangeIcon(tx, TagAttributesSerializer.DeserializeIcon(iconValue), false);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while converting string attribute to Icon");
                    }
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike rename and attribute changes, a missing tag is reported as an error here.
        /// </summary>
        private async Task MoveTagAsync(Guid tagGuid, Guid parentGuid)
        {
            await mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive,
                TransactionOptions.Commit, async (tx) =>
                {
                    var tag = mTagsTree.TryGetTagByGuid(tagGuid) as Tag;
                    if (tag == null)
                    {
                        Log.Error("Cannot find tag with guid {0}", tagGuid);
                        return;
                    }

                    var updateOrderingPriority = true;

                    // Is Root
                    if (parentGuid.IsNullOrEmpty())
                    {
                        mTagsTree.MoveTagToRoots(tx, tag);
                    }
                    else
                    {
                        var newParentTag = mTagsTree.TryGetTagByGuid(parentGuid) as Tag;
                        if (newParentTag != null)
                        {
                            // AddChildTag is used to re-parent an existing tag under the new
                            // parent.
                            mTagsTree.AddChildTag(tx, tag, newParentTag);
                        }
                        else
                        {
                            // If the new parent is not found, the tag stays where it was, and
                            // skipping the priority write avoids storing a value for a move that
                            // never happened.
                            updateOrderingPriority = false;
                            Log.Error("Error while trying to get parent for tag with ID {0}. The new parent with ID {1} was not found", tag.Guid, parentGuid);
                        }
                    }

                    if (updateOrderingPriority)
                    {
                        // Here the priority write is awaited inside the transaction body, so the
                        // move's transaction finishes only after the attribute has been saved.
                        await UpdateTagOrderingPriorityAsync(tag).ConfigureAwait(false);
                    }
                }).ConfigureAwait(false);
        }

        
        #endregion

        #region Private methods

        /// <summary>
        /// Stores the tag's current OrderingPriority as a string attribute under the
        /// OrderingPriority key. Because it uses add-or-update, repeated calls overwrite the
        /// earlier value instead of adding duplicates.
        /// </summary>
        private Task UpdateTagOrderingPriorityAsync(Tag tag)
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (cmdContext) =>
            {
                cmdContext.GetDataProvider<ITagAttributesDataProvider>().AddOrUpdateAttribute(tag, 
                    TagAttributeKeys.OrderingPriority, tag.OrderingPriority.ToString());
            });
        }

        #endregion
    }
}
