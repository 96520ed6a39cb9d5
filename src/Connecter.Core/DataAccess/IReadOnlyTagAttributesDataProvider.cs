/*
 * Declares read-only tag attribute queries: all attributes, one attribute by tag ID and int key,
 * or every attribute for a batch of tag Guids.
 */
using System;
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess
{
    public interface IReadOnlyTagAttributesDataProvider : IReadOnlyDataProvider
    {
        IEnumerable<TagAttribute> GetAll();
        TagAttribute FindAttribute(long tagID, int attributeKey);
        IEnumerable<TagAttribute> FindAttributesByTagGuids(IEnumerable<Guid> tagGuids);
    }
}
