/*
 * Receives integration messages over two local TCP channels (XML and JSON) and a directory-based
 * file system channel, parses each one and passes the result to MessageAvailable subscribers.
 * Startup and every received-message handler are queued on one task factory created with a
 * concurrency level of 1, so parsing and event raising happen one item at a time. TCP ports are
 * read from the registry, with 0 used when reading fails, and the port each channel reports after
 * starting is written back in the background. Initialize prepares the file system channel
 * separately from Start, and failures are logged and reported through ErrorOccurred.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.IPC;
using Connecter.Integration;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration
{
    class MessageListener : IDisposable
    {
        private readonly IFileSystem mFileSystem;
        private readonly IIntegrationMessageLogger mIntegrationMessageLogger;
        private readonly TaskFactory mTaskFactory;
        private TcpChannel mXmlTcpChannel;
        private TcpChannel mJsonTcpChannel;
        private readonly FileSystemChannel mFileSystemChannel;

        public event SingleValueArgsEventHandler<IntegrationMessageData> MessageAvailable;
        public event EventHandler<string> Progress;
        public event EventHandler<string> ErrorOccurred;

        public MessageListener(
            IFileSystem fileSystem,
            IIntegrationMessageLogger integrationMessageLogger,
            Connecter.IO.DirectoryPath messagesDirectory)
        {
            mFileSystem = fileSystem;
            mIntegrationMessageLogger = integrationMessageLogger;

            // Concurrency level 1 makes startup and the three receive handlers share one queue, so
            // a message handler cannot overlap startup or another message.
            mTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);

            // Only this channel is created in the constructor, so it is never null; the TCP
            // channels exist only after StartListeningForMessages reaches them.
            mFileSystemChannel = new FileSystemChannel(
                mFileSystem,
                messagesDirectory,
                OnFileSystemMessageReceivedAsync,
                OnFileSystemChannelError);
        }

        public void Initialize()
        {
            mFileSystemChannel.Initialize();
        }

        public void Start()
        {
            // The queued task is not awaited, so Start returns at once and the outcome is visible
            // only through Progress or ErrorOccurred.
            mTaskFactory.StartNew(() =>
            {
                bool started = StartListeningForMessages();
                if (started)
                {
                    ReportListeningForMessages();
                }
                else
                {
                    ReportError("Error while starting listening");
                }
            });
        }

        /// <summary>
        /// The TCP fields stay null if Start never ran or failed before creating them, hence the
        /// null checks; exceptions are logged and not rethrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (mXmlTcpChannel != null)
                {
                    mXmlTcpChannel.Dispose();
                }

                if (mJsonTcpChannel != null)
                {
                    mJsonTcpChannel.Dispose();
                }

                if (mFileSystemChannel != null)
                {
                    mFileSystemChannel.Dispose();
                }

                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while disposing");
            }
        }

        /// <summary>
        /// Channels start in a fixed order: XML, then JSON, then the file system channel. An
        /// exception at any step skips the rest, leaves channels already started running, and
        /// returns false so Start reports the error.
        /// </summary>
        private bool StartListeningForMessages()
        {
            try
            {
                // Start Xml Tcp Listener

                int xmlPort = TryGetXmlPortFromRegistry();

                mXmlTcpChannel = new TcpChannel(
                    OnXmlTcpChannelDataReceivedAsync,
                    OnXmlTcpChannelErrorAsync, xmlPort, "127.0.0.1");
                mXmlTcpChannel.Start();

                // The registry write is not awaited. It and the published event both use the Port
                // read after Start, which can differ from the requested port.
                SaveXmlPortToRegistryAsync(mXmlTcpChannel.Port);
                MessageBus.PublishEventAsync(new XmlTcpListenerStarted(mXmlTcpChannel.Port));

                // Start Json Tcp Listener

                int jsonPort = TryGetJsonPortFromRegistry();

                mJsonTcpChannel = new TcpChannel(
                    OnJsonTcpChannelDataReceivedAsync,
                    OnJsonTcpChannelErrorAsync, jsonPort, "127.0.0.1");
                mJsonTcpChannel.Start();

                SaveJsonPortToRegistryAsync(mJsonTcpChannel.Port);
                MessageBus.PublishEventAsync(new JsonTcpListenerStarted(mJsonTcpChannel.Port));

                mFileSystemChannel.Start();

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while starting listening");
                return false;
            }
        }

        /// <summary>
        /// When the registry read throws, the error is logged and 0 is returned instead of
        /// propagating, so startup continues.
        /// </summary>
        private int TryGetXmlPortFromRegistry()
        {
            int port = 0;
            try
            {
                port = WIndowsRegistryIntegrationService.GetXmlPort();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while reading xml port from registry");
            }

            return port;
        }

        private int TryGetJsonPortFromRegistry()
        {
            int port = 0;
            try
            {
                port = WIndowsRegistryIntegrationService.GetJsonPort();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while reading josn port from registry");
            }

            return port;
        }

        /// <summary>
        /// Task.Run keeps the registry write off the startup path. The exception is caught inside,
        /// so the returned task does not fault, and the error event is raised from a pool thread
        /// outside the serialized factory.
        /// </summary>
        private Task SaveXmlPortToRegistryAsync(int port)
        {
            return Task.Run(() =>
            {
                try
                {
                    WIndowsRegistryIntegrationService.SaveXmlPortToRegistry(port);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while saving xml port to registry");
                    ReportError("Writing xml tcp port to registry failed");
                }
            });
        }

        private Task SaveJsonPortToRegistryAsync(int port)
        {
            return Task.Run(() =>
            {
                try
                {
                    WIndowsRegistryIntegrationService.SaveJsonPortToRegistry(port);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while saving json port to registry");
                    ReportError("Writing json tcp port to registry failed");
                }
            });
        }

        /// <summary>
        /// Copying the delegate to a local keeps a subscriber removed between the null check and
        /// the call from causing a null reference.
        /// </summary>
        private void RaiseMessageAvailable(IntegrationMessageData messageData)
        {
            var handler = MessageAvailable;
            handler?.Invoke(this, new SingleValueEventArgs<IntegrationMessageData>(messageData));
        }

        private void ReportError(string error)
        {
            var handler = ErrorOccurred;
            handler?.Invoke(this, error);
        }

        /// <summary>
        /// Used by the channel error callbacks to put the exception message or error text into a
        /// fixed template.
        /// </summary>
        private void ReportError(string format, params object[] args)
        {
            ReportError(string.Format(format, args));
        }

        private void ReportProgress(string message)
        {
            var handler = Progress;
            handler?.Invoke(this, message);
        }

        private void ReportListeningForMessages()
        {
            ReportProgress("Listening for messages");
        }

        /// <summary>
        /// The logger reads the stream first, so Position is reset to 0 to let the parser start at
        /// the beginning; this needs a seekable stream. Invalid content raises both a progress
        /// message and an error.
        /// </summary>
        private Task OnXmlTcpChannelDataReceivedAsync(Stream stream)
        {
            return mTaskFactory.StartNew(() =>
            {
                mIntegrationMessageLogger.LogMessage(
                    stream, IntegrationMessageSerializers.XML);
                stream.Position = 0;

                ReportProgress("Reading message from xml tcp channel");

                IntegrationMessageData messageData;
                if (IntegrationMessageSerializers.XML.TryReadMessage(
                    stream, out messageData))
                {
                    ReportProgress("xml message successfully read");

                    RaiseMessageAvailable(messageData);
                }
                else
                {
                    ReportProgress("Invalid xml message");

                    ReportError("Invalid xml message");
                }
            });
        }

        /// <summary>
        /// Marked async with no await, so it runs synchronously on the caller's thread and returns
        /// a completed task; it does not go through the serialized factory.
        /// </summary>
        private async Task OnXmlTcpChannelErrorAsync(Exception ex)
        {
            ReportError("XML TCP error occurred: {0}", ex.Message);
        }

        /// <summary>
        /// Same steps as the XML handler but with the JSON serializer; the logger and the parser
        /// must use the same format for the logged text to match what was parsed.
        /// </summary>
        private Task OnJsonTcpChannelDataReceivedAsync(Stream stream)
        {
            return mTaskFactory.StartNew(() =>
            {
                mIntegrationMessageLogger.LogMessage(
                    stream, IntegrationMessageSerializers.JSON);
                stream.Position = 0;

                ReportProgress("Reading message from json tcp channel");

                IntegrationMessageData messageData;
                if (IntegrationMessageSerializers.JSON.TryReadMessage(
                    stream, out messageData))
                {
                    ReportProgress("json message successfully read");

                    RaiseMessageAvailable(messageData);
                }
                else
                {
                    ReportProgress("Invalid json message");

                    ReportError("Invalid json message");
                }
            });
        }

        private async Task OnJsonTcpChannelErrorAsync(Exception ex)
        {
            ReportError("JSON TCP error occurred: {0}", ex.Message);
        }

        /// <summary>
        /// Unlike the TCP handlers, this path does not log the message or reset the stream
        /// position, and picks the serializer from data.Format.
        /// </summary>
        private Task OnFileSystemMessageReceivedAsync(FileSystemChannelDataReceived data)
        {
            return mTaskFactory.StartNew(() =>
            {
                ReportProgress("Reading message from file system channel");

                try
                {
                    IIntegrationMessageSerializer serializer = IntegrationMessageSerializers.GetSerializer(data.Format);

                    IntegrationMessageData messageData;
                    bool valid = serializer.TryReadMessage(data.Stream, out messageData);
                    // When TryReadMessage returns false, neither progress nor an error is raised
                    // for this message.
                    if (valid)
                    {
                        ReportProgress("Message from file system channel successfully read");

                        RaiseMessageAvailable(messageData);
                    }
                }
                catch (Exception ex)
                {
                    string message = string.Format("Error while processing message from file system channel");
                    Log.Error(ex, message);

                    ReportError(message);
                }

                // Runs after success, an invalid message, or a caught exception, so the progress
                // text returns to "Listening for messages" after every file.
                ReportListeningForMessages();
            });
        }

        /// <summary>
        /// Called by the file system channel with an error string rather than an exception, so only
        /// the text is reported and nothing is logged here.
        /// </summary>
        private void OnFileSystemChannelError(string error)
        {
            ReportError("File system channel error occurred: {0}", error);
        }
    }
}
