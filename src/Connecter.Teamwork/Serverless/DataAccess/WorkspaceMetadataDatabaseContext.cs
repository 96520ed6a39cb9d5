using System.Data.Entity;
using System.Data.SQLite;

namespace Connecter.Teamwork.Serverless.DataAccess
{
    /// <summary>
    /// Database context for the workspace metadata database.
    /// </summary>
    internal class WorkspaceMetadataDatabaseContext : DbContext
    {
        /// <summary>
        /// Gets or sets settings table.
        /// </summary>
        public DbSet<SharedSetting> Settings { get; set; }

        /// <summary>
        /// Gets or sets active connections table.
        /// </summary>
        public DbSet<ActiveConnection> ActiveConnections { get; set; }

        /// <summary>
        /// Gets or sets workspace settings table.
        /// </summary>
        public DbSet<TeamworkWorkspaceSetting> WorkspaceSettings { get; set; }

        /// <summary>
        /// Initializes new instance of <see cref="WorkspaceMetadataDatabaseContext"/> class.
        /// </summary>
        /// <param name="databaseLocation">Location of database.</param>
        public WorkspaceMetadataDatabaseContext(string databaseLocation) : base(new SQLiteConnection(string.Format("Data Source={0};Version=3", databaseLocation), true), true)
        {
            // A null initializer stops Entity Framework from creating or migrating the schema, so
            // the tables must already exist in the workspace database file.
            Database.SetInitializer<WorkspaceMetadataDatabaseContext>(null);
            // Lazy loading is off, so related data is never loaded on access and must be queried
            // explicitly.
            Configuration.LazyLoadingEnabled = false;
        }

        /// <summary>
        /// Configuers the model.
        /// </summary>
        /// <param name="modelBuilder">Builder</param>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ActiveConnection>().HasKey(e => e.ID);
            modelBuilder.Entity<TeamworkWorkspaceSetting>().HasKey(e => e.ID);
            // Settings map to the table "SharedSectionedSettings", not to a table named after the
            // class or the property.
            modelBuilder.Entity<SharedSetting>().ToTable("SharedSectionedSettings").HasKey(e => e.ID);
        }
    }
} // namespace Connecter.Teamwork.Serverless.DataAccess
