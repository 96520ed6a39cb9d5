/*
 * Configures the Entity Framework model for repository, item and tag attribute entities on a
 * connection that the caller supplies. Each entity is keyed on ID, and properties with no column
 * are left out of the mapping. The tag attribute's TagID and TagGUID are mapped to columns named
 * CategoryID and CategoryGUID.
 */
using System.Data.Common;
using System.Data.Entity;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess
{
    internal abstract class AttributesDatabaseContextBase : DatabaseContextBase
    {
        public AttributesDatabaseContextBase(DbConnection connection)
            : base(connection)
        {
            // Passing a null initializer turns off Entity Framework's automatic database
            // initialization for LocalDatabaseContext, so no create or migrate step runs for that
            // context type.
            Database.SetInitializer<LocalDatabaseContext>(null);
        }

        #region Overrides of DbContext

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Ignored properties such as FullPath and UserID are not read from or written to the
            // table, so any value they hold comes from somewhere other than this mapping.
            modelBuilder.Entity<RepositoryAttribute>().HasKey(e => e.ID).Ignore(e => e.FullPath).Ignore(e => e.UserID);
            modelBuilder.Entity<ItemAttribute>().HasKey(e => e.ID).Ignore(e => e.FullPath).Ignore(e => e.FileName).Ignore(e => e.UserID);
            var tagAttributeConfiguration = modelBuilder.Entity<TagAttribute>();
            tagAttributeConfiguration.HasKey(e => e.ID).Ignore(e => e.UserID);
            // Only the column name changes: code uses TagID while SQL sees CategoryID.
            tagAttributeConfiguration
                .Property(e => e.TagID)
                .HasColumnName("CategoryID");
            tagAttributeConfiguration
                .Property(e => e.TagGUID)
                .HasColumnName("CategoryGUID");
        }

        #endregion

        #region Overrides of DatabaseContextBase

        public override int Priority
        {
            get
            {
                // Subclasses share the local database context priority unless they override it.
                return DatabaseContextPriorities.LocalDatabaseContextPriority;
            }
        }

        #endregion
    }
}
