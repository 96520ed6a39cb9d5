/*
 * Serves tag records from the main database and is exported through MEF as both the read-write and
 * read-only tag provider, as one shared instance. Queries go through the overridden QueryableSet,
 * which loads TaggedItems and Parent along with each tag. Tags keep their Guid as a string, so
 * Guid lookups turn each input into its string form before comparing. The option arguments that
 * the interface methods take are never read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Personal.DataAccess
{
    [Export(typeof(ITagsDataProvider))]
    [Export(typeof(IReadOnlyTagsDataProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class TagsDataProvider : MainDatabaseDataProviderBase<TagEntity>, ITagsDataProvider
    {
#region Overrides

        protected override IQueryable<TagEntity> QueryableSet
        {
            get
            {
                // Eager-loads the TaggedItems and Parent navigation properties on the set that
                // this provider queries.
                return base.QueryableSet.Include("TaggedItems").Include("Parent");
            }
        }

#endregion

#region ITagsDataProvider members

#region Item queries

        public new IEnumerable<TagEntity> GetAll(ItemIncludeOptions options)
        {
            return this.GetAll();
        }

        // Returns only tags that do not have a parent.
        public IEnumerable<TagEntity> GetRootTags()
        {
            return this.Find(t => t.Parent == null);
        }

        public IEnumerable<Guid> GetRootTagsGuids()
        {
            // ToArray runs the root-tag query first, so the string-to-Guid conversion happens in
            // memory on the fetched tags.
            return this.Find(t => t.Parent == null).ToArray().Select(t => t.Guid.ToGuid()).ToArray();
        }

#endregion Item queries

#region Single Item queries

        public TagEntity FindByID(long id, TagQueryOptions options)
        {
            return this.FirstOrDefault(e => e.ID == id);
        }

        public TagEntity FindByGuid(Guid guid, TagQueryOptions options)
        {
            // Guid.ToString gives the hyphenated 36-character lowercase form, and only a stored
            // string that is exactly equal to it matches.
            string strGuid = guid.ToString();
            return this.FirstOrDefault(t => t.Guid == strGuid);
        }

#endregion Single Item queries

#region Multi Item queries

        public IEnumerable<TagEntity> FindByIDs(IEnumerable<long> tagIDs, TagQueryOptions options)
        {
            var predicate = sybelio.Linq.ExpressionsUtils.GetWhereInExpression<TagEntity, long>(
                t => t.ID, tagIDs);
            return this.Find(predicate);
        }

        public IEnumerable<TagEntity> FindByGuids(IEnumerable<Guid> tagGuids, TagQueryOptions options)
        {
            // Each Guid is turned into the same string form as in FindByGuid.
            var predicate = sybelio.Linq.ExpressionsUtils.GetWhereInExpression<TagEntity, string>(
                t => t.Guid, tagGuids.Select(g => g.ToString()).ToArray());
            return this.Find(predicate);
        }

#endregion Multi Item queries

#endregion ITagsDataProvider members
    }
}
