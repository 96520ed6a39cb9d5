/*
 * Write contract for version comments, adding a comment on top of the read-only lookups.
 */
namespace Connecter.DataAccess
{
    using Connecter.Model.BusinessObjects;
    using ConnecterBusinessObjects = Connecter.Model.BusinessObjects;

    public interface IItemVersionCommentsDataProvider : IReadOnlyItemVersionCommentsDataProvider
    {
        void Add(VersionCommentEntity version);
    }
}
