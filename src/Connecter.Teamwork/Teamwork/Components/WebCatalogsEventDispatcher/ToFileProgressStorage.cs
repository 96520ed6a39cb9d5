/*
 * Keeps web-catalog sync progress in one JSON file, Progress.json, inside the desktop working
 * folder. The constructor only makes sure that folder exists. GetAsync opens the file, creating it
 * if needed, and deserializes its text. SaveAsync empties the file and writes the new state as
 * indented JSON.
 */
using System.IO;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.IO;
using Newtonsoft.Json;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    class ToFileProgressStorage : IProgressStorage
    {
        readonly IFileSystem mFileSystem;
        readonly FilePath mFilePath;

        public ToFileProgressStorage(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
            mFilePath = StringUtil.ToDirectoryPath (System.Environment.GetFolderPath (System.Environment.SpecialFolder.DesktopDirectory)).GetChildDirectoryPath("WebCatalogsWorkingDir").GetFilePath("Progress.json");
            mFileSystem.CreateDirectoryIfNotExists(mFilePath.DirectoryPath);
        }

        public async Task<WebCatalogSyncProgress> GetAsync()
        {
            // OpenOrCreate means that reading before any save creates the file instead of failing
            // on a missing path.
            using (var fileStream = mFileSystem.OpenFileStream(mFilePath.FullPath, FileMode.OpenOrCreate))
            {
                // Seeking to the start means the whole file is read, whatever the position of the
                // stream returned by the file system.
                fileStream.Seek(0, SeekOrigin.Begin);
                using (var streamReader = new StreamReader(fileStream))
                {
                    string progressJson = await streamReader.ReadToEndAsync().ConfigureAwait(false);

                    if (progressJson == null)
                    {
                        return null;
                    }

                    return JsonConvert.DeserializeObject<WebCatalogSyncProgress>(progressJson,
                        new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.None
                        });
                }
            }
        }

        public async Task SaveAsync(WebCatalogSyncProgress state)
        {
            // FileMode.Truncate opens an existing file and cuts it to zero length. The file
            // therefore has to exist already, as GetAsync's OpenOrCreate arranges.
            using (var fileStream = mFileSystem.OpenFileStream(mFilePath.FullPath, FileMode.Truncate))
            {
                // After truncation the length is zero, so seeking to the end leaves the write
                // position at offset zero.
                fileStream.Seek(0, SeekOrigin.End);
                using (var streamWriter = new StreamWriter(fileStream))
                {
                    // TypeNameHandling.All writes the .NET type name of each object into the JSON
                    // alongside its data.
                    await streamWriter.WriteLineAsync(JsonConvert.SerializeObject(state, Formatting.Indented,
                        new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.All
                        })).ConfigureAwait( false );
                }
            }
        }
    }
}
