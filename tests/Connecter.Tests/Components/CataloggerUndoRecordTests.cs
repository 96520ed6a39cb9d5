using System;
using System.IO;
using System.Linq;
using Connecter.Components.ImageItemsCatalogger;
using Connecter.IO;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Components
{
    // The catalogger's record of its last run (tags it made, files it tagged), kept on disk so the
    // run can be undone after a restart.
    public class CataloggerUndoRecordTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "ctools-ops-" + Guid.NewGuid().ToString("N"));

        public CataloggerUndoRecordTests()
        {
            Directory.CreateDirectory(mDirectory);
        }

        public void Dispose()
        {
            Directory.Delete(mDirectory, true);
        }

        [Fact]
        public void Last_run_is_read_back_by_a_new_instance_until_cleared()
        {
            var fileSystem = new FileSystem();
            var path = FilePath.Create(Path.Combine(mDirectory, "operations.json"));

            var record = new OperationsFile(fileSystem, path);
            var operation = new OperationData("Chairs", Guid.NewGuid().ToString()) { TagAddedFromTool = true };
            operation.FilePaths.Add(Path.Combine(mDirectory, "chair.max"));
            record.AddOperation(operation);

            var reread = new OperationsFile(fileSystem, path).GetOperations().Single();
            Assert.Equal("Chairs", reread.TagName);
            Assert.True(reread.TagAddedFromTool);
            Assert.Equal(operation.FilePaths, reread.FilePaths);

            record.ClearAllOperations();
            Assert.False(new OperationsFile(fileSystem, path).HasOperations());
        }

        [Fact]
        public void An_unreadable_record_starts_empty()
        {
            var path = Path.Combine(mDirectory, "operations.json");
            File.WriteAllText(path, "{ not json");

            Assert.False(new OperationsFile(new FileSystem(), FilePath.Create(path)).HasOperations());
        }
    }
}
