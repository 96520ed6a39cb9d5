/*
 * Read-write Entity Framework context for a workspace's active connections and key and value
 * metadata in the public schema. It connects through PostgresDbService.CreateDbConnection, owns
 * and disposes that connection, and never creates or migrates the schema.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Runtime.Serialization.Json;
using Connecter.Common;
using Connecter.Teamwork.DataAccess;

using Npgsql;

namespace Connecter.Teamwork.HostedWorkspace
{
	internal class WorkspaceMetadataDatabaseContext : DbContext
	{
		public DbSet<ActiveConnection> ActiveConnections { get; set; }

		public DbSet<WorkspaceMetadata> WorkspaceMetadata { get; set; }

		public WorkspaceMetadataDatabaseContext(HostedTeamworkWorkspace workspace)
			: base(PostgresDbService.CreateDbConnection(workspace), true)
		{
			Database.SetInitializer<WorkspaceMetadataDatabaseContext>(null);

			// Lazy loading is off, so related data is never fetched implicitly after a query.
			Configuration.LazyLoadingEnabled = false;
		}


		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			base.OnModelCreating(modelBuilder);

			// ActiveConnection gets no explicit table name below, so its table name comes from
			// Entity Framework conventions with LowerCaseConvention applied.
			modelBuilder.HasDefaultSchema("public");
			modelBuilder.Conventions.Add(new LowerCaseConvention());

			// configure active connections Table
			modelBuilder.Entity<ActiveConnection>()
				.HasKey(e => e.ID);

			// configure workspace metadata Table
			modelBuilder.Entity<WorkspaceMetadata>()
				.HasKey(e => e.ID)
				.ToTable("WorkspaceMetadata");
		}
	}
}
