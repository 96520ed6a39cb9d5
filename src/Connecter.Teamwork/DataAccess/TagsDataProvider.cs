/*
 * Gives read and write access to tag entities over the items and tags repositories, built on
 * CommonDataProviderBase. The overridden query set eager-loads tagged items and the parent tag.
 * Lookups taking TagQueryOptions use the base helpers when the option is None. Any other option
 * queries base.QueryableSet directly, without this class's Include calls. Guids are kept as text,
 * so lookups compare the string form. Before saving, each deleted tag is reported as a workspace
 * event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using sybelio.Linq;
using Connecter;


namespace Connecter.Teamwork.DataAccess
{
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(ITagsDataProvider))]
	[Export(typeof(IReadOnlyTagsDataProvider))]
	class TagsDataProvider : CommonDataProviderBase<TagEntity>, ITagsDataProvider
	{
		#region Overrides

		/// <summary>
		/// Queries built from this property load TaggedItems and Parent eagerly; base.QueryableSet
		/// is the way to skip those includes.
		/// </summary>
		protected override IQueryable<TagEntity> QueryableSet
		{
			get
			{
				return base.QueryableSet
					.Include(e => e.TaggedItems)
					.Include(e => e.Parent)
					;
			}
		}

		public override double SavingChangesOrderingPriority
		{
			get
			{
				return DataProviderSavingChangedOrderingPriorities.Tags;
			}
		}

		#endregion

		#region Constructors

		public TagsDataProvider()
			: base(TargetResources.ItemsTagsRepositories)
		{ }
		#endregion

		#region Methods

		/// <summary>
		/// SkipItems includes only Parent, so TaggedItems are not loaded; any other option falls
		/// through to GetAll.
		/// </summary>
		public IEnumerable<TagEntity> GetAll(ItemIncludeOptions options)
		{
			if (options == ItemIncludeOptions.SkipItems)
				return GetAllCore(base.QueryableSet.Include(t => t.Parent));
			else
				return GetAll();
		}

		/// <summary>
		/// Materialises the root tags (those with no parent) before converting guid strings in
		/// memory.
		/// </summary>
		public IEnumerable<Guid> GetRootTagsGuids()
		{
			// We do the ToArray call on the queryable first because we cannot use string.ToGuid inside a LINQ to Entities Select as is...
			return base.QueryableSet.Where(t => t.Parent == null).ToArray().Select(t => t.Guid.ToGuid()).ToArray();
		}

		public IEnumerable<TagEntity> GetRootTags()
		{
			return Find(t => t.Parent == null);
		}

		/// <summary>
		/// With None the lookup goes through FirstOrDefault; with any other option it goes through
		/// FirstOrDefaultCore on base.QueryableSet, bypassing the Include calls added above.
		/// </summary>
		public TagEntity FindByID(long id, TagQueryOptions options)
		{
			if (options == TagQueryOptions.None)
				return FirstOrDefault(e => e.ID == id);
			else
				return FirstOrDefaultCore(base.QueryableSet, t => t.ID == id);
		}

		public TagEntity FindByGuid(Guid guid, TagQueryOptions options)
		{
			// The Guid column holds text, so the stored value must equal guid.ToString() to match.
			var strGuid = guid.ToString();
			if (options == TagQueryOptions.None)
				return FirstOrDefault(e => e.Guid == strGuid);
			else
				return FirstOrDefaultCore(base.QueryableSet, t => t.Guid == strGuid);
		}

		public IEnumerable<TagEntity> FindByIDs(IEnumerable<long> tagIDs, TagQueryOptions options)
		{
			// One set-membership predicate covers all the IDs, so the lookup is a single query
			// rather than one query per ID.
			Expression<Func<TagEntity, bool>> whereExpression = ExpressionsUtils.GetWhereInExpression<TagEntity, long>(t => t.ID, tagIDs);

			if (options == TagQueryOptions.None)
				return base.Find(whereExpression);
			else
				return FindCore(base.QueryableSet, whereExpression);
		}

		public IEnumerable<TagEntity> FindByGuids(IEnumerable<Guid> tagGuids, TagQueryOptions options)
		{
			// Converted to strings once, up front, because the predicate compares against the
			// stored guid text.
			var guids = tagGuids.Select(g => g.ToString()).ToArray();

			Expression<Func<TagEntity, bool>> whereExpression = ExpressionsUtils.GetWhereInExpression<TagEntity, string>(t => t.Guid, guids);

			if (options == TagQueryOptions.None)
				return base.Find(whereExpression);
			else
				return FindCore(base.QueryableSet, whereExpression);
		}
		#endregion

		/// <summary>
		/// Base processing runs first, then one CategoryRemovedWorkspaceEvent is added per deleted
		/// tag, carrying its guid text and name.
		/// </summary>
		protected override void OnSavingChanges()
		{
			base.OnSavingChanges();
			foreach (var oItem in DeletedEntities)
			{
				var oEvent = new CategoryRemovedWorkspaceEvent(oItem.Guid, oItem.Name);
				AddWorkspaceEvent(oEvent);
			}
		}
	}
}
