using System.Data.Entity;
using Connecter.DataAccess;
using Connecter.Model;

namespace Connecter.Teamwork.DataAccess
{
	/// <summary>
	/// Callers must give each thread its own provider or context.
	/// </summary>
	interface ITeamworkDataAccessFactory
	{
		/// <summary>
		/// Creates an IDataProvider aggrupating a set of providers belonging to the target repositories.
		/// Note that each IDataProvider by itself is not thread safe.
		/// </summary>
		IDataProvider CreateDataProvider<TDataProvider>(OperationType operation)
			where TDataProvider : IDataProvider;

		/// <summary>
		/// Creates a database context for the specified target repositories.
		/// Note that each database context by itself is not thread safe.
		/// </summary>
		DatabaseContextBase CreateDatabaseContext(TargetResources targetResources, SharedResources sharedResources);
	}
}
