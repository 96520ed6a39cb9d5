/*
 * Entity Framework context for the main shared database, built from a workspace, a connection and
 * shared resources. It maps repositories, tags, tag attributes, items and previews onto tables
 * that already exist. Tags form a parent tree and are linked to items through a join table.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.DataAccess;

namespace Connecter.Teamwork.DataAccess
{
    internal class MainDatabaseContext : SharedDatabaseContextBase
    {
        public override int Priority
        {
            get { return DatabaseContextPriorities.MainDatabaseContextPriority; }
        }
        
        public MainDatabaseContext (IServerlessTeamworkWorkspace workspace, DbConnection connection, SharedResources sharedResources)
            : base(workspace, connection, sharedResources)
        {
            // With the initializer turned off, EF never creates or migrates the schema, so every
            // table named below must already exist.
            Database.SetInitializer<MainDatabaseContext>(null);
        }
        
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            
            modelBuilder.Entity<RepositoryEntity>()
                .HasKey(e => e.ID)
                .ToTable("Repositories");

            var tagModelBuilder = modelBuilder.Entity<TagEntity>()
                .ToTable("Tags");
            
            tagModelBuilder.HasKey(e => e.ID)
                .Ignore(e => e.IsRoot)
                .Ignore(e => e.OrderingPriority);

            // Parent is optional, so a root tag has a null Parent_ID. Cascade is off, so deleting
            // a tag is not configured to remove its children in the database.
            tagModelBuilder.HasOptional(t => t.Parent)
                .WithMany(t => t.Children)
                .Map(t => t.MapKey("Parent_ID"))
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<TagAttribute>()
                    .HasKey(e => e.ID)
                    .Ignore(e => e.UserID);
            
            var itemModelBuilder = modelBuilder.Entity<ItemEntity>()
                .HasKey(e => e.ID)
                .Ignore(e => e.Rating)
                .ToTable("Items");

            itemModelBuilder.HasMany(e => e.Previews);

	    // The left key is the tag side and the right key the item side, so each Items_Tags row
	    // pairs one Tag_ID with one Item_ID.
	    tagModelBuilder.HasMany(t => t.TaggedItems)
                .WithMany(i => i.Tags)
                .Map(m =>
                    {
                        m.MapLeftKey("Tag_ID");
			m.MapRightKey("Item_ID");
			m.ToTable("Items_Tags");
                    });

            var previewModelBuilder = modelBuilder.Entity<PreviewEntity>()
                .HasKey(e => e.ID)
                .ToTable("Previews");

            // The Guid property itself is not stored; its string form, StringGuid, is what goes
            // into the Guid column.
            previewModelBuilder.Ignore(e => e.Guid)
                .Property(e => e.StringGuid)
                .HasColumnName("Guid");

            previewModelBuilder.HasRequired(e => e.Item);
        }
    }
}
