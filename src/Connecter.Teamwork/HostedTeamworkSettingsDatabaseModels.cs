/*
 * Entity Framework model for the shared sectioned settings table in the public schema, which adds
 * a SectionID column to the base setting row.
 */
using System.Data.Entity;

using Connecter.Common;
using Connecter.Teamwork.DataAccess;

using Npgsql;

namespace Connecter.Teamwork
{
	internal class SharedSettingsContext : SettingsContextBase<SectionedSetting>
	{
		public SharedSettingsContext(string connectionString)
			: base(connectionString)
		{
			// With no initializer, Entity Framework neither creates nor migrates the database, so
			// the table must already exist.
			Database.SetInitializer<SharedSettingsContext>(null);
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			base.OnModelCreating(modelBuilder);

			modelBuilder.HasDefaultSchema("public");
			// Applies LowerCaseConvention to the model's database names.
			modelBuilder.Conventions.Add(new LowerCaseConvention());

			// configure SharedSectionedSettings Table
			modelBuilder.Entity<SectionedSetting>()
				.HasKey(s => s.ID)
				.ToTable("SharedSectionedSettings");
		}
	}

	internal class SectionedSetting : SettingBase
	{
		public string SectionID { get; set; }

		public SectionedSetting()
		{ }
	}
}
