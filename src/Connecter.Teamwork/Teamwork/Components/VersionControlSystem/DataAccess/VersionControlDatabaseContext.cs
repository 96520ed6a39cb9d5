/*
 * Entity Framework context over the version control tables in a PostgreSQL database, reached
 * through the workspace connection string. OnModelCreating maps VcsObject to vcs_objects and
 * Revision to vcs_revisions in the public schema, and ToLowerCaseConvention lowercases every table
 * and column name in the store model. The query methods link the two tables: an item ID finds its
 * VcsObject, and that object's ID selects its revisions by ObjectID.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Npgsql;

namespace Connecter.Teamwork.Components.VersionControlSystem.DataAccess
{
    class VersionControlDatabaseContext : DbContext
    {
        public DbSet<VcsObject> Objects { get { return this.Set<VcsObject>(); } }
        public DbSet<Revision> Revisions { get { return this.Set<Revision>(); } }

        /// <summary>
        /// Passing true gives the context ownership of the new connection, so disposing the context
        /// also disposes the connection. The null initializer stops Entity Framework from creating
        /// or checking the database, so the tables must already exist.
        /// </summary>
        public VersionControlDatabaseContext(IHostedTeamworkWorkspace workspace) : base(new NpgsqlConnection(workspace.ConnectionString), true)
        {
            Database.SetInitializer<VersionControlDatabaseContext>(null);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.HasDefaultSchema("public");
            // Properties without an explicit mapping take their CLR name in lower case; for
            // example, RevisionNumber becomes the column revisionnumber.
            modelBuilder.Conventions.Add(new ToLowerCaseConvention());

            modelBuilder.Entity<VcsObject>()
                .HasKey(e => e.ID)
                .ToTable("vcs_objects")
                .Property(e => e.ItemID).HasColumnName("item_id");
            modelBuilder.Entity<VcsObject>().Property(e => e.JSONMetadata).HasColumnName("metadata");

            modelBuilder.Entity<Revision>()
                .HasKey(e => e.ID)
                .ToTable("vcs_revisions")
                .Property(e => e.ObjectID).HasColumnName("object_id");
            modelBuilder.Entity<Revision>().Property(e => e.JSONBody).HasColumnName("body");

            // A complex type has no table of its own; its two properties are stored as columns in
            // the table of the entity that contains it.
            var publisherType = modelBuilder.ComplexType<RevisionPublisher>();
            publisherType.Property(c => c.Name).HasColumnName("publishername");
            publisherType.Property(c => c.Email).HasColumnName("publisheremail");
        }

        /// <summary>
        /// Runs two queries. It returns an empty sequence when the item has no object, and
        /// otherwise that object's revisions in ascending RevisionNumber order.
        /// </summary>
        public async Task<IEnumerable<Revision>> GetRevisionsForItemAsync(long itemID)
        {
            var obj = await GetObjectForItemAsync(itemID).ConfigureAwait(false);
            if (obj == null)
                return Enumerable.Empty<Revision>();
            return await Revisions.Where(c => c.ObjectID == obj.ID).OrderBy(c => c.RevisionNumber).ToListAsync();
        }

        /// <summary>
        /// The highest RevisionNumber wins; the method returns null when the object has no
        /// revisions.
        /// </summary>
        public Task<Revision> GetLastRevisionForObjectAsync(long objectID)
        {
            return Revisions.Where(c => c.ObjectID == objectID).OrderByDescending(c => c.RevisionNumber).
                FirstOrDefaultAsync();
        }

        public Task<Revision> GetRevisionByNumberForObjectAsync(long objectID, int revisionNumber)
        {
            return Revisions.Where(c => c.ObjectID == objectID && c.RevisionNumber == revisionNumber).
                FirstOrDefaultAsync();
        }

        /// <summary>
        /// No ordering is applied, so if several objects share the item ID, the database decides
        /// which one is returned; the result is null when none match.
        /// </summary>
        public Task<VcsObject> GetObjectForItemAsync(long itemID)
        {
            return Objects.Where(o => o.ItemID == itemID).FirstOrDefaultAsync();
        }
    }

    class ToLowerCaseConvention : IStoreModelConvention<System.Data.Entity.Core.Metadata.Edm.EdmProperty>, IStoreModelConvention<System.Data.Entity.Core.Metadata.Edm.EntitySet>
    {
        public void Apply(System.Data.Entity.Core.Metadata.Edm.EdmProperty property, System.Data.Entity.Infrastructure.DbModel model)
        {
            property.Name = property.Name.ToLower();
        }

        public void Apply(System.Data.Entity.Core.Metadata.Edm.EntitySet item, System.Data.Entity.Infrastructure.DbModel model)
        {
            item.Table = item.Table.ToLower();
        }
    }
}
