using System;
using System.IO;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Core
{
    /// <summary>
    /// Data resources the programs extract on first use (templates written from their readers),
    /// read back through the code that extracts them.
    /// </summary>
    public class ResourcesTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "ResourcesTests_" + Guid.NewGuid().ToString("N"));

        public ResourcesTests()
        {
            Directory.CreateDirectory(mDirectory);
        }

        public void Dispose()
        {
            Directory.Delete(mDirectory, true);
        }

        [Fact]
        public void AWorkspaceSettingsFileIsStartedFromTheDefaultOneAndKeepsItsValues()
        {
            var settingsFile = Path.Combine(mDirectory, "settings.xml");
            var factory = new WorkspaceSettingsProviderFactory(new FileSystem());
            var provider = factory.CreateProvider();
            provider.Initialize(settingsFile);

            Assert.False(provider.Exists(7));
            provider.SetIntValue(7, 42);

            var reopened = factory.CreateProvider();
            reopened.Initialize(settingsFile);
            Assert.Equal(42, reopened.GetIntValue(7));
        }
    }
}
