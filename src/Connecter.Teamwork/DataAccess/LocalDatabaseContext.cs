/*
 * Entity Framework context for the local database. It keeps the base class's model and adds the
 * DynamicSubsets table. Database initialization is turned off, so the schema is used as it already
 * exists.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.DataAccess;

namespace Connecter.Teamwork.DataAccess
{
    internal class LocalDatabaseContext : AttributesDatabaseContextBase
    {
        public LocalDatabaseContext (DbConnection connection) 
            : base (connection)
        {
            // With a null initializer EF never creates or migrates this database, so the
            // DynamicSubsets table must already be present.
            Database.SetInitializer<LocalDatabaseContext> (null);
        }
        
        protected override void OnModelCreating (DbModelBuilder modelBuilder)
        {
            base.OnModelCreating (modelBuilder);
            
            modelBuilder.Entity<DynamicSubsetEntity> ()
                    .ToTable ("DynamicSubsets")
                    .HasKey (e => e.ID)
                    .Ignore (e => e.UserID);
        }
    }
}
