/*
 * Entity Framework context over a SQLite file at a caller-given path, mapping workspace settings
 * and workspace connections, each keyed by its ID.
 */
using Connecter.DataAccess;
using System.Data.Entity;
using System.Data.SQLite;

namespace Connecter.Teamwork.DataAccess
{
	class TeamworkManagementDatabaseContext : DbContext
	{
		public DbSet<TeamworkWorkspaceSetting> WorkspaceSettingSet { get; set; }
		public DbSet<TeamworkWorkspaceConnection> WorkspaceConnectionSet { get; set; }

		/// <summary>
		/// The context owns the SQLite connection, so disposing the context also disposes that
		/// connection.
		/// </summary>
		public TeamworkManagementDatabaseContext(string databaseLocation) :
			base(new SQLiteConnection(string.Format("Data Source={0};Version=3", databaseLocation), true), contextOwnsConnection: true)
		{
			// A null initializer stops Entity Framework from creating or checking the schema, so
			// the tables must already exist.
			Database.SetInitializer<TeamworkManagementDatabaseContext>(null);

			Configuration.LazyLoadingEnabled = false;
		}

		protected override void OnModelCreating(System.Data.Entity.DbModelBuilder modelBuilder)
		{
			modelBuilder.Entity<TeamworkWorkspaceSetting>().HasKey(e => e.ID);	
			modelBuilder.Entity<TeamworkWorkspaceConnection>().HasKey(e => e.ID);
		}
	}
}
