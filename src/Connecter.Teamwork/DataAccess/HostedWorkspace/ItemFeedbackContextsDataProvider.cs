using Connecter.Components.Feedback;
using Connecter.DataAccess;
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
	/// <summary>
	/// NonShared gives every import its own instance rather than a single shared one. Both
	/// interfaces resolve to this class.
	/// </summary>
	[Export(typeof(IItemFeedbackContextsDataProvider))]
	[Export(typeof(IReadOnlyItemFeedbackContextsDataProvider))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal class ItemFeedbackContextsDataProvider : CommonDataProviderBase<ItemFeedbackContextEntity>, IItemFeedbackContextsDataProvider
	{
		/// <summary>
		/// Gets the queryable set with all sub entities included
		/// </summary>
		protected override IQueryable<ItemFeedbackContextEntity> QueryableSet
		{
			get
			{
				// Loads comments with their replies and paths, and the replies' paths, in one
				// query. That way entities returned from this set need no further lazy loads.
				// Calls such as Any or Select ignore these includes and load nothing extra.
				return
					base.QueryableSet
					.Include(e => e.Comments.Select(c => c.Replies))
					.Include(e => e.Comments.Select(c => c.ConnecterPaths))
					.Include(e => e.Comments.Select(c => c.Replies.Select(r => r.ConnecterPaths)));
			}
		}

		/// <summary>
		/// Gets the queryable set with all the Feedback Replies
		/// </summary>
		private IQueryable<FeedbackReplyEntity> FeedbackRepliesSet
		{
			get
			{
				// Replies come with their own paths only.
				return
					DatabaseContext.Set<FeedbackReplyEntity>()
					.Include(r => r.ConnecterPaths);
			}
		}

		/// <summary>
		/// Gets the queryable set with all the Feedback Comments
		/// </summary>
		private IQueryable<FeedbackCommentEntity> FeedbackCommentsSet
		{
			get
			{
				return
					DatabaseContext.Set<FeedbackCommentEntity>()
					.Include(r => r.Replies)
					.Include(e => e.ConnecterPaths);
			}
		}

		/// <summary>
		/// Gets the Feedback reply ConnecterPath entity set
		/// </summary>
		private IDbSet<FeedbackReplyConnecterPathEntity> FeedbackReplyConnecterPathEntitySet
		{
			get { return DatabaseContext.Set<FeedbackReplyConnecterPathEntity>(); }
		}

		/// <summary>
		/// Gets the Feedback comment ConnecterPath entity set
		/// </summary>
		private IDbSet<FeedbackCommentConnecterPathEntity> FeedbackCommentConnecterPathEntitySet
		{
			get { return DatabaseContext.Set<FeedbackCommentConnecterPathEntity>(); }
		}

		/// <summary>
		/// Gets a value indicating the priority specifying when this data provider must store the changes in the database 
		/// while saving all changes in the database within a unit of work
		/// </summary>
		public override double SavingChangesOrderingPriority
		{
			// Sets where this provider's pending changes are written relative to other providers
			// when a unit of work saves.
			get { return DataProviderSavingChangedOrderingPriorities.ItemFeedback; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemFeedbackContextsDataProvider"/> class
		/// </summary>
		public ItemFeedbackContextsDataProvider()
			: base(TargetResources.ItemsTagsRepositories)
		{
		}

		/// <summary>
		/// Gets a value indicating whether or not a <see cref="ItemFeedbackContextEntity"/> exists for <paramref name="itemID"/>
		/// </summary>
		/// <param name="itemID">The ID of the item contexts are requested for</param>
		/// <returns>A value indicating whether or not a <see cref="ItemFeedbackContextEntity"/> exists for <paramref name="itemID"/></returns>
		public bool HasContextsForItem(long itemID)
		{
			// Translates to an EXISTS query, so the included sub-entities are not fetched.
			return QueryableSet.Any(c => c.ItemID == itemID);
		}

		/// <summary>
		/// Gets a value indicating whether or not comments for context with ID <paramref name="contextID"/> exists
		/// </summary>
		/// <param name="contextID">The ID of the context comments are requested for</param>
		/// <returns>A value indicating whether or not comments for context with ID <paramref name="contextID"/> exists</returns>
		public bool HasCommentsForContext(long contextID)
		{
			// Goes through the comment's FeedbackContext navigation, so only existence is checked
			// and nothing is loaded.
			return FeedbackCommentsSet.Any(c => c.FeedbackContext.ID == contextID);
		}

		/// <summary>
		/// Gets a value indicating whether or not there exists items, that has feedback, located in the specified directory path
		/// </summary>
		/// <param name="directoryPath">The directory path to check for item with feedback</param>
		/// <returns>A value indicating whether or not there exists items, that has feedback, located in the specified directory path</returns>
		public bool HasItemsWithFeedbackFromRepository(DirectoryPath directoryPath)
		{
			// Raw SQL so the lookup is one EXISTS over the items join, returning a single bool row
			// that First takes. The escaped path plus "%" makes LIKE a prefix match, so items in
			// subfolders count too. Unlike the LINQ lookups below, nothing is lowered here, so the
			// match is case-sensitive in PostgreSQL. The table and column names must match the
			// database schema by hand.
			return DatabaseContext.Database.SqlQuery<bool>(@"
                    SELECT EXISTS(
                        SELECT 1 FROM itemfeedbackcontexts as v
                        JOIN items as i
                        ON i.id = v.item_id
                        WHERE i.fullpathenc LIKE {0}
                        LIMIT 1
                    )", PathUtil.EscapeDirectorySeparator(directoryPath.FullPathEnc) + "%").First();
		}

		/// <summary>
		/// Gets an <see cref="IEnumerable{T}"/> of IDs of items that have feedback contexts
		/// </summary>
		/// <returns>An <see cref="IEnumerable{T}"/> of IDs of items that have feedback contexts</returns>
		public IEnumerable<long> GetItemIDsWithContexts()
		{
			// ToArray runs the query now instead of deferring it. An item with several contexts
			// appears once per context.
			return QueryableSet.Select(s => s.ItemID).ToArray();
		}

		/// <summary>
		/// Gets a <see cref="ItemFeedbackContextEntity"/> with ID <paramref name="id"/>
		/// </summary>
		/// <param name="id">The ID of entity to get</param>
		/// <returns>A <see cref="ItemFeedbackContextEntity"/> with ID <paramref name="id"/></returns>
		public ItemFeedbackContextEntity GetByID(long id)
		{
			// Returns null when no context has this ID.
			return FirstOrDefault(e => e.ID == id);
		}

		/// <summary>
		/// Gets a <see cref="FeedbackReplyEntity"/> with ID <paramref name="id"/>
		/// </summary>
		/// <param name="id">The ID of entity to get</param>
		/// <returns>A <see cref="FeedbackReplyEntity"/> with ID <paramref name="id"/></returns>
		public FeedbackReplyEntity GetReplyByID(long id)
		{
			// Returns null when no reply has this ID. The reply's paths are loaded with it, but
			// its comment is not.
			return FeedbackRepliesSet.FirstOrDefault(e => e.ID == id);
		}

		/// <summary>
		/// Gets a <see cref="FeedbackCommentEntity"/> with ID <paramref name="id"/>
		/// </summary>
		/// <param name="id">The ID of entity to get</param>
		/// <returns>A <see cref="FeedbackCommentEntity"/> with ID <paramref name="id"/></returns>
		public FeedbackCommentEntity GetCommentByID(long id)
		{
			// Returns null when no comment has this ID. The comment comes back with its replies
			// and its own paths, but not the replies' paths.
			return FeedbackCommentsSet.FirstOrDefault(e => e.ID == id);
		}

		/// <summary>
		/// Gets an <see cref="IEnumerable{T}"/> of <see cref="ItemFeedbackContextEntity"/> registered for <paramref name="itemID"/>
		/// </summary>
		/// <param name="itemID">The ID of an item that entity is registered for</param>
		/// <returns>An <see cref="IEnumerable{T}"/> of <see cref="ItemFeedbackContextEntity"/> registered for <paramref name="itemID"/></returns>
		public IEnumerable<ItemFeedbackContextEntity> GetForItem(long itemID)
		{
            // Materialised immediately, so the result does not depend on the context staying open.
            // It is empty when the item has no contexts.
            return (from e in QueryableSet
                    where e.ItemID == itemID
                    select e).ToArray();
		}

		/// <summary>
		/// Gets an <see cref="IEnumerable{T}"/> of <see cref="ItemFeedbackContextEntity"/> registered for <paramref name="itemID"/> 
		/// and of type <paramref name="type"/>
		/// </summary>
		/// <param name="itemID">The ID of an item that entity is registered for</param>
		/// <param name="type">The type of entity to get</param>
		/// <returns>An <see cref="IEnumerable{T}"/> of <see cref="ItemFeedbackContextEntity"/> registered for <paramref name="itemID"/> 
		/// and of type <paramref name="type"/></returns>
		public IEnumerable<ItemFeedbackContextEntity> GetForItem(long itemID, FeedbackContextType type)
		{
            // Same as the overload above, additionally filtered by context type.
            return (from e in QueryableSet
                    where e.ItemID == itemID && e.Type == type
                    select e).ToArray();
		}

		/// <summary>
		/// Gets an <see cref="IEnumerable{T}"/> of <see cref="ItemFeedbackContextEntity"/>s that context contains specified file path
		/// </summary>
		/// <param name="filePath">The file path to look for in the context</param>
		/// <returns>An <see cref="IEnumerable{T}"/> of <see cref="ItemFeedbackContextEntity"/>s that context contains specified file path</returns>
		public IEnumerable<ItemFeedbackContextEntity> GetContextContainingFilePath(FilePath filePath)
		{
            // Both sides are lowered so Contains matches regardless of case. The separator is
            // escaped so the text compares against paths in the form they are stored.
            string strFilePath = PathUtil.EscapeDirectorySeparator(filePath.ToString()).ToLower();

		    // A context matches through any of three places. The first is its own Context text,
		    // but only for ExternalImage contexts. The second is a comment's paths, and the third is a
		    // reply's paths, and in both cases only IsolateViewMessage paths count.
		    return (from e in QueryableSet
                    where 
                    (e.Type == FeedbackContextType.ExternalImage && e.Context.ToLower().Contains(strFilePath)) || 
                    e.Comments.Any(c => c.ConnecterPaths.Any(p => p.Type == Connecter.Components.InterUserMessaging.ConnecterPathMessageType.IsolateViewMessage && p.ConnecterPath.ToLower().Contains(strFilePath))) ||
                    e.Comments.Any(c => c.Replies.Any(r => r.ConnecterPaths.Any(p => p.Type == Connecter.Components.InterUserMessaging.ConnecterPathMessageType.IsolateViewMessage && p.ConnecterPath.ToLower().Contains(strFilePath))))
                    select e).ToArray();
		}

        /// <summary>
        /// Gets an <see cref="IEnumerable{T}"/> of <see cref="ItemFeedbackContextEntity"/>s for elements located in <paramref name="directoryPath"/>
        /// </summary>
        /// <param name="directoryPath">The directory containing (elements/items/files/folders) to get contexts for</param>
        /// <returns>An <see cref="IEnumerable{T}"/> of <see cref="ItemFeedbackContextEntity"/>s for elements located in <paramref name="directoryPath"/></returns>
		public IEnumerable<ItemFeedbackContextEntity> GetContextWithElementsFromDirectory(DirectoryPath directoryPath)
		{
            string strDirectoryPathEnc = PathUtil.EscapeDirectorySeparator(directoryPath.FullPathEnc).ToLower();

		    // Same shape as the file lookup, except that comment and reply paths match whatever
		    // their Type is. Only the context's own text is limited to ExternalImage.
		    return (from e in QueryableSet
                    where
                    (e.Type == FeedbackContextType.ExternalImage && e.Context.ToLower().Contains(strDirectoryPathEnc)) ||
                    e.Comments.Any(c => c.ConnecterPaths.Any(p => p.ConnecterPath.ToLower().Contains(strDirectoryPathEnc))) ||
                    e.Comments.Any(c => c.Replies.Any(r => r.ConnecterPaths.Any(p => p.ConnecterPath.ToLower().Contains(strDirectoryPathEnc))))
                    select e).ToArray();
		}

		/// <summary>
		/// Deletes <paramref name="entity"/> from database
		/// </summary>
		/// <param name="entity">The <see cref="FeedbackReplyConnecterPathEntity"/> to delete</param>
		public void Delete(FeedbackReplyConnecterPathEntity entity)
		{
			// Only marks the path entity for deletion in the context. The row is removed when the
			// unit of work saves its changes.
			FeedbackReplyConnecterPathEntitySet.Remove(entity);
		}

		/// <summary>
		/// Deletes <paramref name="entity"/> from database
		/// </summary>
		/// <param name="entity">The <see cref="FeedbackCommentConnecterPathEntity"/> to delete</param>
		public void Delete(FeedbackCommentConnecterPathEntity entity)
		{
			// Only marks the entity for deletion, as with reply paths. Nothing reaches the
			// database until changes are saved.
			FeedbackCommentConnecterPathEntitySet.Remove(entity);
		}
	}
}
