using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Teamwork.Serverless.DataAccess;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    // The shared folder's management database, made from the bundled template, is read and written
    // through Entity Framework over SQLite, with the provider registered in app.config.
    public class WorkspaceMetadataEntityFrameworkTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "workspace-metadata-tests-" + Guid.NewGuid().ToString("N"));

        public WorkspaceMetadataEntityFrameworkTests()
        {
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        [WindowsOnlyFact]
        public void ASharedFolderKeepsItsPasswordAndAdmitsFiveUsers()
        {
            var metadata = new TeamworkWorkspaceMetadataDataProvider(new FileSystem());
            var connections = (IActiveWorkspaceConnectionsDataProvider)metadata;
            var shared = DirectoryPath.Create(Path.Combine(mRoot, "Shared"));
            Directory.CreateDirectory(shared.FullPath);

            Assert.False(metadata.HasPassword(shared));
            metadata.SetPassword(shared, "s3cret");
            Assert.True(metadata.CheckPassword(shared, "s3cret"));
            Assert.False(metadata.CheckPassword(shared, "other"));

            metadata.SetMaxUsersCount(shared);
            Assert.Equal(5, metadata.GetMaxUsersLimit(shared).MaxUsersCount);
            var first = Guid.NewGuid();
            connections.RegisterOrUpdateActiveConnection(shared, first, "Anna", 10);
            for (int i = 0; i < 4; i++)
                connections.RegisterOrUpdateActiveConnection(shared, Guid.NewGuid(), "User" + i, 10);

            Assert.False(connections.HasAvailableUserSlots(shared, Guid.NewGuid()));
            Assert.True(connections.HasAvailableUserSlots(shared, first));
            connections.RemoveActiveConnection(shared, first);
            Assert.True(connections.HasAvailableUserSlots(shared, Guid.NewGuid()));
        }

        // The same database and provider under Mono: a context over the program's SQLite connection
        // whose entity lives in this assembly, so Entity Framework's scan of the entity's assembly
        // meets no WPF type.
        [Fact]
        public void TheTemplateSettingsTableIsWrittenAndReadBackThroughEntityFramework()
        {
            string database = Path.Combine(mRoot, "WorkspaceManagement.dcdb");
            File.WriteAllBytes(database, Connecter.Teamwork.Core.Properties.Resources.WorkspaceManagementDatabase);

            using (var ctx = new SettingsContext(database))
            {
                ctx.Settings.Add(new SettingRow { Key = "WorkspaceVersion", Value = "4" });
                ctx.SaveChanges();
            }
            using (var ctx = new SettingsContext(database))
            {
                var row = ctx.Settings.Single(s => s.Key == "WorkspaceVersion");
                Assert.Equal("4", row.Value);
                row.Value = "5";
                ctx.SaveChanges();
            }

            Assert.Equal("5", SQLiteUtil.ExecuteScalar(database, "SELECT Value FROM TeamworkWorkspaceSettings", ""));
        }

        public class SettingRow
        {
            public long ID { get; set; }
            public string Key { get; set; }
            public string Value { get; set; }
        }

        private class SettingsContext : DbContext
        {
            public DbSet<SettingRow> Settings { get; set; }

            public SettingsContext(string database) : base(SQLiteConnectionFactory.Instance.CreateConnection(database), true)
            {
                Database.SetInitializer<SettingsContext>(null);
            }

            protected override void OnModelCreating(DbModelBuilder modelBuilder)
            {
                modelBuilder.Entity<SettingRow>().ToTable("TeamworkWorkspaceSettings").HasKey(e => e.ID);
            }
        }

        /// <summary>
        /// Entity Framework maps a context's entities after looking over every type of the entities'
        /// assembly; Connecter.Teamwork holds classes with WPF (PresentationCore) fields, which Mono
        /// cannot load, so the program's own contexts run on Windows only.
        /// </summary>
        private sealed class WindowsOnlyFactAttribute : FactAttribute
        {
            public WindowsOnlyFactAttribute()
            {
                if (Type.GetType("Mono.Runtime") != null)
                {
                    Skip = "Entity Framework's type scan of Connecter.Teamwork meets WPF types Mono cannot load";
                }
            }
        }
    }
}
