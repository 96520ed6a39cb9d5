/*
 * Keeps the in-memory item catalogue, tags, previews, versions, custom property definitions and
 * values, feedback flags and stored item attributes in step with workspace events.
 * HandleEventAsync receives observed events and routes each one by its runtime type to a private
 * handler. Most handlers run inside an exclusive, committing transaction. They find the affected
 * item by guid in the catalogued container, or else load it from the workspace database through
 * the items factory, and then apply the change to that model object. HandleUnobservedEventAsync
 * covers a smaller set of events. In a Teamwork workspace it only updates the cached file-info
 * path when an item is renamed. In other workspaces it clears, re-paths or merges stored item
 * attributes for items that were removed, renamed or merged.
 */
using Connecter.Components.Feedback;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using TransationType = Connecter.Model.TransationType;

namespace Connecter.Teamwork.Items {

    /// <summary>
    /// MEF export with a NonShared creation policy, so every import of IWorkspaceEventsHandler that
    /// resolves to this class gets its own instance rather than a shared singleton.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IWorkspaceEventsHandler))]
    internal class ItemsSynchronizer : WorkspaceEventsHandlerBase {

        /// <summary>
        /// All collaborators are supplied by the importing constructor and never reassigned, so the
        /// handlers below depend only on these injected services and on the event payloads.
        /// </summary>
        private readonly ITagsTree mTagsTree;
        private readonly IFileSystem mFileSystem;
        /// <summary>
        /// Lookup of model items by file path. ChangeItemFullPathAsync, MergeItemAttributesAsync
        /// and UpdateItemAttributesFullPathsAsync use it to find the in-memory item behind a
        /// source, target or new path.
        /// </summary>
        private readonly IItemsCache mItemsCache;
        private readonly IItemsFactory mItemsFactory;
        /// <summary>
        /// Read for ActiveWorkspace.WorkspaceType. A Teamwork workspace switches
        /// HandleUnobservedEventAsync to its reduced path and turns the attribute-path helpers into
        /// no-ops.
        /// </summary>
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly ITransactionManager mTransactionManager;
        private readonly IItemsFeedbackManager mItemsFeedbackManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        /// <summary>
        /// The guid-indexed set of catalogued items. GetItemByGuidAsync and GetItemsByGuidsAsync
        /// consult it first, before falling back to a database query.
        /// </summary>
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        /// <summary>
        /// Holds cached file information keyed by full path. Both unobserved rename paths ask it to
        /// move an entry from the old path to the new one.
        /// </summary>
        private readonly ICachedFileInfoDataProvider mCachedFileInfoDataProvider;
        /// <summary>
        /// In-memory registry of custom property definitions and their shared values. The
        /// definition and shared-value handlers add, remove, rename and look up entries here by
        /// guid or by database ID.
        /// </summary>
        private readonly ICustomPropertyDefinitionsContainer mCustomPropertyDefinitionsContainer;

        /// <summary>
        /// Fixed identifier for this handler, returned as a constant string.
        /// </summary>
        public override string ID {
            get {
                return "ItemsSynchronizer";
            }
        }

        [ImportingConstructor]
        public ItemsSynchronizer(ITagsTree tagsTree, IFileSystem fileSystem, IItemsCache itemsCache, IItemsFactory itemsFactory, ITeamworkModuleState teamworkModuleState,
            ITransactionManager transactionManager, IItemsFeedbackManager itemsFeedbackManager, ICataloguedItemsContainer cataloguedItemsContainer,
            IWorkspaceServiceProvider workspaceServiceProvider, ICachedFileInfoDataProvider cachedFileInfoDataProvider,
            ICustomPropertyDefinitionsContainer customPropertyDefinitionsContainer) {

            mTagsTree = tagsTree;
            mFileSystem = fileSystem;
            mItemsCache = itemsCache;
            mItemsFactory = itemsFactory;
            mTeamworkModuleState = teamworkModuleState;
            mTransactionManager = transactionManager;
            mItemsFeedbackManager = itemsFeedbackManager;
            mCataloguedItemsContainer = cataloguedItemsContainer;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mCachedFileInfoDataProvider = cachedFileInfoDataProvider;
            mCustomPropertyDefinitionsContainer = customPropertyDefinitionsContainer;
        }

        /// <summary>
        /// Tests the event against each known event type in turn and forwards it to the first
        /// matching handler. Only one handler runs per event. Most handlers attach their own error
        /// logging, either through OnError or by going through OnItemAsync. An event type that is
        /// not listed falls through to an already completed task, so unrelated events are ignored
        /// without error.
        /// </summary>
        public override Task HandleEventAsync(WorkspaceEventData eventData) {
            var evnt = eventData.Event;

            if (evnt is ItemsAddedWorkspaceEvent) {
                return OnItemAddedEventHandler((ItemsAddedWorkspaceEvent)evnt);
            }
            if (evnt is ItemsRemovedWorkspaceEvent) {
                return OnItemRemovedEventHandler((ItemsRemovedWorkspaceEvent)evnt);
            }
            if (evnt is ItemChangedWorkspaceEvent) {
                return OnItemChangedEventHandler((ItemChangedWorkspaceEvent)evnt);
            }
            if (evnt is ItemPreviewsAddedWorkspaceEvent) {
                return OnItemPreviewsAddedEventHandler((ItemPreviewsAddedWorkspaceEvent)evnt);
            }
            if (evnt is ItemPreviewsRemovedWorkspaceEvent) {
                return OnItemPreviewsRemovedEventHandler((ItemPreviewsRemovedWorkspaceEvent)evnt);
            }
            if (evnt is ItemsAddedToCategoryWorkspaceEvent) {
                return OnItemsAddedToCategoryEventHandler((ItemsAddedToCategoryWorkspaceEvent)evnt);
            }
            if (evnt is ItemsRemovedFromCategoryWorkspaceEvent) {
                return OnItemsRemovedFromCategoryEventHandler((ItemsRemovedFromCategoryWorkspaceEvent)evnt);
            }
            if (evnt is ItemPreviewsOrderingChangedWorkspaceEvent) {
                return OnItemPreviewsOrderingChangedEventHandler((ItemPreviewsOrderingChangedWorkspaceEvent)evnt);
            }
            if (evnt is ItemsMergedWorkspaceEvent) {
                return OnItemsMergedWorkspaceEventHandler((ItemsMergedWorkspaceEvent)evnt);
            }
            if (evnt is ItemRatingChangedWorkspaceEvent) {
                return OnItemRatingChangedWorkspaceEventHandler((ItemRatingChangedWorkspaceEvent)evnt);
            }
            if (evnt is ItemVersionsAddedWorkspaceEvent) {
                return OnItemVersionsAddedWorkspaceEventHandler((ItemVersionsAddedWorkspaceEvent)evnt);
            }
            if (evnt is ItemVersionsRemovedWorkspaceEvent) {
                return OnItemVersionsRemovedWorkspaceEventHandler((ItemVersionsRemovedWorkspaceEvent)evnt);
            }
            if (evnt is ItemVersionStatusesChangedWorkspaceEvent) {
                return OnItemVersionStatusesChangedEventHandler((ItemVersionStatusesChangedWorkspaceEvent)evnt);
            }
            if (evnt is ItemVersionStatusRemovedWorkspaceEvent) {
                return OnItemVersionStatusRemovedWorkspaceEventEventHandler((ItemVersionStatusRemovedWorkspaceEvent)evnt);
            }
            if (evnt is CustomPropertyDefinitionAddedWorkspaceEvent) {
                return OnCustomPropertyDefinitionAddedWorkspaceEventHandler((CustomPropertyDefinitionAddedWorkspaceEvent)evnt);
            }
            if (evnt is CustomPropertyDefinitionRemovedWorkspaceEvent) {
                return OnCustomPropertyDefinitionRemovedWorkspaceEventHandler((CustomPropertyDefinitionRemovedWorkspaceEvent)evnt);
            }
            if (evnt is CustomPropertyDefinitionRenamedWorkspaceEvent) {
                return OnCustomPropertyDefinitionRenamedWorkspaceEventHandler((CustomPropertyDefinitionRenamedWorkspaceEvent)evnt);
            }
            if (evnt is CustomItemPropertyInstanceAddedWorkspaceEvent) {
                return OnCustomItemPropertyInstanceAddedWorkspaceEventHandler((CustomItemPropertyInstanceAddedWorkspaceEvent)evnt);
            }
            if (evnt is CustomItemPropertyInstanceRemovedWorkspaceEvent) {
                return OnCustomItemPropertyInstanceRemovedWorkspaceEventHandler((CustomItemPropertyInstanceRemovedWorkspaceEvent)evnt);
            }
            if (evnt is SharedCustomItemPropertyInstanceAddedWorkspaceEvent) {
                return OnSharedCustomItemPropertyInstanceAddedWorkspaceEventHandler((SharedCustomItemPropertyInstanceAddedWorkspaceEvent)evnt);
            }
            if (evnt is SharedCustomItemPropertyInstanceRemovedWorkspaceEvent) {
                return OnSharedCustomItemPropertyInstanceRemovedWorkspaceEventHandler((SharedCustomItemPropertyInstanceRemovedWorkspaceEvent)evnt);
            }
            if (evnt is CustomItemPropertyInstanceValueUpdatedWorkspaceEvent) {
                return OnCustomItemPropertyInstanceValueUpdatedWorkspaceEventHandler((CustomItemPropertyInstanceValueUpdatedWorkspaceEvent)evnt);
            }
            if (evnt is CustomItemPropertyInstanceSharedValueUpdatedWorkspaceEvent) {
                return OnCustomItemPropertyInstanceSharedValueUpdatedWorkspaceEventHandler((CustomItemPropertyInstanceSharedValueUpdatedWorkspaceEvent)evnt);
            }
            if (evnt is SharedCustomPropertyValueUpdatedWorkspaceEvent) {
                return OnSharedCustomPropertyValueUpdatedWorkspaceEventHandler((SharedCustomPropertyValueUpdatedWorkspaceEvent)evnt);
            }
            if (evnt is SharedCustomPropertyValueAddedWorkspaceEvent) {
                return OnSharedCustomPropertyValueAddedWorkspaceEventHandler((SharedCustomPropertyValueAddedWorkspaceEvent)evnt);
            }
            if (evnt is SharedCustomPropertyValueRemovedWorkspaceEvent) {
                return OnSharedCustomPropertyValueRemovedWorkspaceEventHandler((SharedCustomPropertyValueRemovedWorkspaceEvent)evnt);
            }
            if (evnt is ItemFeedbackContextAddedWorkspaceEvent) {
                return OnItemFeedbackContextAddedWorkspaceEventEventHandler((ItemFeedbackContextAddedWorkspaceEvent)evnt);
            }
            if (evnt is ItemFeedbackContextRemovedWorkspaceEvent) {
                return OnItemFeedbackContextRemovedWorkspaceEventEventHandler((ItemFeedbackContextRemovedWorkspaceEvent)evnt);
            }


            // Completed task for event types this synchronizer does not handle.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Handles events this module acts on as master. In a Teamwork workspace only
        /// ItemChangedWorkspaceEvent is acted on, and it only moves the cached file-info entry;
        /// removal and merge events are ignored there. In any other workspace, removals, FullPath
        /// changes and merges are forwarded to the attribute-maintenance handlers. Every other
        /// event completes immediately.
        /// </summary>
        public override Task HandleUnobservedEventAsync(IWorkspaceEvent evnt) {

            // This check runs before the type tests below, so in a Teamwork workspace the
            // item-attribute handlers are never reached even for removal and merge events.
            if (mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.Teamwork) {

                var itemChangedEvnt = evnt as ItemChangedWorkspaceEvent;
                if (itemChangedEvnt != null) {
                    return HandleUnobservedItemChangedEvent(itemChangedEvnt);
                }
                return Task.FromResult(true);
            }

            if (evnt is ItemsRemovedWorkspaceEvent) {
                return OnUnobservedItemsRemovedWorkspaceEventHandler((ItemsRemovedWorkspaceEvent)evnt);
            }
            if (evnt is ItemChangedWorkspaceEvent) {
                return OnUnobservedItemChangedWorkspaceEventHandler((ItemChangedWorkspaceEvent)evnt);
            }
            if (evnt is ItemsMergedWorkspaceEvent) {
                return OnUnobservedItemsMergedWorkspaceEventHandler((ItemsMergedWorkspaceEvent)evnt);
            }

            return Task.FromResult(true);
        }

        #region Event Handlers

        /// <summary>
        /// Converts the event's item guids to Guid values and materialises them into an array
        /// before loading and cataloguing those items. A failure is logged together with the
        /// event's item list.
        /// </summary>
        private Task OnItemAddedEventHandler(ItemsAddedWorkspaceEvent evnt) {
            return LoadCataloguedItemsAsync(evnt.Items.Select(i => i.Guid.ToGuid()).ToArray())
                .OnError(ex => Log.Error(ex, "Error while processing ItemsAddedWorkspaceEvent for {0}", evnt.Items));
        }

        /// <summary>
        /// Uncatalogues the removed items by guid. This observed path uses guids; the unobserved
        /// removal path works on file paths instead.
        /// </summary>
        private Task OnItemRemovedEventHandler(ItemsRemovedWorkspaceEvent evnt) {
            return UncatalogueItemsAsync(evnt.Items.Select(i => i.Guid.ToGuid()).ToArray())
                .OnError(ex => Log.Error(ex, "Error while processing ItemsRemovedWorkspaceEvent for {0}", evnt.Items));
        }

        /// <summary>
        /// Reacts to only two property names. A Description change updates the item text. A
        /// FullPath change, taken from OldPropertyValue and PropertyValue, moves the item to the
        /// new path. Any other property name completes without work.
        /// </summary>
        private Task OnItemChangedEventHandler(ItemChangedWorkspaceEvent evnt) {
            if (evnt.PropertyName == "Description") {
                return ChangeItemDescriptionAsync(evnt.ItemGuid.ToGuid(), evnt.PropertyValue)
                    .OnError(ex => Log.Error(ex, "Error while changing item {0} description ", evnt.ItemFullPath));
            }
            if (evnt.PropertyName == "FullPath") {
                return ChangeItemFullPathAsync(evnt.OldPropertyValue.ToFilePath(), evnt.PropertyValue.ToFilePath())
                    .OnError(ex => Log.Error(ex, "Error while changing item {0} FullPath ", evnt.ItemFullPath));
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Both the preview-added and preview-removed events resync the whole set of custom
        /// previews from the database rather than applying a single change.
        /// </summary>
        private Task OnItemPreviewsAddedEventHandler(ItemPreviewsAddedWorkspaceEvent evnt) {
            return SyncItemPreviewsAsync(evnt.ItemGuid.ToGuid())
                .OnError(ex => Log.Error(ex, "Error while handling ItemPreviewsAddedWorkspaceEvent for item {0}", evnt.ItemFullPath));
        }

        private Task OnItemPreviewsRemovedEventHandler(ItemPreviewsRemovedWorkspaceEvent evnt) {
            return SyncItemPreviewsAsync(evnt.ItemGuid.ToGuid())
                .OnError(ex => Log.Error(ex, "Error while handling ItemPreviewsRemovedWorkspaceEvent for item {0}", evnt.ItemFullPath));
        }

        /// <summary>
        /// Tags the listed items with the category's tag. Items not yet catalogued are loaded from
        /// the database by TagItemsAsync.
        /// </summary>
        private Task OnItemsAddedToCategoryEventHandler(ItemsAddedToCategoryWorkspaceEvent evnt) {
            return TagItemsAsync(evnt.CategoryGuid.ToGuid(), evnt.Items.Select(i => i.Guid.ToGuid()).ToArray())
                .OnError(ex => Log.Error(ex, "Error while processing ItemsAddedToCategoryWorkspaceEvent for {0}", evnt.CategoryGuid));
        }

        /// <summary>
        /// Untags only those of the listed items that the tag currently holds.
        /// </summary>
        private Task OnItemsRemovedFromCategoryEventHandler(ItemsRemovedFromCategoryWorkspaceEvent evnt) {
            return UntagItemsAsync(evnt.CategoryGuid.ToGuid(), evnt.Items.Select(i => i.Guid.ToGuid()).ToArray())
                .OnError(ex => Log.Error(ex, "Error while processing ItemsRemovedFromCategoryWorkspaceEvent for {0}", evnt.CategoryGuid));
        }

        private Task OnItemPreviewsOrderingChangedEventHandler(ItemPreviewsOrderingChangedWorkspaceEvent evnt) {
            return ChangeItemPreviewPositionAsync(evnt.ItemGuid.ToGuid(), evnt.Changes)
                .OnError(ex => Log.Error(ex, "Error while changing item preview position"));
        }

        /// <summary>
        /// Moves stored attributes from the source item's path to the target item's path, then
        /// updates the cached items. The unobserved merge handler uses the same routine.
        /// </summary>
        private Task OnItemsMergedWorkspaceEventHandler(ItemsMergedWorkspaceEvent evnt) {
            return MergeItemAttributesAsync(evnt.SourceItemInfo.FullPath.ToFilePath(), evnt.TargetItemInfo.FullPath.ToFilePath())
                .OnError(ex => Log.Error(ex, "Error while merging item attributes"));
        }

        private Task OnItemRatingChangedWorkspaceEventHandler(ItemRatingChangedWorkspaceEvent evnt) {
            return ChangeItemRatingAsync(evnt.ItemGuid.ToGuid(), evnt.NewRating)
                .OnError(ex => Log.Error(ex, "Error while updating item rating"));
        }

        /// <summary>
        /// Reads the item's versions from the workspace and adds only those whose VersionNumber the
        /// in-memory item lacks. Matching is by number only. For example, if the item holds
        /// versions 1 and 2 and the query returns 1, 2 and 3, only version 3 is converted with
        /// CreateDetails and added. If nothing is new, AddVersions is not called.
        /// </summary>
        private Task OnItemVersionsAddedWorkspaceEventHandler(ItemVersionsAddedWorkspaceEvent evnt) {
            return OnItemAsync(evnt.ItemGuid, async (tx, item) => {

                var versions = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryCtx => {
                    return queryCtx.ItemVersionsProvider().GetVersionsForItem(item.ID);
                });
                var currentVersions = item.GetVersions();
                var newVersions = versions.Where(r => {
                    return !currentVersions.Any(ir => ir.VersionNumber == r.VersionNumber);
                })
                .Select(r => r.CreateDetails()).ToArray();
                if (newVersions.Any()) {
                    item.AddVersions(tx, newVersions);
                }
            });
        }

        /// <summary>
        /// Removes every version from the item rather than the specific versions named by the
        /// event.
        /// </summary>
        private Task OnItemVersionsRemovedWorkspaceEventHandler(ItemVersionsRemovedWorkspaceEvent evnt) {
            return OnItemAsync(evnt.ItemGuid, async (tx, item) => {
                item.RemoveAllVersions(tx);
            });
        }

        /// <summary>
        /// Maps the event's version guid to the item's version number. A result of zero or below is
        /// treated as an unknown version, and the status update is skipped.
        /// </summary>
        private Task OnItemVersionStatusesChangedEventHandler(ItemVersionStatusesChangedWorkspaceEvent evnt) {
            return OnItemAsync(evnt.ItemGuid, async (tx, item) => {
                var detailsDto = evnt.StatusDetails;
                var versionNumber = item.GetVersionNumberByGuid(evnt.VersionGuid);
                if (versionNumber > 0) {
                    item.UpdateVersionStatuses(tx, versionNumber, detailsDto.CreateStatus());
                }
            });
        }

        /// <summary>
        /// Removes the status for the named workflow only, and only when the version guid resolves
        /// to a positive version number on this item.
        /// </summary>
        private Task OnItemVersionStatusRemovedWorkspaceEventEventHandler(ItemVersionStatusRemovedWorkspaceEvent evnt) {
            return OnItemAsync(evnt.ItemGuid, async (tx, item) => {
                var versionNumber = item.GetVersionNumberByGuid(evnt.VersionGuid);
                if (versionNumber > 0) {
                    item.RemoveVersionStatusForWorkflow(tx, versionNumber, evnt.WorkflowName);
                }
            });
        }

        /// <summary>
        /// Reloads the new definition by guid from the workspace database and builds the matching
        /// model type. A Shared definition also carries its list of values, while a NonShared one
        /// does not. Any other type throws NotSupportedException inside the transaction, and no
        /// OnError logging is attached here. If the guid no longer exists in the database, nothing
        /// is added.
        /// </summary>
        private Task OnCustomPropertyDefinitionAddedWorkspaceEventHandler(CustomPropertyDefinitionAddedWorkspaceEvent evnt) {
            return mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async (tx) => {

                var entity = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => {

                    return ctx.CustomPropertyDefinitionsDataProvider().GetByGuid(evnt.Guid.ToGuid());
                }).ConfigureAwait(false);

                if (entity != null) {
                    ICustomPropertyDefinition definition = null;
                    switch (entity.Type) {
                        case Connecter.Model.BusinessObjects.CustomPropertyDefinitionType.Shared:
                        definition = new SharedCustomPropertyDefinition(entity.ID,
                                                                        entity.Guid.ToGuid(),
                                                                        entity.Name,
                                                                        entity.PropertyType,
                                                                        entity.Values);
                        break;
                        case Connecter.Model.BusinessObjects.CustomPropertyDefinitionType.NonShared:
                        definition = new CustomPropertyDefinition(entity.ID,
                                                                  entity.Guid.ToGuid(),
                                                                  entity.Name,
                                                                  entity.PropertyType);
                        break;

                        default:
                        throw new NotSupportedException("Custom property definition type not supported");
                    }
                    mCustomPropertyDefinitionsContainer.Add(definition);
                }
            });
        }

        /// <summary>
        /// The definition is removed from the container first. Afterwards, every catalogued item
        /// indexed under its guid has the custom properties using that definition stripped in the
        /// same transaction. Properties are matched with == against the container's definition
        /// object. An unknown guid makes the whole handler a no-op.
        /// </summary>
        private Task OnCustomPropertyDefinitionRemovedWorkspaceEventHandler(CustomPropertyDefinitionRemovedWorkspaceEvent evnt) {
            return mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, (tx) => {

                var definition = mCustomPropertyDefinitionsContainer.GetByGuid(evnt.Guid.ToGuid());

                if (definition != null) {
                    mCustomPropertyDefinitionsContainer.Remove(definition);

                    var itemsWithThisDefinition = mCataloguedItemsContainer.GetItemsByPropertyDefinition(definition.Guid);
                    foreach (BaseItem item in itemsWithThisDefinition) {
                        var itemCustomprops = item.CustomProperties.Where(p => p.Definition == definition);
                        if (itemCustomprops.Any()) {
                            item.RemoveCustomProperties(tx, itemCustomprops);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Renames the in-memory definition in place. This relies on every registered definition
        /// deriving from CustomPropertyDefinitionBase, because the cast throws otherwise. The
        /// transaction argument is not used.
        /// </summary>
        private Task OnCustomPropertyDefinitionRenamedWorkspaceEventHandler(CustomPropertyDefinitionRenamedWorkspaceEvent evnt) {
            return mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, (tx) => {

                var definition = mCustomPropertyDefinitionsContainer.GetByGuid(evnt.Guid.ToGuid());

                if (definition != null) {
                    ((CustomPropertyDefinitionBase)definition).Rename(evnt.NewName);
                }
            });
        }


        /// <summary>
        /// Adding a shared value takes three lookups. The definition entity is re-read from the
        /// database, the value with the event's guid is found among that entity's values, and the
        /// in-memory definition is resolved by the entity's ID. The stored string is then
        /// deserialised with the definition's property type and added. The handler stops at the
        /// first lookup that finds nothing, or if the registered definition is not shared.
        /// </summary>
        private Task OnSharedCustomPropertyValueAddedWorkspaceEventHandler(SharedCustomPropertyValueAddedWorkspaceEvent evnt) {
            return mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async (tx) => {

                var definitionEntity = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => {

                    return ctx.CustomPropertyDefinitionsDataProvider().GetByGuid(evnt.DefinitionGuid.ToGuid());
                }).ConfigureAwait(false);


                if (definitionEntity != null) {
                    var valueEntity = definitionEntity.Values.FirstOrDefault(v => v.Guid == evnt.Guid);
                    if (valueEntity != null) {

                        var definition = mCustomPropertyDefinitionsContainer.GetByID(definitionEntity.ID) as SharedCustomPropertyDefinition;

                        if (definition != null) {
                            definition.AddValue(new SharedCustomPropertyValue(valueEntity.ID,
                                                                              valueEntity.Guid.ToGuid(),
                                                                              definition,
                                                                              definition.PropertyType.DeserializeValueFromString(valueEntity.Value))
                            );

                        }
                    }
                }
            });
        }

        /// <summary>
        /// Finds the value by guid across the container and removes it from its owning definition.
        /// The cast assumes any SharedCustomPropertyValue belongs to a
        /// SharedCustomPropertyDefinition.
        /// </summary>
        private Task OnSharedCustomPropertyValueRemovedWorkspaceEventHandler(SharedCustomPropertyValueRemovedWorkspaceEvent evnt) {
            return mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async (tx) => {

                var value = mCustomPropertyDefinitionsContainer.GetValueByGuid(evnt.Guid.ToGuid()) as SharedCustomPropertyValue;

                if (value != null) {
                    ((SharedCustomPropertyDefinition)value.Definition).RemoveValue(value);
                }

            });
        }

        /// <summary>
        /// Replaces the shared value's content with NewValue, deserialised through the property
        /// type of the definition that owns it. Items referencing this value are not touched here.
        /// </summary>
        private Task OnSharedCustomPropertyValueUpdatedWorkspaceEventHandler(SharedCustomPropertyValueUpdatedWorkspaceEvent evnt) {
            return mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async (tx) => {

                var value = mCustomPropertyDefinitionsContainer.GetValueByGuid(evnt.Guid.ToGuid()) as SharedCustomPropertyValue;

                if (value != null) {
                    value.SetValue(value.Definition.PropertyType.DeserializeValueFromString(evnt.NewValue));
                }

            });
        }

        /// <summary>
        /// Runs through OnItemAsync, so the item is loaded and catalogued if needed, and any
        /// exception is logged there rather than faulting the task. The instance entity is read by
        /// guid. Its definition is resolved by ID from the container, and its stored string is
        /// deserialised before the instance is attached to the item.
        /// </summary>
        private Task OnCustomItemPropertyInstanceAddedWorkspaceEventHandler(CustomItemPropertyInstanceAddedWorkspaceEvent evnt) {
            return OnItemAsync(evnt.ItemGuid.ToGuid(), async (tx, item) => {

                var instanceEntity = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => {

                    return ctx.CustomPropertyInstancesDataProvider().GetByGuid(evnt.Guid.ToGuid());
                }).ConfigureAwait(false);

                if (instanceEntity != null) {

                    var definitionID = instanceEntity.CustomPropertyDefinitionID;

                    var definition = mCustomPropertyDefinitionsContainer.GetByID(definitionID);
                    if (definition != null) {
                        var instance = new CustomPropertyInstance(instanceEntity.ID,
                                                                  instanceEntity.Guid.ToGuid(),
                                                                  definition,
                                                                  definition.PropertyType.DeserializeValueFromString(instanceEntity.Value));

                        item.AddCustomProperty(tx, instance);
                    }
                }

            });
        }

        /// <summary>
        /// Removes the item's custom property whose guid equals the event guid. If the item has no
        /// such property, nothing happens.
        /// </summary>
        private Task OnCustomItemPropertyInstanceRemovedWorkspaceEventHandler(CustomItemPropertyInstanceRemovedWorkspaceEvent evnt) {
            return OnItemAsync(evnt.ItemGuid.ToGuid(), async (tx, item) => {

                var instance = item.CustomProperties.FirstOrDefault(p => p.Guid == evnt.Guid.ToGuid());
                if (instance != null) {
                    item.RemoveCustomProperty(tx, instance);
                }
            });
        }

        /// <summary>
        /// Works like the non-shared add, but the definition must be shared. The instance points at
        /// an existing shared value resolved by SharedCustomPropertyValueID rather than holding its
        /// own deserialised string. If that nullable ID has no value, .Value throws, and
        /// OnItemAsync catches and logs the exception.
        /// </summary>
        private Task OnSharedCustomItemPropertyInstanceAddedWorkspaceEventHandler(SharedCustomItemPropertyInstanceAddedWorkspaceEvent evnt) {
            return OnItemAsync(evnt.ItemGuid.ToGuid(), async (tx, item) => {

                var instanceEntity = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => {

                    return ctx.CustomPropertyInstancesDataProvider().GetByGuid(evnt.Guid.ToGuid());
                }).ConfigureAwait(false);

                if (instanceEntity != null) {

                    var definitionID = instanceEntity.CustomPropertyDefinitionID;

                    var definition = mCustomPropertyDefinitionsContainer.GetByID(definitionID) as ISharedCustomPropertyDefinition;
                    if (definition != null) {
                        var instance = new CustomPropertyInstance(instanceEntity.ID,
                                                                  instanceEntity.Guid.ToGuid(),
                                                                  definition,
                                                                  definition.GetValueByID(instanceEntity.SharedCustomPropertyValueID.Value)
                                                                  );

                        item.AddCustomProperty(tx, instance);
                    }
                }

            });
        }

        /// <summary>
        /// Identical lookup and removal as the non-shared case. Removing the instance leaves the
        /// shared value itself on its definition.
        /// </summary>
        private Task OnSharedCustomItemPropertyInstanceRemovedWorkspaceEventHandler(SharedCustomItemPropertyInstanceRemovedWorkspaceEvent evnt) {
            return OnItemAsync(evnt.ItemGuid.ToGuid(), async (tx, item) => {
                var instance = item.CustomProperties.FirstOrDefault(p => p.Guid == evnt.Guid.ToGuid());
                if (instance != null) {
                    item.RemoveCustomProperty(tx, instance);
                }
            });
        }


        /// <summary>
        /// Searches catalogued items for the property instance by guid, so an instance on an item
        /// that is not catalogued is not updated. The new string is turned into a value through the
        /// definition's CreateValueFromString.
        /// </summary>
        private Task OnCustomItemPropertyInstanceValueUpdatedWorkspaceEventHandler(CustomItemPropertyInstanceValueUpdatedWorkspaceEvent evnt) {
            return mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async (tx) => {

                var instance = mCataloguedItemsContainer.GetItemPropertyInstanceByGuid(evnt.Guid.ToGuid()) as CustomPropertyInstance;

                if (instance != null) {
                    instance.SetValue(tx, instance.Definition.CreateValueFromString(evnt.NewValue));
                }

            });
        }

        /// <summary>
        /// For an instance of a shared definition, switches it to another existing shared value,
        /// looked up by NewValueGuid. If the instance's definition is not shared, nothing changes.
        /// </summary>
        private Task OnCustomItemPropertyInstanceSharedValueUpdatedWorkspaceEventHandler(CustomItemPropertyInstanceSharedValueUpdatedWorkspaceEvent evnt) {
            return mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async (tx) => {

                var instance = mCataloguedItemsContainer.GetItemPropertyInstanceByGuid(evnt.Guid.ToGuid()) as CustomPropertyInstance;
                if (instance != null) {

                    var definition = instance.Definition as ISharedCustomPropertyDefinition;
                    if (definition != null) {
                        instance.SetValue(tx, definition.GetValueByGuid(evnt.NewValueGuid.ToGuid()));
                    }
                }
            });
        }

        /// <summary>
        /// A new feedback context always means the item has feedback, so the flag is set directly.
        /// Only catalogued items are updated.
        /// </summary>
        private Task OnItemFeedbackContextAddedWorkspaceEventEventHandler(ItemFeedbackContextAddedWorkspaceEvent evnt) {
            return mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async (tx) => {

                var item = mCataloguedItemsContainer.GetItemByGuid(evnt.ItemGuid) as BaseItem;
                if (item != null) {
                    item.HasFeedback = true;
                }
            });
        }

        /// <summary>
        /// Removing one context does not prove that no feedback is left. Instead of clearing the
        /// flag, the feedback manager recomputes it for the item. This runs outside any transaction
        /// and, for a catalogued item, lets a refresh failure fault the returned task.
        /// </summary>
        private async Task OnItemFeedbackContextRemovedWorkspaceEventEventHandler(ItemFeedbackContextRemovedWorkspaceEvent evnt) {
            var item = mCataloguedItemsContainer.GetItemByGuid(evnt.ItemGuid);
            if (item != null) {
                await mItemsFeedbackManager.RefreshHasFeedbackPropertyForItemAsync(item).ConfigureAwait(false);
            }
        }

        #endregion

        #region Handlers when this module is the master

        /// <summary>
        /// In a Teamwork workspace only the cached file-info entry is re-keyed, for both FullPath
        /// and FileName changes. A failure is logged and swallowed, so the handler still completes
        /// normally.
        /// </summary>
        private async Task HandleUnobservedItemChangedEvent(ItemChangedWorkspaceEvent evnt) {
            if (evnt.PropertyName == "FullPath" || evnt.PropertyName == "FileName") {
                var oldPath = FilePath.Create(evnt.OldPropertyValue);
                var newPath = FilePath.Create(evnt.PropertyValue);
                try {
                    await mCachedFileInfoDataProvider.UpdateCacheItemFullPathAsync(oldPath, newPath).ConfigureAwait(false);
                }
                catch(Exception ex) {
                    Log.Error(ex, "Error while updating cache item full path");
                }
            }
        }

        /// <summary>
        /// Converts the removed items to file paths, because attributes are stored per path, and
        /// clears attributes only for paths that are really gone.
        /// </summary>
        private Task OnUnobservedItemsRemovedWorkspaceEventHandler(ItemsRemovedWorkspaceEvent evnt) {
            return ClearItemAttributesOfRemovedItemsAsync(evnt.Items.Select(i => i.FullPath.ToFilePath()).ToArray())
                .OnError(ex => Log.Error(ex, "Error while clearing item attributes"));
        }

        /// <summary>
        /// For a FullPath change, two independent tasks start at once: one re-paths the stored
        /// attributes and one re-keys the cached file info. Each logs its own error, and
        /// Task.WhenAll completes when both have finished. Other property names complete
        /// immediately.
        /// </summary>
        private Task OnUnobservedItemChangedWorkspaceEventHandler(ItemChangedWorkspaceEvent evnt) {
            if (evnt.PropertyName == "FullPath") {
                var updatePathTask = UpdateItemAttributesFullPathsAsync(evnt.OldPropertyValue.ToFilePath(),
                                                                        evnt.PropertyValue.ToFilePath())
                    .OnError(ex => Log.Error(ex, "Error while updating item attributes paths for {0}", evnt.ItemFullPath));

                var oldFilePath = FilePath.Create(evnt.OldPropertyValue);
                var newFilePath = FilePath.Create(evnt.PropertyValue);
                var updateCacheTask = mCachedFileInfoDataProvider.UpdateCacheItemFullPathAsync(oldFilePath, newFilePath)
                    .OnError(ex => {
                        Log.Error(ex, "Error while updating cache item full path");
                    });

                return Task.WhenAll(updatePathTask, updateCacheTask);
            }

            return Task.FromResult(true);
        }

        private Task OnUnobservedItemsMergedWorkspaceEventHandler(ItemsMergedWorkspaceEvent evnt) {
            return MergeItemAttributesAsync(evnt.SourceItemInfo.FullPath.ToFilePath(), evnt.TargetItemInfo.FullPath.ToFilePath())
                .OnError(ex => Log.Error(ex, "Error while merging item attributes"));
        }

        #endregion

        /// <summary>
        /// Resolves the tag by guid. If it is missing, the handler logs and returns before touching
        /// any item. Otherwise it gathers the items from the catalogue or the database, then tags
        /// them all at once within the exclusive transaction.
        /// </summary>
        private Task TagItemsAsync(Guid tagGuid, IEnumerable<Guid> itemGuids) {
            return mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx => {
                var tag = mTagsTree.TryGetTagByGuid(tagGuid) as Tag;
                if (tag == null) {
                    Log.Error("Adding items to tag failed. Cannot find tag with guid {0}", tagGuid);
                    return;
                }

                var itemsToTag = await GetItemsByGuidsAsync(tx, itemGuids).ConfigureAwait(false);
                tag.TagItems(tx, itemsToTag);
            });
        }

        /// <summary>
        /// Only items the tag already holds can be untagged, so no database lookup is needed. The
        /// tag's TaggedItems is filtered by the requested guids. With tagged items A and B and a
        /// request for B and C, only B is untagged. An empty match skips UntagItems.
        /// </summary>
        private Task UntagItemsAsync(Guid tagGuid, IEnumerable<Guid> itemGuids) {
            return mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, tx => {
                var tag = mTagsTree.TryGetTagByGuid(tagGuid) as Tag;
                if (tag == null) {
                    Log.Error("Removing items from tag failed. Cannot find tag with guid {0}", tagGuid);
                    return;
                }

                var itemsToUntag = tag.TaggedItems.Where(i => itemGuids.Contains(i.Guid)).Cast<BaseItem>().ToArray();
                if (itemsToUntag.Any()) {
                    tag.UntagItems(tx, itemsToUntag);
                }
            });
        }

        /// <summary>
        /// Queries the workspace for the item entities with the given guids, turns them into model
        /// items through the factory and adds them to the catalogue in the same transaction. Guids
        /// with no database row simply produce no item.
        /// </summary>
        private Task LoadCataloguedItemsAsync(IEnumerable<Guid> itemGuids) {
            return mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx => {

                var items = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext => {
                    return queryContext.ItemsProvider().FindItemsByGuids(itemGuids, ItemLoadOptions.None);
                }).ConfigureAwait(false);
                var itemsToCatalogue = mItemsFactory.CreateItemsFromEntities(tx, items, true, true);
                mCataloguedItemsContainer.AddItems(tx, itemsToCatalogue);
            });
        }

        /// <summary>
        /// Only items already present in the catalogue are uncatalogued and have their attributes
        /// cleared. Their stored attributes are then deleted by file path in a single workspace
        /// command that saves its changes.
        /// </summary>
        private Task UncatalogueItemsAsync(IEnumerable<Guid> itemGuids) {
            return mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx => {
                var itemsToUncatalogue = mCataloguedItemsContainer.GetItemsByGuids(itemGuids);
                foreach (BaseItem item in itemsToUncatalogue) {
                    item.Uncatalogue(tx);

                    item.ClearAttributes(tx); //Don't need to wait for this (do not await)
                }

                await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, commandContext => {
                    IItemAttributesDataProvider itemAttributesProvider = commandContext.GetDataProvider<IItemAttributesDataProvider>();
                    foreach (var uncataloguedItem in itemsToUncatalogue) {
                        itemAttributesProvider.DeleteAttributesForPath(uncataloguedItem.FilePath);
                    }
                }).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Resolves the item by guid, loading it from the database if it is not catalogued, and
        /// updates its description. If the guid is unknown everywhere, nothing changes.
        /// </summary>
        private Task ChangeItemDescriptionAsync(Guid itemGuid, string description) {
            return mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx => {

                var item = await GetItemByGuidAsync(tx, itemGuid).ConfigureAwait(false);
                if (item != null) {
                    item.ChangeDescription(tx, description);
                }
            });
        }

        /// <summary>
        /// Shared wrapper for per-item handlers. It opens an exclusive, committing transaction,
        /// resolves the item by guid, and runs the action only when an item was found. Any
        /// exception from the lookup or the action is caught and logged on a separate task. The
        /// returned task therefore does not fault for it, and callers attach no OnError.
        /// </summary>
        private Task OnItemAsync(Guid itemGuid, Func<ITransaction, BaseItem, Task> action) {
            return mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx => {
                try {
                    var item = await GetItemByGuidAsync(tx, itemGuid).ConfigureAwait(false);
                    if (item != null) {
                        await action(tx, item).ConfigureAwait(false);
                    }
                }
                catch (Exception ex) {
                    Task.Run(() => sybelio.Diagnostics.Log.Error(ex, "Error while processing item"));
                }
            });
        }

        /// <summary>
        /// Same resolve-then-mutate pattern as the description change, applied to the rating.
        /// </summary>
        private Task ChangeItemRatingAsync(Guid itemGuid, ItemRating rating) {
            return mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx => {

                var item = await GetItemByGuidAsync(tx, itemGuid).ConfigureAwait(false);
                if (item != null) {
                    item.ChangeRating(tx, rating);
                }
            });
        }

        /// <summary>
        /// Fetches the item together with its previews from the database. An item whose previews
        /// were never loaded is left alone, so it is not synchronised against the empty list that
        /// ItemPreviewData.Empty returns for that state. Otherwise the item's custom previews are
        /// matched against the database copy.
        /// </summary>
        private Task SyncItemPreviewsAsync(Guid itemGuid) {
            return mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx => {

                var result = await GetItemAndPreviewsAsync(tx, itemGuid).ConfigureAwait(false);
                var item = result.Item;
                if (item.PreviewsState == ItemPreviewsState.NotLoaded) {
                    return;
                }
                item.SynchronizeCustomPreviews(tx, result.PreviewsFromDb);
            });
        }

        /// <summary>
        /// The change list is only checked for null or empty, which is logged and skips the work.
        /// The individual position changes are not applied one by one; instead the item's previews
        /// are reloaded through SyncItemPreviewsAsync, which picks up the stored order.
        /// </summary>
        private async Task ChangeItemPreviewPositionAsync(Guid itemGuid, PreviewPositionChange[] changes) {
            if (changes == null || changes.Length == 0) {
                Log.Error("Cannot change item preview position. Changes are null or empty");
                return;
            }

            await SyncItemPreviewsAsync(itemGuid).ConfigureAwait(false);
        }

        /// <summary>
        /// When no cached item exists at the new path, the existing item just changes its file path
        /// and newItem stays null. When one does exist, the catalogue data is carried across: it is
        /// transferred if the old item is catalogued, or the new item is catalogued from the
        /// database row at the new path. The old item is then uncatalogued and ItemFullPathChanged
        /// is raised. In both branches the stored attributes are re-pathed afterwards.
        /// </summary>
        private Task ChangeItemFullPathAsync(FilePath itemPath, FilePath newItemPath) {
            return mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx => {
                var item = mItemsFactory.GetItemFor(itemPath);
                BaseItem newItem = null;
                try {

                    if (!mItemsCache.TryGetItem(newItemPath, out newItem)) {

                        item.ChangeFilePath(tx, newItemPath);
                    }
                    else {

                        if (item.IsCatalogued) {
                            newItem.TransferCataloguedDataFrom(tx, item);
                        }
                        else {
                            var entity = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext => {
                                return queryContext.GetDataProvider<IReadOnlyItemsDataProvider>().FindByPath(newItemPath, ItemLoadOptions.None);
                            }).ConfigureAwait(false);

                            if (entity != null) {
                                newItem.Catalogue(tx, entity.ID, entity.GetGuid(), entity.Description, entity.Rating);
                            }
                        }

                        item.Uncatalogue(tx);

                        tx.AddDomainEvent(new ItemFullPathChanged(newItem, item.FilePath));
                    }

                    var itemAttributes = await UpdateItemAttributesAsync(tx, itemPath, newItemPath).ConfigureAwait(false);
                    // Moving attributes between model objects only applies when a separate item
                    // exists at the new path. In the in-place rename the same object keeps its
                    // attributes.
                    if (newItem != null) {
                        itemAttributes.RemoveFrom(item);
                        itemAttributes.UpdateItem(newItem);
                    }

                }
                finally {
                    // Runs even when the steps above throw, so both objects always report whether
                    // their file is currently missing on disk.
                    if (item != null) {
                        item.IsFileMissingInFS = !mFileSystem.FileExists(item.FilePath);
                    }
                    if (newItem != null) {
                        newItem.IsFileMissingInFS = !mFileSystem.FileExists(newItem.FilePath);
                    }
                }
            });
        }

        /// <summary>
        /// TransferAttributes moves the source path's attributes to the target path in the database
        /// and saves them. If anything moved, the cached source item loses those attributes and the
        /// cached target gains them. Either item is skipped if it is not in the path cache.
        /// </summary>
        private Task MergeItemAttributesAsync(FilePath sourceItemPath, FilePath targetItemPath) {
            return mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx => {
                var itemAttributes = await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, commandContext => {
                    return commandContext.GetDataProvider<IItemAttributesDataProvider>().TransferAttributes(sourceItemPath, targetItemPath);
                }).ConfigureAwait(false);

                if (itemAttributes.Any()) {

                    BaseItem sourceItem = null, targetItem = null;

                    if (mItemsCache.TryGetItem(sourceItemPath, out sourceItem)) {
                        itemAttributes.RemoveFrom(sourceItem);
                    }
                    if (mItemsCache.TryGetItem(targetItemPath, out targetItem)) {
                        itemAttributes.UpdateItem(targetItem);
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing in a Teamwork workspace. Otherwise it opens its own exclusive transaction,
        /// re-paths the stored attributes and applies them to the item now cached at the new path,
        /// then commits explicitly. An exception before Commit leaves the using block without
        /// committing.
        /// </summary>
        private async Task UpdateItemAttributesFullPathsAsync(FilePath itemPath, FilePath newItemPath) {
            if (mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.Teamwork) {
                return;
            }

            using (var tx = await mTransactionManager.StartTransationAsync(TransationType.Exclusive).ConfigureAwait(false)) {
                var itemAttributes = await UpdateItemAttributesAsync(tx, itemPath, newItemPath).ConfigureAwait(false);
                BaseItem item = null;
                mItemsCache.TryGetItem(newItemPath, out item);
                if (item != null) {
                    itemAttributes.UpdateItem(item);
                }
                tx.Commit();
            }
        }

        /// <summary>
        /// Returns an empty sequence in a Teamwork workspace, so callers can always call RemoveFrom
        /// and UpdateItem on the result. Otherwise it rewrites attribute rows from oldPath to
        /// newPath, saves, and returns the affected attributes. The transaction argument is not
        /// passed to the command.
        /// </summary>
        private Task<IEnumerable<ItemAttribute>> UpdateItemAttributesAsync(ITransaction tx, FilePath oldPath, FilePath newPath) {
            if (mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.Teamwork) {
                return Task.FromResult(Enumerable.Empty<ItemAttribute>());
            }

            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(cmdContext => {
                IItemAttributesDataProvider itemAttributesProvider = cmdContext.GetDataProvider<IItemAttributesDataProvider>();

                var itemAttributes = itemAttributesProvider.UpdateAttributePaths(oldPath, newPath);
                cmdContext.SaveChanges();

                return itemAttributes;
            });
        }

        /// <summary>
        /// A path qualifies only if it passes two filters: no database item still has that path,
        /// and no file exists there on disk. For example, with paths a, b and c, where b is still
        /// in the database and c exists on disk, only a has its attributes deleted. SaveChanges is
        /// called only if at least one deletion reported changed rows.
        /// </summary>
        private async Task ClearItemAttributesOfRemovedItemsAsync(IEnumerable<FilePath> itemsPaths) {
            if (mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.Teamwork) {
                return;
            }

            var removedPaths = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext => {
                var itemsProvider = queryContext.GetDataProvider<IReadOnlyItemsDataProvider>();
                var itemsToDisplay = new List<FilePath>();

                foreach (var itemPath in itemsPaths) {
                    if (!itemsProvider.ExistsWithPath(itemPath, true)) {
                        itemsToDisplay.Add(itemPath);
                    }
                }
                return itemsToDisplay;

            });

            removedPaths = removedPaths.Where(ItemFileDoesntExist).ToList();

            if (removedPaths.Any()) {

                await mWorkspaceServiceProvider.StartWorkspaceCommandAsync((commandContext) => {

                    IItemAttributesDataProvider itemAttributesProvider = commandContext.GetDataProvider<IItemAttributesDataProvider>();

                    bool changesMadeToDb = false;
                    foreach (FilePath path in removedPaths) {
                        var changed = itemAttributesProvider.DeleteAttributesForPath(path);
                        if (changed.Any()) {
                            changesMadeToDb = true;
                        }
                    }

                    if (changesMadeToDb) {
                        commandContext.SaveChanges();
                    }
                });
            }
        }

        /// <summary>
        /// Returns an empty preview set for items whose previews are not loaded. Otherwise, in one
        /// query context, it catalogues the item from its database row if needed, which gives it an
        /// ID, and then reads that ID's image previews and converts them into model previews.
        /// </summary>
        private async Task<ItemPreviewData> GetItemAndPreviewsAsync(ITransaction tx, Guid itemGuid) {
            var item = await GetItemByGuidAsync(tx, itemGuid).ConfigureAwait(false);

            if (item.PreviewsState == ItemPreviewsState.NotLoaded) {
                return ItemPreviewData.Empty(item);
            }

            var previewsFromDb = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext => {

                if (!item.IsCatalogued) {
                    var itemsProvider = queryContext.GetDataProvider<IReadOnlyItemsDataProvider>();
                    var dbItem = itemsProvider.FindByPath(item.FilePath, ItemLoadOptions.None);
                    item.Catalogue(tx, dbItem.ID, dbItem.GetGuid(), dbItem.Description, dbItem.Rating);
                }

                IReadOnlyItemPreviewsDataProvider provider = queryContext.GetDataProvider<IReadOnlyItemPreviewsDataProvider>();
                var previews = provider.FindImagePreviews(item.ID);
                return new ItemPreviewData(item, mItemsFactory.CreatePreviews(previews));


            }).ConfigureAwait(false);

            return previewsFromDb;

        }

        /// <summary>
        /// Looks in the catalogued container first. On a miss it queries the database by guid and
        /// builds the item through the factory. It returns null only when neither source knows the
        /// guid, and callers check for that.
        /// </summary>
        private async Task<BaseItem> GetItemByGuidAsync(ITransaction tx, Guid itemGuid) {
            /*Item may not exist in the cache, which means it's not in the catalog.
             * We have to load this item from the database and catalog it
             */

            var item = mCataloguedItemsContainer.GetItemByGuid(itemGuid) as BaseItem;

            if (item == null) {
                var dbItemEntity = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryCtx => {
                    return queryCtx.GetDataProvider<IReadOnlyItemsDataProvider>().FindByGuid(itemGuid, default(ItemLoadOptions));
                }).ConfigureAwait(false);

                if (dbItemEntity != null) {
                    item = mItemsFactory.CreateItemFromEntity(tx, dbItemEntity);
                }
            }

            return item;
        }

        private async Task<IEnumerable<BaseItem>> GetItemsByGuidsAsync(ITransaction tx, IEnumerable<Guid> itemGuids) {
            /*Items may not exist in the cache, which means they're not in the catalog.
             * We have to load these items from the database and catalog them
             */
            var itemsToTag = mCataloguedItemsContainer.GetItemsByGuids(itemGuids).Cast<BaseItem>().ToList();

            // Counts differ when some guids are not catalogued. Except then yields the missing
            // guids once each, and only those are fetched. With guids A, B and C and only A
            // catalogued, B and C are loaded and appended. Duplicate input guids also make the
            // counts differ.
            if (itemsToTag.Count() != itemGuids.Count()) {
                var itemGuidToLoadFromDb = itemGuids.Except(itemsToTag.Select(i => i.Guid));

                var items = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryCtx => {
                    return queryCtx.GetDataProvider<IReadOnlyItemsDataProvider>().FindItemsByGuids(itemGuidToLoadFromDb, ItemLoadOptions.None);
                });

                foreach (var item in items) {
                    itemsToTag.Add(mItemsFactory.CreateItemFromEntity(tx, item));
                }
            }

            return itemsToTag;
        }

        /// <summary>
        /// Predicate for ClearItemAttributesOfRemovedItemsAsync: true when no file exists at the
        /// path's full path.
        /// </summary>
        private bool ItemFileDoesntExist(FilePath path) {
            return !mFileSystem.FileExists(path.FullPath);
        }

        /// <summary>
        /// Carries the result of GetItemAndPreviewsAsync out of the query: the resolved item plus
        /// the custom image previews read for it, or an empty preview list when the previews were
        /// not loaded.
        /// </summary>
        private sealed class ItemPreviewData {

            public static ItemPreviewData Empty(BaseItem bitem) {
                return new ItemPreviewData(bitem, Enumerable.Empty<CustomImagePreview>());
            }

            public BaseItem Item { get; private set; }

            public IEnumerable<CustomImagePreview> PreviewsFromDb { get; private set; }

            public ItemPreviewData(BaseItem item, IEnumerable<CustomImagePreview> previewsFromDb) {

                Item = item;
                PreviewsFromDb = previewsFromDb;
            }
        }
    }
}
