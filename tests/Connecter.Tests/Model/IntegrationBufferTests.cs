using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.Integration;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// Messages other programs leave in the integration buffer folder, handled by the start's
    /// IntegrationManager before it listens.
    /// </summary>
    public class IntegrationBufferTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "IntegrationBuffer_" + Guid.NewGuid().ToString("N"));

        public class NoteBody
        {
            public string Text { get; set; }
        }

        private class NoteHandler : IMessageHandler
        {
            public readonly List<Message> Handled = new List<Message>();

            public bool CanHandle(MessageMetadata messageMetadata) => messageMetadata.Type == "Note";

            public Type ExpectedContentBodyType(MessageMetadata messageMetadata) => typeof(NoteBody);

            public Task<HandleMessageResult> HandleAsync(Message message)
            {
                Handled.Add(message);
                return Task.FromResult(HandleMessageResult.WithoutResponse);
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        private static string Xml(string version, string id) =>
            "<DCMessage ver=\"" + version + "\"><Type>Note</Type><Id>" + id + "</Id><Name>note</Name>" +
            "<Content><Version>1</Version><Body><Text>hello</Text></Body></Content></DCMessage>";

        [Fact]
        public void PendingMessages_ReachTheirHandler_AndLeaveTheBuffer()
        {
            Directory.CreateDirectory(mDirectory);
            File.WriteAllText(Path.Combine(mDirectory, "a.xml"), Xml("1", "42"));
            File.WriteAllText(Path.Combine(mDirectory, "b.xml"), Xml("2", "43"));
            var settings = new Mock<ISettingsManager>();
            settings.Setup(s => s.IntegrationBufferDirectory).Returns(DirectoryPath.Create(mDirectory));
            var handler = new NoteHandler();

            var manager = new IntegrationManager(new IMessageHandler[] { handler }, settings.Object, new FileSystem());
            manager.ProcessPendingMessages();

            var message = Assert.Single(handler.Handled);
            Assert.Equal("42", message.Metadata.Guid);
            Assert.Equal(1, message.Metadata.Version);
            Assert.Equal("hello", ((NoteBody)message.Content).Text);
            // The unsupported version is dropped, and neither file is offered again.
            Assert.Empty(Directory.GetFiles(mDirectory));
        }
    }
}
