/*
 * EF6 context for item and repository attributes. It inherits the shared read/write locking of
 * SharedDatabaseContextBase and reports priority 25.
 */
using System.Data.Common;
using System.Data.Entity;
using Connecter.Model;
using Connecter.Model.BusinessObjects;


namespace Connecter.Teamwork.DataAccess
{

	internal class SharedAttibutesDatabaseContext : SharedDatabaseContextBase
	{
		public override int Priority
		{
			get { return DatabaseContextPriorities.AttibutesDatabaseContextPriority; }
		}


		public SharedAttibutesDatabaseContext(IServerlessTeamworkWorkspace workspace, DbConnection connection, SharedResources sharedResources)
			: base(workspace, connection, sharedResources)
		{
			// A null initializer stops EF from creating or changing the database schema for this
			// context type.
			Database.SetInitializer<SharedAttibutesDatabaseContext>(null);
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			base.OnModelCreating(modelBuilder);

			// FullPath, FileName and UserID are left out of the mapping, so no columns are read or
			// written for them.
			modelBuilder.Entity<ItemAttribute>()
				.HasKey(e => e.ID)
				.Ignore(e => e.FullPath)
				.Ignore(e => e.FileName)
				.Ignore(e => e.UserID);

			modelBuilder.Entity<RepositoryAttribute>()
				.HasKey(e => e.ID)
				.Ignore(e => e.FullPath)
				.Ignore(e => e.UserID);
		}
	}

}
