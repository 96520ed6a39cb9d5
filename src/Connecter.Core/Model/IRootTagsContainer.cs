/*
 * Declares an enumerable set of root tags with a count and a loaded flag. Its load, add and remove
 * events carry the affected tags. It also offers a snapshot, lookup by Guid, lookup by numeric IDs
 * and a search by string.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using sybelio;

namespace Connecter.Model
{
    public interface IRootTagsContainer : IEnumerable<ITag>
    {
        bool AreRootTagsLoaded { get; }

        int Count { get; }

        IReadOnlyList<ITag> GetSnapshot();

        event SingleValueArgsEventHandler<IEnumerable<ITag>> RootTagsLoaded;

        event SingleValueArgsEventHandler<IEnumerable<ITag>> RootTagsAdded;

        event SingleValueArgsEventHandler<IEnumerable<ITag>> RootTagsRemoved;

        ITag GetByGuid(Guid guid);

        Task<IEnumerable<ITag>> GetTagsByIDsAsync(IEnumerable<long> tagIDs);

        /// <summary>
        /// Results come wrapped as SupplyResult&lt;ITag&gt;, and the search takes a cancellation
        /// token.
        /// </summary>
        Task<IEnumerable<SupplyResult<ITag>>> SearchTagsAsync(string searchString, System.Threading.CancellationToken cancellation);
    }
}
