using System;
using System.IO;
using System.Threading.Tasks;
using Connecter.Components.Integration;
using Connecter.Integration;
using Connecter.IO;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Core
{
    public class FileSystemChannelTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "core-channel-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        [Fact]
        public async Task A_message_file_waiting_in_the_folder_is_read_by_its_format_and_removed()
        {
            Directory.CreateDirectory(mDirectory);
            var messageFile = Path.Combine(mDirectory, "request.json");
            File.WriteAllText(messageFile, "{\"Guid\":\"g-5\",\"Version\":1,\"Type\":\"GetTags\",\"Payload\":{}}");

            var received = new TaskCompletionSource<IntegrationMessageData>();
            Func<FileSystemChannelDataReceived, Task> onReceived = data =>
            {
                IntegrationMessageData message;
                if (IntegrationMessageSerializers.GetSerializer(data.Format).TryReadMessage(data.Stream, out message))
                    received.TrySetResult(message);
                else
                    received.TrySetException(new InvalidDataException("not a message"));
                return Task.FromResult(0);
            };

            using (var channel = new FileSystemChannel(new FileSystem(), DirectoryPath.Create(mDirectory), onReceived, error => received.TrySetException(new Exception(error))))
            {
                channel.Initialize();
                channel.Start();

                var finished = await Task.WhenAny(received.Task, Task.Delay(TimeSpan.FromSeconds(10)));
                Assert.Same(received.Task, finished);
            }

            var messageData = await received.Task;
            Assert.Equal("GetTags", messageData.Metadata.Type);
            Assert.Same(IntegrationMessageSerializers.JSON, messageData.Serializer);
            Assert.False(File.Exists(messageFile));
        }
    }
}
