// Written for the build: the sending side of the workspace IPC (038 ActionsHelper), over a named
// pipe (System.IO.Pipes) whose name is the channel ID.
using System;
using System.IO;
using System.IO.Pipes;
using Connecter.IPC.Contracts;

namespace Connecter.IPC
{
    /// <summary>
    /// The channels (pipe names) the workspace IPC talks on.
    /// </summary>
    public static class IPCMessageChannels
    {
        /// <summary>The channel Connecter listens on while the workspace manager program runs.</summary>
        public const string Connecter = "Connecter.IPC.Connecter";
    }

    /// <summary>
    /// One message to send on a channel.
    /// </summary>
    public class IPCMessage
    {
        /// <summary>How long a send waits for the listener to accept the connection.</summary>
        public const int ConnectTimeoutMilliseconds = 2000;

        public string ChannelID { get; set; }

        public byte Message { get; set; }

        /// <summary>
        /// Sends the message and waits for its response. Throws TimeoutException when nobody
        /// listens on the channel, and IOException when the listener closes without answering.
        /// </summary>
        public IIPCMessageResponse SendMessage()
        {
            using (var pipe = new NamedPipeClientStream(".", ChannelID, PipeDirection.InOut))
            {
                pipe.Connect(ConnectTimeoutMilliseconds);
                pipe.WriteByte(Message);
                pipe.Flush();

                var response = pipe.ReadByte();
                if (response < 0)
                {
                    throw new IOException(string.Format("No response to message {0} on channel {1}", Message, ChannelID));
                }
                return IPCMessageResponse.FromCode((byte)response);
            }
        }
    }
}
