using System;
using System.IO;
using System.Threading;
using Connecter.Components.Integration;
using Connecter.Integration;
using Connecter.IO;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Components
{
    /// <summary>
    /// Slips mended in the components.
    /// </summary>
    public class SlipsTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "client-sessions-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        [Fact]
        public void AMalformedSessionFile_IsSkipped()
        {
            Directory.CreateDirectory(mDirectory);
            var client = Guid.NewGuid();
            File.WriteAllText(Path.Combine(mDirectory, "a.json"), "{\"ClientGuid\":\"" + client + "\",\"SessionGuid\":\"" + Guid.NewGuid() + "\",\"MessageFormat\":\"JSON\"}");
            File.WriteAllText(Path.Combine(mDirectory, "b.json"), "{\"ClientGuid\":");

            var settings = new Mock<IIntegrationSettings>();
            settings.Setup(s => s.ClientSessionsDirectoryPath).Returns(mDirectory.ToDirectoryPath());
            var service = new ClientSessionService(new FileSystem(), settings.Object);

            var session = Assert.Single(service.GetAllAsync(CancellationToken.None).Result);
            Assert.Equal(client, session.ClientGuid);
        }
    }
}
