using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Connecter.Components.Integration;
using Connecter.Components.Integration.MessageHandlers;
using Connecter.Integration;
using Xunit;

namespace Connecter.Tests.Components
{
    // The local integration host as a plug-in in a host program meets it: a message sent to the
    // host's loopback channel, dispatched to its handler, and the reply sent back to the endpoint
    // the message names.
    public class IntegrationRoundTripTests : IDisposable
    {
        private readonly string mMessagesDirectory;
        private readonly MessageListener mListener;
        private readonly TcpListener mReplyListener;

        public IntegrationRoundTripTests()
        {
            mMessagesDirectory = Path.Combine(Path.GetTempPath(), "connecter-integration-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mMessagesDirectory);

            // The plug-in's own listener for the reply, on this machine.
            mReplyListener = new TcpListener(IPAddress.Loopback, 0);
            mReplyListener.Start();

            // The installer makes the application's key; the host keeps its ports under it.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\SybeLio\Connecter").Dispose();
            // Port 0 in the settings: the host takes free ports and writes them back for plug-ins.
            WIndowsRegistryIntegrationService.SaveXmlPortToRegistry(0);
            WIndowsRegistryIntegrationService.SaveJsonPortToRegistry(0);

            var fileSystem = new sybelio.IO.FileSystem();
            var dispatcher = new MessageDispatcher(new IMessageHandler[] { new PingMessageHandler() });
            var responseSender = new ResponseSender(fileSystem);

            mListener = new MessageListener(fileSystem, new NoLoggingIntegrationMessageLogger(), DirectoryPathOf(mMessagesDirectory));
            // What the messaging manager does with each message: dispatch, then send the first
            // response back.
            mListener.MessageAvailable += async (s, e) =>
            {
                var results = await dispatcher.DispatchAsync(e.Value);
                var result = results.FirstOrDefault(r => r.HasResponse);
                if (result != null)
                    await responseSender.SendResponseAsync(e.Value, result.Response, result.Encoding);
            };
        }

        private static Connecter.IO.DirectoryPath DirectoryPathOf(string path)
        {
            return Connecter.IO.DirectoryPath.Create(path);
        }

        public void Dispose()
        {
            mListener.Dispose();
            mReplyListener.Stop();
            Directory.Delete(mMessagesDirectory, true);
        }

        private async Task<int> StartHostAsync(bool json)
        {
            var port = new TaskCompletionSource<int>();
            if (json)
                MessageBus.RegisterEventHandler<JsonTcpListenerStarted>(e => port.TrySetResult(e.Port), EventRegistrationOptions.OneTime);
            else
                MessageBus.RegisterEventHandler<XmlTcpListenerStarted>(e => port.TrySetResult(e.Port), EventRegistrationOptions.OneTime);

            mListener.Initialize();
            mListener.Start();

            var done = await Task.WhenAny(port.Task, Task.Delay(TimeSpan.FromSeconds(20)));
            Assert.True(done == port.Task, "the host did not start its channel");
            return port.Task.Result;
        }

        private async Task<string> SendAndReadReplyAsync(int port, string message)
        {
            // One message per connection: the host reads until the sender closes its side.
            using (var client = new TcpClient())
            {
                await client.ConnectAsync(IPAddress.Loopback, port);
                var bytes = Encoding.UTF8.GetBytes(message);
                var stream = client.GetStream();
                await stream.WriteAsync(bytes, 0, bytes.Length);
                client.Client.Shutdown(SocketShutdown.Send);
            }

            var accept = mReplyListener.AcceptTcpClientAsync();
            var done = await Task.WhenAny(accept, Task.Delay(TimeSpan.FromSeconds(20)));
            Assert.True(done == accept, "no reply came back to the plug-in's endpoint");
            using (var replyClient = accept.Result)
            using (var reader = new StreamReader(replyClient.GetStream(), Encoding.UTF8))
                return await reader.ReadToEndAsync();
        }

        private int ReplyPort
        {
            get { return ((IPEndPoint)mReplyListener.LocalEndpoint).Port; }
        }

        [Fact]
        public async Task Json_ping_gets_a_PingResponse_correlated_to_it()
        {
            var port = await StartHostAsync(json: true);

            var reply = await SendAndReadReplyAsync(port,
                "{\"Guid\":\"ping-1\",\"Version\":1,\"Type\":\"Ping\",\"Payload\":{}," +
                "\"ResponseEndpoint\":{\"ChannelType\":\"tcp\",\"Address\":\"127.0.0.1:" + ReplyPort + "\"}}");

            var json = Newtonsoft.Json.Linq.JObject.Parse(reply);
            Assert.Equal("PingResponse", (string)json["Type"]);
            Assert.Equal("ping-1", (string)json["CorrelationID"]);
        }

        [Fact]
        public async Task Xml_message_no_handler_takes_gets_an_error_response()
        {
            var port = await StartHostAsync(json: false);

            var reply = await SendAndReadReplyAsync(port,
                "<Message><Guid>m-7</Guid><Type>NoSuchMessage</Type><Payload /><ResponseEndpoint>" +
                "<ChannelType>tcp</ChannelType><Address>127.0.0.1:" + ReplyPort + "</Address></ResponseEndpoint></Message>");

            Assert.Contains("ErrorResponse", reply);
            Assert.Contains("m-7", reply);
            Assert.Contains("<ErrorCode>" + CommonErrorCodes.HandlerNotFound + "</ErrorCode>", reply);
        }
    }
}
