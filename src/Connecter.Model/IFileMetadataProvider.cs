/*
 * Contract for asking whether metadata can be read for an extension and for reading it from a
 * path, with a result that can report unavailable content.
 */
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Connecter.IO;

using sybelio.IO;
using sybelio.Diagnostics;


namespace Connecter.Model
{
    public interface IFileMetadataProvider
    {
        bool CanGetMetadata(FileExtension extension);
        Task<GetFileMetadataResult> GetMetadataAsync(FilePath filePath, CancellationToken cancellation);       
    }
}
