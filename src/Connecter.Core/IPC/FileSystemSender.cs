using Connecter.IO;
using sybelio.IO;
using System;
using System.Threading.Tasks;

namespace Connecter.IPC
{
    /// <summary>
    /// This class sends a message by writing it to an endpoint's file system channel.
    /// </summary>
    public class FileSystemSender
    {
        private readonly IFileSystem mFileSystem;

        public FileSystemEndpoint Endpoint { get; private set; }

        public FileSystemSender(IFileSystem fileSystem, FileSystemEndpoint endpoint)
        {
            mFileSystem = fileSystem;
            Endpoint = endpoint;
        }

        /// <summary>
        /// Writes straight into the endpoint folder; if the target watches it, the file can be seen
        /// while still being written, which the reader side tolerates by retrying on locked files.
        /// </summary>
        public async Task SendAsync(byte[] messageData, FileName fileName)
        {
            // The file name must carry an extension the receiver lists in its formats, or the
            // receiver ignores the file.
            var filePath = Endpoint.DirectoryPath.GetFilePath(fileName);
            await mFileSystem.WriteDataToFileAsync(filePath, messageData).ConfigureAwait(false);
        }
    }
}
