/*
 * Read-only Entity Framework view of the active connections table in the public schema. It exposes
 * only ID, user, application and expiry, with private setters, so rows can be read but not built
 * or edited through this model. It connects through PostgresDbService.CreateDbConnection for the
 * given workspace.
 */
using System;
using System.Data.Entity;
using Connecter.Common;
using Connecter.Teamwork.DataAccess;

namespace Connecter.Teamwork.HostedWorkspace
{
	internal class ReadOnlyWorkspaceMetadataDatabaseContext : DbContext
	{
		public DbSet<ActiveConnectionInfo> ActiveConnections { get; set; }


		public ReadOnlyWorkspaceMetadataDatabaseContext(HostedTeamworkWorkspace workspace)
			: base(PostgresDbService.CreateDbConnection(workspace), true)
		{
			// A null initializer stops Entity Framework from creating or changing the schema.
			Database.SetInitializer<ReadOnlyWorkspaceMetadataDatabaseContext>(null);

			// With lazy loading off, nothing is fetched behind the scenes after a query returns.
			Configuration.LazyLoadingEnabled = false;
		}


		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			base.OnModelCreating(modelBuilder);

			modelBuilder.HasDefaultSchema("public");
			modelBuilder.Conventions.Add(new LowerCaseConvention());

			// configure ActiveConnections Table
			modelBuilder.Entity<ActiveConnectionInfo>()
				.HasKey(e => e.ID)
				.ToTable("ActiveConnections");
		}
	}


	/// <summary>
	/// Narrow projection of an active connection row; the private constructor and setters leave
	/// creation to Entity Framework materialisation.
	/// </summary>
	internal class ActiveConnectionInfo
	{
		public long ID { get; private set; }
		public long UserID { get; private set; }
		public string ApplicationGUID { get; private set; }
		public DateTime Expires { get; private set; }

		private ActiveConnectionInfo()
		{
		}
	}
}
