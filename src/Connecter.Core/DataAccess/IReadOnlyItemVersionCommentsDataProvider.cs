/*
 * Read contract for version comments, fetched by Guid or as the comments on one version identified
 * by its ID.
 */
namespace Connecter.DataAccess
{
    using System;
    using System.Collections.Generic;

    using Connecter.Model.BusinessObjects;
    using ConnecterBusinessObjects = Connecter.Model.BusinessObjects;

    public interface IReadOnlyItemVersionCommentsDataProvider : IReadOnlyDataProvider
    {
        VersionCommentEntity GetByGuid(Guid guid);

        IEnumerable<VersionCommentEntity> GetCommentsForVersionWithID(long versionID);
    }
}
