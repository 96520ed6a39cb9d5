using System;
using System.IO;
using System.Threading.Tasks;
using Connecter.IPC;
using Connecter.IPC.Contracts;
using Xunit;

namespace Connecter.Tests.WorkspaceCore
{
    /// <summary>
    /// The IPC between the workspace manager program (sender, 038) and Connecter (listener, 013).
    /// </summary>
    public class WorkspaceIpcTests
    {
        private static string NewChannel()
        {
            return "ConnecterTests." + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void Messages_sent_on_a_channel_get_the_listeners_answers_given_during_or_after_the_handler()
        {
            var channel = NewChannel();
            using (var listener = new IPCNamedPipeMessageListner(channel))
            {
                listener.Start(ctx =>
                {
                    if (ctx.Message == IPCMessages.Close)
                        ctx.SetResponce(IPCMessageResponse.OK);
                    else
                        Task.Delay(100).ContinueWith(_ => ctx.SetResponce(IPCMessageResponse.Success));
                });

                var close = new IPCMessage { ChannelID = channel, Message = IPCMessages.Close }.SendMessage();
                var extract = new IPCMessage { ChannelID = channel, Message = IPCMessages.ExtractUserDB }.SendMessage();

                Assert.Equal(IPCMessageResponse.OK, close);
                Assert.Equal(IPCMessageResponse.Success, extract);
            }
        }

        [Fact]
        public async Task Sending_fails_when_nobody_listens_or_the_listener_goes_away_without_answering()
        {
            var channel = NewChannel();
            Assert.Throws<TimeoutException>(() => new IPCMessage { ChannelID = channel, Message = IPCMessages.Close }.SendMessage());

            var listener = new IPCNamedPipeMessageListner(channel);
            var received = new TaskCompletionSource<byte>();
            listener.Start(ctx => received.TrySetResult(ctx.Message));

            var send = Task.Run(() => new IPCMessage { ChannelID = channel, Message = IPCMessages.ExtractUserDB }.SendMessage());
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(TimeSpan.FromSeconds(10))));
            listener.Dispose();

            Assert.Same(send, await Task.WhenAny(send, Task.Delay(TimeSpan.FromSeconds(10))));
            await Assert.ThrowsAnyAsync<IOException>(() => send);
        }
    }
}
