/*
 * Removes a set of items from one tag, first in the in-memory model and then in the workspace.
 * ExecuteCoreAsync narrows the requested items to those the tag actually holds and untags them on
 * the model Tag within the transaction. It then runs a SaveChanges workspace command that does the
 * same on the stored tag entity, matching items by ID.
 */
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
    class UntagItemsAction : ItemsActionBase
    {
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        private readonly Tag mTag;

        private readonly IEnumerable<BaseItem>  mItems;

        public override string Permissions
        {
            get
            {
                return ItemPermissions.RemoveItemsFromTag;
            }
        }

        public UntagItemsAction(IPermissionsManager permissionsManager, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, UntagItemsActionParams prms)
            : base(transactionManager, permissionsManager, prms.Items)
        {
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mTag = prms.Tag;
            mItems = prms.Items;
        }

        protected async override Task ExecuteCoreAsync(ITransaction tx)
        {
            // Example: for items A, B and C, with the tag holding A and C, this gives [A, C]. B is
            // dropped, so only real memberships are removed.
            BaseItem[] items = mItems.Where(i => mTag.TaggedItems.Contains(i)).ToArray();
            // With no matching items, the action ends before touching the transaction or the
            // workspace.
            if (items.IsEmpty())
            {
                return;
            }

            mTag.UntagItems(tx, items);

            await UntagItemsInWorkspace(items).ConfigureAwait(false);
        }

        private async Task UntagItemsInWorkspace(IEnumerable<BaseItem> items)
        {
            // The IDs go into a hash set for the membership test on each entity below, and
            // duplicate IDs collapse into one.
            var itemIDs = items.Select(i => i.ID).ToHashSet();

            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
            {
                TagEntity tag = cmdCtx.GetDataProvider<ITagsDataProvider>().FindByID(mTag.ID, TagQueryOptions.None);
                if (tag == null)
                {
                    // A missing stored tag aborts the workspace command with an exception, after
                    // the model tag has already been changed.
                    throw new InvalidOperationException("Cannot find tag");
                }

                ItemEntity[] taggedEntitiesToUntag = tag.TaggedItems.Where(i => itemIDs.Contains(i.ID)).ToArray();
                // The stored tag is left alone when it holds none of the IDs.
                if (taggedEntitiesToUntag.Any())
                {
                    tag.UntagItems(taggedEntitiesToUntag);
                }
            }).ConfigureAwait(false);
        }
    }

    class UntagItemsActionParams
    {
        public Tag Tag { get; private set; }
        public IEnumerable<BaseItem> Items { get; private set; }

        public UntagItemsActionParams(IEnumerable<IBaseItem> items, ITag tag)
        {
            // ToArray makes the cast happen here, so an item that is not a BaseItem fails at
            // construction with InvalidCastException, and the caller's sequence is enumerated only
            // once.
            Items = items.Cast<BaseItem>().ToArray();
            Tag = (Tag)tag;
        }
    }
}
