/*
 * Opens workspace data in read mode and gives out providers for queries only: entity providers are
 * wrapped in ReadOnlyDataProviderProxy, while providers requested by type are returned as found.
 */
using Connecter.DataAccess;
using Connecter.Model;

namespace Connecter.Teamwork.DataAccess
{
	class WorkspaceQueryContext : WorkspaceOperationContextBase, IWorkspaceQueryContext
	{
		public WorkspaceQueryContext(ITeamworkDataAccessFactory factory,
									 TeamworkWorkspaceAccessData accessData,
									 SharedResources sharedResources,
									 AttributesRoute repositoryAttributesRoute)
			: base(factory, DatabaseAccessMode.Read, accessData, sharedResources, repositoryAttributesRoute)
		{ }

		public IReadOnlyDataProvider<TEntity> GetDataProviderFor<TEntity>() where TEntity : class
		{
			// The common provider is wrapped so callers of this read-mode context see only the
			// read-only interface.
			var prov = GetDataProviderCore<ICommonDataProvider<TEntity>>();
			return new ReadOnlyDataProviderProxy<TEntity>(prov);
		}

		public TReadOnlyDataProvider GetDataProvider<TReadOnlyDataProvider>() where TReadOnlyDataProvider : class, IReadOnlyDataProvider
		{
			return GetDataProviderCore<TReadOnlyDataProvider>();
		}

		public override OperationType OperationType { get { return OperationType.Query; } }
	}
}
