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
            var dispatcher = new MessageDispatcher(new IMessageHandler[] { new PingMessageHandler(), new StartTcpCommunicationMessageHandler(), new CommonResponseReceivedMessageHandler() });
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

        // A host program's dedicated instance as the message senders drive it: the instance
        // announces its channel to the host, the proxy sends a request to it and gets the reply
        // the instance sends back to the host. A retries count of 0, as of 1, sends once.
        [Theory]
        [InlineData(1)]
        [InlineData(0)]
        public async Task Dedicated_instance_proxy_request_reaches_the_instance_and_its_reply_comes_back(int retriesCount)
        {
            var hostPort = await StartHostAsync(json: true);
            var info = new DedicatedInstanceInfo("Test host", "Test instance", "test-requester", MessageFormat.JSON);
            var reporter = new Connecter.Extensibility.BackgroundProcessReporter("Test", "Test", Connecter.Extensibility.BackgroundProcessStartupType.Manual);

            using (var proxy = new DedicatedInstanceProxy(new SleepProcessStarter(), NoLoggingRequestResponseLogger.Instance, reporter,
                Connecter.IO.FilePath.Create("/bin/sleep"), info, DedicatedInstanceKeepAliveSettings.Disabled, null))
            {
                var start = proxy.StartAsync(null);
                // The started instance announces its channel (process ID 0: from any process).
                await Task.Delay(TimeSpan.FromSeconds(1));
                await SendAsync(hostPort, "{\"Guid\":\"s-1\",\"Version\":1,\"Type\":\"StartTcpCommunication\",\"Payload\":" +
                    "{\"RequesterID\":\"test-requester\",\"RequestingProcessID\":0,\"ID\":\"i-1\",\"Address\":\"127.0.0.1\",\"Port\":" + ReplyPort + "}," +
                    "\"ResponseEndpoint\":{\"ChannelType\":\"tcp\",\"Address\":\"127.0.0.1:" + ReplyPort + "\"}}");
                var started = await Task.WhenAny(start, Task.Delay(TimeSpan.FromSeconds(30)));
                Assert.True(started == start && start.Result.IsSuccessful, "the dedicated instance session did not start");

                var send = proxy.SendRequestResponseMessageAsync<GenericResponse>(new IntegrationMessage("TestRequest", new { Value = 7 }),
                    ResponseWaitingOptions.ForTimeout(TimeSpan.FromSeconds(30)), new RetryOptions(retriesCount), System.Threading.CancellationToken.None);

                // The instance reads the request (skipping the host's approval) and replies to the host.
                Newtonsoft.Json.Linq.JObject request;
                do
                    request = Newtonsoft.Json.Linq.JObject.Parse(await AcceptAsync());
                while ((string)request["Type"] != "TestRequest");
                Assert.Equal(7, (int)request["Payload"]["Value"]);
                await SendAsync(hostPort, "{\"Guid\":\"r-1\",\"Version\":1,\"Type\":\"GenericResponse\",\"CorrelationID\":\"" +
                    (string)request["Guid"] + "\",\"Payload\":{\"Status\":\"Done\"}}");

                var done = await Task.WhenAny(send, Task.Delay(TimeSpan.FromSeconds(30)));
                Assert.True(done == send, "no reply reached the proxy");
                Assert.True(send.Result.IsSuccessful);
                Assert.Equal("Done", send.Result.Response.Status);
            }
        }

        // An instance that announces its channel, with its own process ID, before the launch call
        // has handed its process back.
        [Fact]
        public async Task Dedicated_instance_that_announces_itself_before_its_launch_returns_still_starts()
        {
            var hostPort = await StartHostAsync(json: true);
            var info = new DedicatedInstanceInfo("Test host", "Test instance", "test-requester", MessageFormat.JSON);
            var reporter = new Connecter.Extensibility.BackgroundProcessReporter("Test", "Test", Connecter.Extensibility.BackgroundProcessStartupType.Manual);
            var starter = new EarlyAnnouncingProcessStarter(async process =>
            {
                await SendAsync(hostPort, "{\"Guid\":\"s-2\",\"Version\":1,\"Type\":\"StartTcpCommunication\",\"Payload\":" +
                    "{\"RequesterID\":\"test-requester\",\"RequestingProcessID\":" + process.Id + ",\"ID\":\"i-2\",\"Address\":\"127.0.0.1\",\"Port\":" + ReplyPort + "}," +
                    "\"ResponseEndpoint\":{\"ChannelType\":\"tcp\",\"Address\":\"127.0.0.1:" + ReplyPort + "\"}}");
                // The host's answer to the announcement.
                await AcceptAsync();
            });

            using (var proxy = new DedicatedInstanceProxy(starter, NoLoggingRequestResponseLogger.Instance, reporter,
                Connecter.IO.FilePath.Create("/bin/sleep"), info, DedicatedInstanceKeepAliveSettings.Disabled, null))
            {
                var start = proxy.StartAsync(null);
                var started = await Task.WhenAny(start, Task.Delay(TimeSpan.FromSeconds(30)));
                Assert.True(started == start && start.Result.IsSuccessful, "the dedicated instance session did not start");
            }
        }

        private static async Task SendAsync(int port, string message)
        {
            using (var client = new TcpClient())
            {
                await client.ConnectAsync(IPAddress.Loopback, port);
                var bytes = Encoding.UTF8.GetBytes(message);
                await client.GetStream().WriteAsync(bytes, 0, bytes.Length);
            }
        }

        private async Task<string> AcceptAsync()
        {
            var accept = mReplyListener.AcceptTcpClientAsync();
            var done = await Task.WhenAny(accept, Task.Delay(TimeSpan.FromSeconds(30)));
            Assert.True(done == accept, "nothing reached the instance's channel");
            using (var client = accept.Result)
            using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                return await reader.ReadToEndAsync();
        }

        // Like SleepProcessStarter, but the instance announces itself before the process is returned.
        private class EarlyAnnouncingProcessStarter : IDedicatedInstanceStarter
        {
            private readonly Func<System.Diagnostics.Process, Task> mAnnounce;

            public EarlyAnnouncingProcessStarter(Func<System.Diagnostics.Process, Task> announce)
            {
                mAnnounce = announce;
            }

            public async Task<StartDedicatedInstanceResult> StartAsync(Connecter.IO.FilePath exeFilePath, IDedicatedInstanceStarterAdditionalData additionalData)
            {
                var process = System.Diagnostics.Process.Start("sleep", "60");
                await mAnnounce(process);
                return StartDedicatedInstanceResult.Successful(process);
            }
        }

        // Stands in for launching the host program: a process that just waits.
        private class SleepProcessStarter : IDedicatedInstanceStarter
        {
            public Task<StartDedicatedInstanceResult> StartAsync(Connecter.IO.FilePath exeFilePath, IDedicatedInstanceStarterAdditionalData additionalData)
            {
                return Task.FromResult(StartDedicatedInstanceResult.Successful(System.Diagnostics.Process.Start("sleep", "60")));
            }
        }
    }
}
