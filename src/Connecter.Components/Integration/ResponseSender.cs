/*
 * Sends the response to an integration message back to the endpoint named in the message metadata.
 * The response is wrapped with its runtime type name and the request's Guid. It is serialized with
 * the request's own serializer, using UTF-8 when no encoding is passed. It then goes out over TCP
 * with a 30-second timeout, or is written as a file named from the Guid and message format. Any
 * exception is logged, not rethrown, so callers never see a send failure.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Connecter.Integration;
using Connecter.IO;
using Connecter.IPC;
using sybelio.IO;

namespace Connecter.Components.Integration
{
    internal class ResponseSender
    {
        const int TcpResponseTimeoutInSeconds = 30;

        readonly IFileSystem mFileSystem;

        public ResponseSender(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        public async Task SendResponseAsync(IntegrationMessageData integrationMessageData, IMessageResponse response, System.Text.Encoding encoding)
        {
            try
            {
                IntegrationEndpoint responseEndpoint = integrationMessageData.Metadata.ResponseEndpoint;
                // Without a response endpoint, nothing is serialized or sent.
                if(responseEndpoint == null)
                    return;

                ResponseIntegrationMessage responseMessage = new ResponseIntegrationMessage(response.GetType().Name, integrationMessageData.Metadata.Guid, response);
                var bytes = integrationMessageData.Serializer.Serialize(responseMessage, GetEncodingToUse(encoding));

                // An endpoint that is neither TCP nor file system is passed over without a send or
                // a log entry.
                if(responseEndpoint.IsTCPEndpoint)
                    await SendTcpResponseAsync(responseEndpoint, bytes).ConfigureAwait(false);

                else if (responseEndpoint.IsFileSystemEndpoint)
                    await SendFileSystemResponseAsync(responseEndpoint, integrationMessageData, bytes).ConfigureAwait(false);
            }
            catch(Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while sending response");
            }
        }

        private System.Text.Encoding GetEncodingToUse(System.Text.Encoding passedInEncoding)
        {
            return passedInEncoding == null ? System.Text.Encoding.UTF8 : passedInEncoding;
        }

        private async Task SendTcpResponseAsync(IntegrationEndpoint responseEndpoint, byte[] messageData)
        {
            TcpEndpoint ep;
            // If no TCP endpoint can be extracted, the method returns without sending or logging.
            if(responseEndpoint.TryGetTcpEndpoint(out ep))
            {
                TcpSender sender = new TcpSender(ep);
                await sender.SendAsync(messageData, TimeSpan.FromSeconds(TcpResponseTimeoutInSeconds)).ConfigureAwait(false);
            }
        }

        private async Task SendFileSystemResponseAsync(IntegrationEndpoint endpoint, IntegrationMessageData integrationMessageData, byte[] messageData)
        {
            FileSystemEndpoint fsEndpoint;
            if (endpoint.TryGetFileSystemEndpoint(out fsEndpoint))
            {
                FileSystemSender sender = new FileSystemSender(mFileSystem, fsEndpoint);
                await sender.SendAsync(messageData, CreateResponseFileName(integrationMessageData)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The name comes from the request's Guid and serializer format, which ties the response
        /// file to its request.
        /// </summary>
        private static FileName CreateResponseFileName(IntegrationMessageData integrationMessageData)
        {
            return ResponsePolicy.GetResponseFileNameForFileSystemEndpoint(integrationMessageData.Metadata.Guid, integrationMessageData.Serializer.MessageFormat);
        }
    }
}
