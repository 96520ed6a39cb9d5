/*
 * Entity Framework context over the two custom-icon tables, which owns the connection it is given
 * and disposes it along with itself. Its model puts both tables in the public schema and runs
 * ToLowerCaseConvention over every table and column name, so a property such as PackageGuid maps
 * to a column packageguid.
 */
using System.Data.Entity;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Connecter.Teamwork.CustomIcons
{
	internal class CustomIconsDatabaseContext : DbContext
	{
		public DbSet<CustomItemsPackageEntity> IconsPackages
		{
			get
			{
				return this.Set<CustomItemsPackageEntity>();
			}
		}

		public DbSet<CustomIconEntity> CustomIcons
		{
			get
			{
				return this.Set<CustomIconEntity>();
			}
		}

		public CustomIconsDatabaseContext(DbConnection connection)
			: base(connection, contextOwnsConnection: true)
		{
			// A null initializer stops Entity Framework from creating or checking the database, so
			// the tables must already exist.
			Database.SetInitializer<CustomIconsDatabaseContext>(null);
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			base.OnModelCreating(modelBuilder);

			modelBuilder.HasDefaultSchema("public");

			modelBuilder.Conventions.Add(
				new ToLowerCaseConvention());

			modelBuilder.Entity<CustomIconEntity>().HasKey(e => e.ID).ToTable("CustomIcons");
			modelBuilder.Entity<CustomItemsPackageEntity>().HasKey(e => e.ID).ToTable("CustomIconsPackages");
		}
	}

	internal class ToLowerCaseConvention : IStoreModelConvention<System.Data.Entity.Core.Metadata.Edm.EdmProperty>, IStoreModelConvention<System.Data.Entity.Core.Metadata.Edm.EntitySet>
	{
		public void Apply(System.Data.Entity.Core.Metadata.Edm.EdmProperty property, DbModel model)
		{
			property.Name = property.Name.ToLower();
		}

		public void Apply(System.Data.Entity.Core.Metadata.Edm.EntitySet item, DbModel model)
		{
			// For example, the table set as CustomIconsPackages is looked up as
			// customiconspackages.
			item.Table = item.Table.ToLower();
		}
	}
}
