using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Components.GeneratePreviewsWithStudios;
using Connecter.DataAccess;
using Connecter.IO;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Components
{
    /// <summary>
    /// Faults found following the components' jobs.
    /// </summary>
    public class ComponentsAuditTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "components-audit-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(mRoot, true); } catch (IOException) { }
        }

        [Fact]
        public async Task The_studios_queue_history_database_is_created_with_the_table_it_reads()
        {
            var settings = new Mock<ISettingsManager>();
            settings.Setup(s => s.ComponentsDataDirectory).Returns(DirectoryPath.Create(mRoot));
            var sqlite = new SQLiteUtil();
            var storage = new FinishedActionsStorage(new FileSystem(), sqlite, settings.Object);

            storage.Initialize();

            var guid = Guid.NewGuid();
            var dbPath = Path.Combine(mRoot, "GeneratePreviewsWithStudios", "FinishedActionsStore.dcdb");
            SQLiteUtil.Insert(dbPath, "Actions", SqlFieldValuePair.Guid("Guid", guid), SqlFieldValuePair.String("WorkspaceID", "w"),
                SqlFieldValuePair.String("Action", "{}"), SqlFieldValuePair.Date("Date", DateTime.Today));
            Assert.Equal(guid, (await storage.GetGuidsAsync()).Single());
        }
    }
}
