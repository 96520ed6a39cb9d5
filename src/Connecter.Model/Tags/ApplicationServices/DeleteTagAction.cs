/*
 * Deletes a tag together with its whole subtree as an undoable action, first snapshotting every
 * tag in the subtree breadth-first with its parent and tagged item Guids. Undo replays that
 * snapshot on a worker thread. It first re-adds the tags in breadth-first order, so each parent
 * exists before its children look it up by Guid, and then re-tags the items it can still find.
 * Redo looks the tag up again by Guid and then deletes it as before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.Model;
using Connecter.Model.Tags.ApplicationServices;

namespace Connecter.Model.Tags.ApplicationServices
{
	internal class DeleteTagAction : IUndoAction
	{
		private static readonly UndoActionInfo msAcionInfo = new UndoActionInfo("Delete Tag");
        public UndoActionInfo ActionInfo { get { return msAcionInfo; } }

		private readonly ITagsManager mTagsManager;
		private readonly IItemsManager mItemsManager;
		private ITag mTag;
		/// <summary>
		/// Stays empty until ExecuteAsync runs, so an undo before any execute restores nothing.
		/// </summary>
		private IEnumerable<TagData> mUndoData = Enumerable.Empty<TagData>();

		public DeleteTagAction(ITagsManager tagsManager, IItemsManager itemsManager, DeleteTagActionParams prms)
		{
			this.mTagsManager = tagsManager;
			this.mItemsManager = itemsManager;
			this.mTag = prms.Tag;
		}

		public async Task ExecuteAsync()
		{
			// The snapshot must be taken before deletion, because afterwards the subtree and its
			// item links can no longer be read from the tag.
			await FillUndoDataAsync().ConfigureAwait(false);
			await this.mTagsManager.DeleteTagAsync(this.mTag).ConfigureAwait(false);
		}

		async Task IUndoAction.RedoAsync()
		{
			// Undo re-created the tag under the same Guid (a new object and ID): that one is deleted.
			mTag = await this.mTagsManager.GetTagByGuidAsync(mTag.Guid).ConfigureAwait(false) ?? mTag;
			await ExecuteAsync().ConfigureAwait(false);
		}

		async Task IUndoAction.UndoAsync()
		{
			async Task Undo()
			{
				await UndoDeletedTagsAsync().ConfigureAwait(false);
				await UndoTaggedItemsAsync().ConfigureAwait(false);
			}
			await Task.Run(Undo).ConfigureAwait(false);
		}

		private async Task FillUndoDataAsync()
		{
			void Fill()
			{
				var data = new List<TagData>();
				foreach (var tag in mTag.DescendantsAndSelfBreadthFirst())
				{
					data.Add(TagData.ForTag(tag));
				}
                mUndoData = data;
			}
			await Task.Run(Fill).ConfigureAwait(false);
		}

		private async Task UndoDeletedTagsAsync()
		{
			// The breadth-first order from FillUndoDataAsync guarantees a child's parent was
			// re-added in an earlier iteration; the first entry's parent is the surviving tag
			// above the deleted one.
			foreach (TagData data in mUndoData)
			{
				ITag parent = null;
				if (data.Parent != null)
				{
					parent = await this.mTagsManager.GetTagByGuidAsync(data.Parent.Guid).ConfigureAwait(false);
				}
				await this.mTagsManager.AddTagAsync(data.Guid, data.Name, parent).ConfigureAwait(false);
			}
		}

		private async Task UndoTaggedItemsAsync()
		{
			foreach (TagData data in mUndoData)
			{
				if (!data.ItemGuids.Any())
				{
					continue;
				}
				ITag tag = await mTagsManager.GetTagByGuidAsync(data.Guid).ConfigureAwait(false);
				// Items that no longer resolve by Guid are dropped; if none remain, no tagging
				// call is made.
				IEnumerable<IBaseItem> taggedItems = await this.mItemsManager.GetByGuidsAsync(data.ItemGuids).ConfigureAwait(false);
				if (taggedItems.Any())
				{
					await this.mItemsManager.TagItemsAsync(taggedItems, tag).ConfigureAwait(false);
				}
			}
		}
	}
}
