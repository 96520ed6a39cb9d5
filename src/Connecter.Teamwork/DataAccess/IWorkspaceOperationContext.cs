using System.ComponentModel.Composition;
using Connecter.DataAccess;
using Connecter.Model;

namespace Connecter.Teamwork.DataAccess
{
	/// <summary>
	/// Represents a context for the data providers belonging to the same workspace interaction.
	/// This enabled the transversal access to the data.
	/// </summary>
	interface IWorkspaceOperationContext
	{
		/// <summary>
		/// Gets a value indicating whether this operation context is for read and write (InteractionWithTheWorkspace) or read-only (BrowseWorkspace) operations.
		/// </summary>
		OperationType OperationType { get; }

		/// <summary>
		/// The shared resources container.
		/// </summary>
		SharedResources SharedResources { get; }

		/// <summary>
		/// Access details for the workspace this context serves.
		/// </summary>
		TeamworkWorkspaceAccessData AccessData { get; }

		/// <summary>
		/// Attribute routing for the repository.
		/// </summary>
		AttributesRoute RepositoryAttributesRoute { get; }

		DatabaseAccessMode DatabaseAccessMode { get; }

		/// <summary>
		/// Returns the database context for the given resource group; providers with the same
		/// target share data through it.
		/// </summary>
		DatabaseContextBase GetDatabaseContext(TargetResources targetResources);

		/// <summary>
		/// Lets a provider reach sibling providers within the same interaction.
		/// </summary>
		TDataProvider GetDataProvider<TDataProvider>() where TDataProvider : class, IDataProvider;
	}
}
