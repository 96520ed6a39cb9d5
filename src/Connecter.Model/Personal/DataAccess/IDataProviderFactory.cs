using System.Collections.Generic;
using System.Data;
using System.Data.Objects;

namespace Connecter.Personal.DataAccess
{
	/// <summary>
	/// Interface declaring a data provider factory that returns the global IDataProvider instance.
	/// </summary>
	public interface IDataProviderFactory
	{
		TDataProvider GetDataProvider<TDataProvider>();

		/// <summary>
		/// Retrieves the database contexts created by this instance.
		/// </summary>
		IEnumerable<IWorkspaceDatabaseContext> DatabaseContexts { get; } 
    }

    public interface IWorkspaceDatabaseContext
    {
        /// <summary>
        /// Identifies the owning workspace.
        /// </summary>
        object Workspace { get; }

        /// <summary>
        /// Call before reading entity states, since unnotified property edits are not seen until
        /// changes are detected.
        /// </summary>
        void DetectChanges();

        /// <summary>
        /// Returns the number of state entries written to the store.
        /// </summary>
        int SaveChanges();

        /// <summary>
        /// Refresh mode decides whether store values overwrite local edits or local edits are kept.
        /// </summary>
        void Refresh(RefreshMode refreshMode, System.Collections.IEnumerable entitiesToRefresh);

        IEnumerable<object> GetEntitiesWithState(EntityState entityState);

        /// <summary>
        /// Changing state here alters what the next SaveChanges inserts, updates or deletes.
        /// </summary>
        void ChangeObjectState(object entity, EntityState entityState);

    }

    public interface IWorkspaceDataProvider
    {
        #region Properties

        /// <summary>
        /// Retrieves the type of the object context containing the entities supported by this provider.
        /// </summary>
        System.Type ObjectContextType { get; }

        /// <summary>
        /// Set by Initialize; expected to be unset before it is called.
        /// </summary>
        IWorkspaceDatabaseContext ObjectContext { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Initialises the provider with its entity database context.
        /// </summary>
        /// <param name="context">The database context.</param>
        void Initialize(IWorkspaceDatabaseContext context);

        /// <summary>
        /// Provider called by the owning workspace when a primary operation begins.
        /// </summary>
        void OperationStarted();

        /// <summary>
        /// Provider called by the owning workspace when changes are about to be saved.
        /// </summary>
        void SavingChanges();

        /// <summary>
        /// Provider called by the owning workspace when changes have been saved.
        /// </summary>
        void ChangesSaved();

        /// <summary>
        /// Provider called by the owning workspace when changes failed to save.
        /// </summary>
        void SavingChangesFailed();

        /// <summary>
        /// Provider called by the owning workspace when a primary operation ends.
        /// </summary>
        void OperationEnded();
        #endregion
    }
}
