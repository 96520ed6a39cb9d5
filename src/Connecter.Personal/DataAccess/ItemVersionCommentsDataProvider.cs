/*
 * Exports one shared MEF instance as both the read-only and read-write version-comments provider;
 * it stores no comments, so every lookup yields an empty sequence.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Personal.DataAccess
{
    [Export(typeof(IReadOnlyItemVersionCommentsDataProvider))]
    [Export(typeof(IItemVersionCommentsDataProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ItemVersionCommentsDataProvider : DummyDataProviderBase<VersionCommentEntity>, IItemVersionCommentsDataProvider
    {
        #region IItemVersionCommentsDataProvider Members

        /// <summary>
        /// Any version ID, known or not, gives the same empty result, so callers never receive
        /// null.
        /// </summary>
        public IEnumerable<VersionCommentEntity> GetCommentsForVersionWithID(long versionID)
        {
            return Enumerable.Empty<VersionCommentEntity>();
        }

        #endregion
    }
}
