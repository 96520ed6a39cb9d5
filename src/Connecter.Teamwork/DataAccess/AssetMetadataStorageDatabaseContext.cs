/*
 * An Entity Framework context for asset metadata, built on DatabaseContextBase. It maps
 * MetadataEntity to the itemscontentmetadata table in the public schema, with ID as the key. It
 * also adds ToLowerCaseConvention to the model conventions.
 */
using System.Data.Common;
using System.Data.Entity;
using Connecter.DataAccess;

namespace Connecter.Teamwork.DataAccess
{
    internal class AssetMetadataStorageDatabaseContext : DatabaseContextBase
    {
        public override int Priority
        {
            get { return 0; }
        }

        /// <summary>
        /// A new call to Set is made on each access; Entity Framework returns the same set for the
        /// same context.
        /// </summary>
        public IDbSet<MetadataEntity> MetadataEntities { get { return this.Set<MetadataEntity>(); } }

        public AssetMetadataStorageDatabaseContext(DbConnection connection)
            : base(connection)
        {
            // disable database initialization
            Database.SetInitializer<AssetMetadataStorageDatabaseContext>(null);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The base model setup runs first, so the schema, convention and mapping below are
            // layered on top of it.
            base.OnModelCreating(modelBuilder);

            modelBuilder.HasDefaultSchema("public");

            modelBuilder.Conventions.Add(new ToLowerCaseConvention());

            modelBuilder.Entity<MetadataEntity>().HasKey(e => e.ID).ToTable("itemscontentmetadata");
        }
    }
}
