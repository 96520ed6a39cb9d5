/*
 * Declares read-only tag queries by ID or Guid, one at a time or in batches, plus reads of root
 * tags and their Guids. It also declares the TagQueryOptions value those lookups take. Each lookup
 * that takes options defaults to TagQueryOptions.None.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;

namespace Connecter.DataAccess
{
    public interface IReadOnlyTagsDataProvider : IReadOnlyDataProvider
    {
        TagEntity FindByID(long id, TagQueryOptions options = TagQueryOptions.None);
        TagEntity FindByGuid(Guid guid, TagQueryOptions options = TagQueryOptions.None);

        IEnumerable<TagEntity> GetRootTags();
        IEnumerable<TagEntity> GetAll();
        /// <summary>
        /// This GetAll overload takes ItemIncludeOptions instead of TagQueryOptions.
        /// </summary>
        IEnumerable<TagEntity> GetAll(ItemIncludeOptions options);
        IEnumerable<Guid> GetRootTagsGuids();

        IEnumerable<TagEntity> FindByIDs(IEnumerable<long> tagIDs, TagQueryOptions options = TagQueryOptions.None);
        IEnumerable<TagEntity> FindByGuids(IEnumerable<Guid> tagGuids, TagQueryOptions options = TagQueryOptions.None);
    }

    public enum TagQueryOptions
    {
        None,
        SkipItemsParentAndChilren
    }

}
