/*
 * Entity Framework context that maps UserSetting rows to a PostgreSQL connection. Each instance is
 * meant for a single operation.
 */
using System.Data.Entity;
using Connecter.Teamwork.DataAccess;
using Npgsql;

namespace Connecter.Teamwork
{
    internal class SettingsContext : DbContext
    {
        public DbSet<UserSetting> Settings { get; set; }

        /// <summary>
        /// Passing true makes the context own and dispose the connection.
        /// </summary>
        public SettingsContext(string connectionString) : base(new NpgsqlConnection(connectionString), true)
        {
            // A null initializer stops Entity Framework from creating or migrating the database,
            // so the table must already exist.
            Database.SetInitializer<SettingsContext>(null);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            modelBuilder.HasDefaultSchema("public");
            modelBuilder.Conventions.Add(new LowerCaseConvention());

            modelBuilder.Entity<UserSetting>().HasKey(s => s.ID);
        }
    }

    internal class UserSetting
    {
        public long ID { get; set; }
        public long UserID { get; set; }
        /// <summary>
        /// Callers pass ushort keys, which widen to int when compared.
        /// </summary>
        public int SettingKey { get; set; }
        public string Value { get; set; }
    }
}
