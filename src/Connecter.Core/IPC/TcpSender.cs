/*
 * Sends text or bytes to a fixed TCP address and port, opening a new connection for each send and
 * closing it once the data is written. The string overloads encode the text (UTF-8 by default) and
 * pass the bytes on to the byte overload. That overload runs the blocking connect and write on a
 * thread-pool task. Address and port are set only by the constructors.
 */
namespace Connecter.IPC
{
    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    public class TcpSender
    {
        public const string DefaultLocalAdress = "127.0.0.1";

        /// <summary>
        /// Targets the loopback address, so only a listener on this machine can receive.
        /// </summary>
        public static TcpSender Create(int port)
            => new TcpSender(TcpSender.DefaultLocalAdress, port);

        public string Address { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// Copies the endpoint's address and port, so later changes to the endpoint do not affect
        /// this sender.
        /// </summary>
        public TcpSender(TcpEndpoint tcpEndpoint)
            : this(tcpEndpoint.Address, tcpEndpoint.Port)
        { }

        public TcpSender(string address, int port)
        {
            this.Address = address;
            this.Port    = port;
        }

        /// <summary>
        /// General method for sending string data.
        /// </summary>
        public Task SendAsync(string data, TimeSpan timeout)
        {
            return this.SendAsync(data, System.Text.Encoding.UTF8, timeout);
        }

        public Task SendAsync(string data, System.Text.Encoding encoding, TimeSpan timeout)
        {
            // Encoding runs inside the task, so encoding errors surface through the returned task
            // rather than being thrown by the call.
            return Task.Run
            (
                async () =>
                {
                    byte[] bytes = encoding.GetBytes(data);
                    await this.SendAsync(bytes, timeout);
                }
            );
        }

        /// <summary>
        /// General method for sending binary data.
        /// </summary>
        public Task SendAsync(byte[] data, TimeSpan timeout)
        {
            return Task.Run
            (
                () =>
                {
                    using (MemoryStream dataReader = new MemoryStream(data))
                    {
                        // This constructor resolves the host and connects synchronously, and the
                        // timeout below does not cover connecting.
                        using (var tcpClient = new TcpClient(this.Address, this.Port))
                        {
                            // Converts the timeout to whole milliseconds, so 2.5 seconds gives
                            // 2500; a value of zero leaves sends unlimited.
                            tcpClient.SendTimeout = (int) timeout.TotalMilliseconds;

                            using (var networkStream = tcpClient.GetStream())
                            {
                                // Writes the whole buffer before the stream and client are
                                // disposed, which closes the connection.
                                dataReader.CopyTo(networkStream);
                            }
                        }
                    }
                }
            );
        }
    }
}
