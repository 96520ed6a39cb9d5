using System;
using System.Threading.Tasks;
using System.IO;
using System.Threading;

namespace Connecter.IO
{
    /// <summary>
    /// File access that takes into account content that is not yet stored locally.
    /// </summary>
    public interface IFileContentService
    {
        /// <summary>
        /// False means that reading the file could first need its content to be fetched.
        /// </summary>
        Boolean IsContentAvailableOnDisk(FilePath filePath);

        Task<Boolean> IsContentAvailableOnDiskAsync(FilePath filePath, CancellationToken cancellation);
        
        Task<Stream> OpenFileStreamForReadingAsync(FilePath filePath, CancellationToken cancellation);

        Task WriteDataToFileAsync(FilePath filePath, Byte[] data);
    }
}
