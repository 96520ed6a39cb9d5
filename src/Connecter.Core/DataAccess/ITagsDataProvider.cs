/*
 * Adds insertion and single or batch deletion of TagEntity records to the read-only tag provider.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess
{
    public interface ITagsDataProvider : IReadOnlyTagsDataProvider
    {
        void Add(TagEntity tag);

        void Delete(TagEntity tag);
        void Delete(IEnumerable<TagEntity> tags);
    }
}
