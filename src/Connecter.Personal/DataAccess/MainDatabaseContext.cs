/*
 * An Entity Framework context over the workspace's SQLite main database that maps the tag, item,
 * preview, repository and dynamic-subset entities to an existing schema. It also adapts the EF6
 * ObjectContext API to the IWorkspaceDatabaseContext methods that data providers use for refresh,
 * state queries and state changes. Lazy loading and proxy creation are switched off, so callers
 * have to load navigation properties explicitly, for example with Include.
 */
namespace Connecter.Personal.DataAccess
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.ModelConfiguration.Configuration;
    using System.Linq;
    using Connecter.DataAccess;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Personal;

    class MainDatabaseContext : DbContext, IWorkspaceDatabaseContext
    {
        private ObjectStateManager ObjectStateManager
        {
            get { return ((IObjectContextAdapter)this).ObjectContext.ObjectStateManager; }
        }

        public object Workspace { get; private set; }

        /// <summary>
        /// The context owns the SQLite connection it opens, so disposing the context also disposes
        /// that connection.
        /// </summary>
        public MainDatabaseContext(IPersonalWorkspace personalWorkspace)
            : base(SQLiteConnectionFactory.Instance.CreateConnection(personalWorkspace.MainDatabasePath.FullPath), contextOwnsConnection: true)
        {
            this.Workspace = personalWorkspace;
            // With lazy loading and proxies off, navigation properties are loaded only when a
            // query asks for them.
            this.Configuration.LazyLoadingEnabled = false;
            this.Configuration.ProxyCreationEnabled = false;

            // A null initializer stops EF from creating or checking the schema, so the database
            // file must already contain the mapped tables.
            Database.SetInitializer<MainDatabaseContext>(null);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<RepositoryEntity>()
                .HasKey(e => e.ID)
                .ToTable("Repositories");

            // The is-root status is not stored in the database.
            var tagCfg = modelBuilder.Entity<TagEntity>()
                .ToTable("Tags");
            tagCfg.HasKey(e => e.ID)
                .Ignore(e => e.IsRoot);
            // Parent is a self-reference stored in Parent_ID; deleting a tag does not cascade to
            // its children, so child links must be handled before the delete.
            tagCfg.HasOptional(t => t.Parent)
                .WithMany(t => t.Children)
                .Map(t => t.MapKey("Parent_ID"))
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<TagAttribute>()
                .HasKey(e => e.ID)
                .Ignore(e => e.UserID);

            modelBuilder.Entity<ItemEntity>()
                .HasKey(e => e.ID)
                .Ignore(e => e.Rating)
                .ToTable("Items")
                .HasMany(e => e.Previews);

            // Tags and items are linked many-to-many through Items_Tags, with Tag_ID on the tag
            // side and Item_ID on the item side.
            tagCfg.HasMany(tag => tag.TaggedItems)
                .WithMany(item => item.Tags)
                .Map(
                    m =>
                    {
                        m.MapLeftKey("Tag_ID");
                        m.MapRightKey("Item_ID");
                        m.ToTable("Items_Tags");
                    }
                );

            var previewCfg = modelBuilder.Entity<PreviewEntity>()
                .HasKey(e => e.ID)
                .ToTable("Previews");
            // The Guid property is not mapped; its string counterpart StringGuid is stored in the
            // column named Guid.
            previewCfg.Ignore(e => e.Guid)
                .Property(e => e.StringGuid).HasColumnName("Guid");
            // Each preview must have an Item, which is why the previews provider can filter on
            // p.Item.ID.
            previewCfg.HasRequired(e => e.Item);

            modelBuilder.Entity<ItemAttribute>()
                .HasKey(e => e.ID)
                .Ignore(e => e.FullPath)
                .Ignore(e => e.FileName)
                .Ignore(e => e.UserID);

            modelBuilder.Entity<RepositoryAttribute>()
                .HasKey(e => e.ID)
                .Ignore(e => e.FullPath)
                .Ignore(e => e.UserID);

            var dynamicSubsetsCfg = modelBuilder.Entity<DynamicSubsetEntity>()
                .ToTable("DynamicSubsets")
                .HasKey(e => e.ID);
            dynamicSubsetsCfg.Ignore(e => e.UserID);
        }

        /// <summary>
        /// Runs the base save and discards the count of affected rows.
        /// </summary>
        public void SaveChanges()
        {
            base.SaveChanges();
        }

        public void DetectChanges()
        {
            this.ChangeTracker.DetectChanges();
        }

        /// <summary>
        /// The old and new RefreshMode enums are converted by numeric value.
        /// </summary>
        public void Refresh(System.Data.Objects.RefreshMode refreshMode, IEnumerable entitiesToRefresh)
        {
            ((IObjectContextAdapter)this).ObjectContext.Refresh((RefreshMode)refreshMode, entitiesToRefresh);
        }

        public IEnumerable<object> GetEntitiesWithState(System.Data.EntityState entityState)
        {
            // Relationship entries in the ObjectStateManager have a null Entity, so they are
            // filtered out. ToArray takes a snapshot, so callers can change object states while
            // they loop over the result.
            return this.ObjectStateManager.GetObjectStateEntries((System.Data.Entity.EntityState)entityState).Select(e => e.Entity).Where(e => e != null).ToArray();
        }

        public void ChangeObjectState(object entity, System.Data.EntityState entityState)
        {
            // The enum cast converts by numeric value, so it relies on both EntityState enums
            // using the same values.
            this.ObjectStateManager.ChangeObjectState(entity, (System.Data.Entity.EntityState)entityState);
        }
    }
}
