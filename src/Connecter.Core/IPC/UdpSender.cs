/*
 * Sends one UDP datagram, holding either UTF-8 text or raw bytes, to a given endpoint. Each call
 * creates a fresh client and disposes it after the send completes.
 */
namespace Connecter.IPC
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    public class UdpSender
    {
        public async Task SendAsync(IPEndPoint endPoint, string data)
        {
            using (var udpClient = new UdpClient())
            {
                // Allows this socket to share a local address with other sockets.
                udpClient.ExclusiveAddressUse = false;
                udpClient.Client.SetSocketOption
                (
                    SocketOptionLevel.Socket,
                    SocketOptionName.ReuseAddress,
                    true
                );

                // Connecting a UDP socket sends nothing; it only fixes the default destination
                // used by the address-less send below.
                udpClient.Client.Connect(endPoint);

                byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes(data);
                // The whole payload goes out as a single datagram, and the result is the number of
                // bytes sent.
                int resultSize = await udpClient.SendAsync(sendBytes, sendBytes.Length).ConfigureAwait(false);
            }
        }

        public async Task SendAsync(IPEndPoint endPoint, byte[] data)
        {
            using (var udpClient = new UdpClient())
            {
                udpClient.ExclusiveAddressUse = false;
                udpClient.Client.SetSocketOption
                (
                    SocketOptionLevel.Socket,
                    SocketOptionName.ReuseAddress,
                    true
                );

                udpClient.Client.Connect(endPoint);

                int resultSize = await udpClient.SendAsync(data, data.Length).ConfigureAwait(false);
            }
        }
    }

}
