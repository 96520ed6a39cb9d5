/*
 * EF6 context that maps WorkspaceEventEntryEntity to the WorkspaceEvents table, reports the lowest
 * priority, 0, and turns off schema initialization.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;


namespace Connecter.Teamwork.DataAccess
{

	internal class WorkspaceEventsDatabaseContext : DatabaseContextBase
	{
		public override int Priority
		{
			get { return DatabaseContextPriorities.Low; }
		}


		public WorkspaceEventsDatabaseContext(DbConnection connection)
			: base(connection)
		{
			Database.SetInitializer<WorkspaceEventsDatabaseContext>(null);
		}


		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			base.OnModelCreating(modelBuilder);

			EntityTypeConfiguration<WorkspaceEventEntryEntity> eventConfiguration = modelBuilder.Entity<WorkspaceEventEntryEntity>();

			eventConfiguration.ToTable("WorkspaceEvents")
				.HasKey(e => e.ID);

			// The originator ID is stored in a column named ApplicationGuid. This matches the
			// serverless events provider, which uses the application GUID as the originator ID.
			eventConfiguration.Property(e => e.OriginatorID).HasColumnName("ApplicationGuid");
			// The originator name is not persisted, so entries read back carry no name.
			eventConfiguration.Ignore(e => e.OriginatorName);
		}
	}

}
