/*
 * Listens on a TCP address and port, reads each accepted connection to its end into a memory
 * stream, and passes that stream, rewound, to the data callback. Start launches an accept loop
 * that is not awaited. Connections are handled one after another, because each request is awaited
 * before the next accept. Dispose clears the running flag and stops the listener, which ends the
 * pending accept so the loop can exit.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using System.IO;
using sybelio.Diagnostics;

namespace Connecter.IPC
{
    /// <summary>
    /// This class exposes an inter process communication channel based on tcp/ip.
    /// </summary>
    public class TcpChannel : IDisposable
    {
        public const string DefaultLocalAdress = "127.0.0.1";
        private readonly TcpListener mTcpListener;
        private readonly Func<Stream, Task> mOnDataReceivedAsync;
        private readonly Func<Exception, Task> mOnErrorAsync;
        private volatile bool mIsRunning;

        public int Port
        {
            // With port 0 the system picks a free port, so the actual port is read from the bound
            // endpoint once the listener has started.
            get { return ((IPEndPoint)mTcpListener.LocalEndpoint).Port; }
        }

        public string Address { get; private set; }

        public TcpChannel(Func<Stream, Task> onDataAsync, Func<Exception, Task> onErrorAsync, int port = 0, string address = DefaultLocalAdress)
        {
            mOnDataReceivedAsync = onDataAsync;
            mOnErrorAsync = onErrorAsync;
            Address = address;
            mTcpListener = new TcpListener(IPAddress.Parse(address), port);
        }

        public TcpChannel(Func<Stream, Task> onDataAsync, Func<Exception, Task> onErrorAsync, TcpEndpoint tcpEndpoint)
            : this(onDataAsync, onErrorAsync, tcpEndpoint.Port, tcpEndpoint.Address)
        {
        }

        public void Start()
        {
            mIsRunning = true;
            mTcpListener.Start();
            RunAsync();
        }

        public void Dispose()
        {
            mIsRunning = false;
            mTcpListener.Stop();
            GC.SuppressFinalize(this);
        }

        private async Task RunAsync()
        {
            while (mIsRunning)
            {
                // Exceptions are swallowed here, including the one raised when Dispose stops the
                // listener, so the loop ends only when mIsRunning is false.
                try
                {
                    var tcpClient = await mTcpListener.AcceptTcpClientAsync().ConfigureAwait(false);
                    await ProcessRequestAsync(tcpClient).ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
            }
        }

        private async Task ProcessRequestAsync(TcpClient client)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (client)
                    {
                        using (NetworkStream stream = client.GetStream())
                        {
                            // CopyToAsync reads until the client closes its side, so a sender must
                            // shut down its connection before the message is delivered.
                            await stream.CopyToAsync(ms).ConfigureAwait(false);
                        }
                    }
                    // Rewinds so the callback reads from the start of the copied data.
                    ms.Position = 0;
                    await mOnDataReceivedAsync(ms).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                mOnErrorAsync(ex);
            }
        }
    }

    /// <summary>
    ///  This class defines a tcp endpoint with a host/address (Address) and port (Port) properties
    /// </summary>
    public class TcpEndpoint
    {
        public string Address { get; private set; }
        public int Port { get; private set; }

        public TcpEndpoint(string address, int port)
        {
            Address = address;
            Port = port;
        }
    }
}
