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
    /// The sessions the host programs' add-ins announce by writing a file into the sessions folder,
    /// read back by ClientSessionService without validating them.
    /// </summary>
    public class ClientSessionServiceTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "client-sessions-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        private static string SessionJson(Guid clientGuid, Guid sessionGuid)
        {
            return "{\"ClientGuid\":\"" + clientGuid + "\",\"SessionGuid\":\"" + sessionGuid + "\",\"MessageFormat\":\"JSON\"}";
        }

        [Fact]
        public void ReadsTheSessionsOfOneClient()
        {
            Directory.CreateDirectory(mDirectory);
            var revit = Guid.NewGuid();
            var revitSession = Guid.NewGuid();
            File.WriteAllText(Path.Combine(mDirectory, "a.json"), SessionJson(revit, revitSession));
            File.WriteAllText(Path.Combine(mDirectory, "b.json"), SessionJson(Guid.NewGuid(), Guid.NewGuid()));

            var settings = new Mock<IIntegrationSettings>();
            settings.Setup(s => s.ClientSessionsDirectoryPath).Returns(mDirectory.ToDirectoryPath());
            var service = new ClientSessionService(new FileSystem(), settings.Object);

            var sessions = service.GetClientSessionsAsync(revit, GetClientSessionsOptions.None, CancellationToken.None).Result;

            var session = Assert.Single(sessions);
            Assert.Equal(revitSession, session.SessionGuid);
            Assert.Equal(MessageFormat.JSON, session.MessageFormat);
        }
    }
}
