/*
 * Adds Attach and Delete of package entities to the read-only resource packages provider.
 */
namespace Connecter.DataAccess.WebProducts
{
    public interface IDcResourcePackagesDataProvider<TEntity> : IReadOnlyDcResourcePackagesDataProvider<TEntity>
    {
        void Attach(TEntity package);
        void Delete(TEntity package);
    }
}
