// Stand-in for Dropbox.Api.Files: the file routes the callers in 017 use (list folder, metadata,
// upload in one request or in an upload session, download, copy, delete), their arguments, results
// and errors, mapped to the API's JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api.Files
{
    public sealed class FilesUserRoutes
    {
        private readonly DropboxTransport mTransport;

        internal FilesUserRoutes(DropboxTransport transport)
        {
            mTransport = transport;
        }

        /// <summary>
        /// The entries of a folder (one page, as the server returns it).
        /// </summary>
        public async Task<ListFolderResult> ListFolderAsync(ListFolderArg listFolderArg)
        {
            var result = await mTransport.RpcAsync<ListFolderError>("files/list_folder", listFolderArg.ToJson()).ConfigureAwait(false);
            return new ListFolderResult(result["entries"].Select(Metadata.Read).ToList());
        }

        public async Task<Metadata> GetMetadataAsync(string path)
        {
            var result = await mTransport.RpcAsync<GetMetadataError>("files/get_metadata", new JObject { ["path"] = path }).ConfigureAwait(false);
            return Metadata.Read(result);
        }

        /// <summary>
        /// Uploads the body as the file at path in one request (the API takes up to 150 MB so).
        /// </summary>
        public async Task<FileMetadata> UploadAsync(
            string path,
            WriteMode mode = null,
            bool autorename = false,
            DateTime? clientModified = null,
            bool mute = false,
            IEnumerable<object> propertyGroups = null,
            Stream body = null)
        {
            var arg = new CommitInfo(path, mode, autorename, clientModified, mute, propertyGroups).ToJson();
            var result = await mTransport.UploadAsync<UploadError>("files/upload", arg, body).ConfigureAwait(false);
            return (FileMetadata)Metadata.Read(result, "file");
        }

        /// <summary>
        /// Starts an upload session with the body as its first bytes.
        /// </summary>
        public async Task<UploadSessionStartResult> UploadSessionStartAsync(bool close = false, Stream body = null)
        {
            var result = await mTransport.UploadAsync<UploadSessionStartError>("files/upload_session/start", new JObject { ["close"] = close }, body).ConfigureAwait(false);
            return new UploadSessionStartResult((string)result["session_id"]);
        }

        /// <summary>
        /// Appends the body to the session at the cursor's offset.
        /// </summary>
        public Task UploadSessionAppendV2Async(UploadSessionCursor cursor, bool close = false, Stream body = null)
        {
            var arg = new JObject { ["cursor"] = cursor.ToJson(), ["close"] = close };
            return mTransport.UploadAsync<UploadSessionLookupError>("files/upload_session/append_v2", arg, body);
        }

        /// <summary>
        /// Appends the body as the last bytes of the session and commits it as a file.
        /// </summary>
        public async Task<FileMetadata> UploadSessionFinishAsync(UploadSessionCursor cursor, CommitInfo commit, Stream body = null)
        {
            var arg = new JObject { ["cursor"] = cursor.ToJson(), ["commit"] = commit.ToJson() };
            var result = await mTransport.UploadAsync<UploadSessionFinishError>("files/upload_session/finish", arg, body).ConfigureAwait(false);
            return (FileMetadata)Metadata.Read(result, "file");
        }

        /// <summary>
        /// Starts downloading the file; its content is read from the response.
        /// </summary>
        public async Task<IDownloadResponse<FileMetadata>> DownloadAsync(string path)
        {
            var response = await mTransport.DownloadAsync<DownloadError>("files/download", new JObject { ["path"] = path }).ConfigureAwait(false);
            return new DownloadResponse(response);
        }

        public async Task<Metadata> CopyV2Async(string fromPath, string toPath, bool allowSharedFolder = false, bool autorename = false, bool allowOwnershipTransfer = false)
        {
            var arg = new JObject
            {
                ["from_path"] = fromPath,
                ["to_path"] = toPath,
                ["allow_shared_folder"] = allowSharedFolder,
                ["autorename"] = autorename,
                ["allow_ownership_transfer"] = allowOwnershipTransfer,
            };
            var result = await mTransport.RpcAsync<RelocationError>("files/copy_v2", arg).ConfigureAwait(false);
            return Metadata.Read(result["metadata"]);
        }

        /// <summary>
        /// Deletes the file or the folder with everything in it.
        /// </summary>
        public async Task<Metadata> DeleteV2Async(DeleteArg deleteArg)
        {
            var result = await mTransport.RpcAsync<DeleteError>("files/delete_v2", new JObject { ["path"] = deleteArg.Path }).ConfigureAwait(false);
            return Metadata.Read(result["metadata"]);
        }
    }

    #region Arguments

    public sealed class ListFolderArg
    {
        public ListFolderArg(string path, bool recursive = false, bool includeMediaInfo = false, bool includeDeleted = false,
            bool includeHasExplicitSharedMembers = false, bool includeMountedFolders = true)
        {
            mJson = new JObject
            {
                ["path"] = path,
                ["recursive"] = recursive,
                ["include_media_info"] = includeMediaInfo,
                ["include_deleted"] = includeDeleted,
                ["include_has_explicit_shared_members"] = includeHasExplicitSharedMembers,
                ["include_mounted_folders"] = includeMountedFolders,
            };
        }

        private readonly JObject mJson;

        internal JObject ToJson()
        {
            return (JObject)mJson.DeepClone();
        }
    }

    public sealed class DeleteArg
    {
        public DeleteArg(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }

    /// <summary>
    /// What to do when a file exists at the upload path.
    /// </summary>
    public class WriteMode
    {
        private readonly string mTag;

        private WriteMode(string tag)
        {
            mTag = tag;
        }

        /// <summary>
        /// Replace the existing file.
        /// </summary>
        public sealed class Overwrite
        {
            public static readonly WriteMode Instance = new WriteMode("overwrite");
        }

        internal JObject ToJson()
        {
            return new JObject { [".tag"] = mTag };
        }
    }

    /// <summary>
    /// Where and how an uploaded file is saved.
    /// </summary>
    public sealed class CommitInfo
    {
        public CommitInfo(string path, WriteMode mode = null, bool autorename = false, DateTime? clientModified = null, bool mute = false,
            IEnumerable<object> propertyGroups = null)
        {
            if (propertyGroups != null && propertyGroups.Any())
                throw new NotSupportedException("File property groups are not supported by this client.");

            mJson = new JObject
            {
                ["path"] = path,
                ["mode"] = (mode ?? WriteMode.Overwrite.Instance).ToJson(),
                ["autorename"] = autorename,
                ["mute"] = mute,
            };
            if (clientModified != null)
                mJson["client_modified"] = clientModified.Value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        private readonly JObject mJson;

        internal JObject ToJson()
        {
            return (JObject)mJson.DeepClone();
        }
    }

    /// <summary>
    /// A session and the number of bytes it has received so far.
    /// </summary>
    public sealed class UploadSessionCursor
    {
        public UploadSessionCursor(string sessionId, ulong offset)
        {
            mSessionId = sessionId;
            mOffset = offset;
        }

        private readonly string mSessionId;
        private readonly ulong mOffset;

        internal JObject ToJson()
        {
            return new JObject { ["session_id"] = mSessionId, ["offset"] = mOffset };
        }
    }

    #endregion

    #region Results

    /// <summary>
    /// A file, folder or deleted entry.
    /// </summary>
    public class Metadata
    {
        internal Metadata(JToken json)
        {
            PathDisplay = (string)json["path_display"];
        }

        public string PathDisplay { get; }

        public bool IsFile => this is FileMetadata;
        public FileMetadata AsFile => this as FileMetadata;
        public bool IsFolder => this is FolderMetadata;
        public bool IsDeleted => this is DeletedMetadata;

        internal static Metadata Read(JToken json)
        {
            return Read(json, (string)json[".tag"]);
        }

        /// <summary>
        /// Routes that answer with one kind only leave ".tag" out.
        /// </summary>
        internal static Metadata Read(JToken json, string tag)
        {
            switch (tag)
            {
                case "file": return new FileMetadata(json);
                case "folder": return new FolderMetadata(json);
                case "deleted": return new DeletedMetadata(json);
                default: return new Metadata(json);
            }
        }
    }

    public sealed class FileMetadata : Metadata
    {
        internal FileMetadata(JToken json)
            : base(json)
        {
            Size = (ulong)json["size"];
            ServerModified = ReadTime(json["server_modified"]);
        }

        public ulong Size { get; }
        public DateTime ServerModified { get; }

        private static DateTime ReadTime(JToken value)
        {
            if (value == null || value.Type == JTokenType.Null)
                return DateTime.MinValue;
            if (value.Type == JTokenType.Date)
                return ((DateTime)value).ToUniversalTime();
            return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }

    public sealed class FolderMetadata : Metadata
    {
        internal FolderMetadata(JToken json)
            : base(json)
        {
        }
    }

    public sealed class DeletedMetadata : Metadata
    {
        internal DeletedMetadata(JToken json)
            : base(json)
        {
        }
    }

    public sealed class ListFolderResult
    {
        internal ListFolderResult(IList<Metadata> entries)
        {
            Entries = entries;
        }

        public IList<Metadata> Entries { get; }
    }

    public sealed class UploadSessionStartResult
    {
        internal UploadSessionStartResult(string sessionId)
        {
            SessionId = sessionId;
        }

        public string SessionId { get; }
    }

    /// <summary>
    /// A download in progress: the file's content is read from it.
    /// </summary>
    public interface IDownloadResponse<out TResponse> : IDisposable
    {
        Task<Stream> GetContentAsStreamAsync();
    }

    internal sealed class DownloadResponse : IDownloadResponse<FileMetadata>
    {
        private readonly HttpResponseMessage mResponse;

        public DownloadResponse(HttpResponseMessage response)
        {
            mResponse = response;
        }

        public Task<Stream> GetContentAsStreamAsync()
        {
            return mResponse.Content.ReadAsStreamAsync();
        }

        public void Dispose()
        {
            mResponse.Dispose();
        }
    }

    #endregion

    #region Errors

    /// <summary>
    /// Why a path could not be looked up.
    /// </summary>
    public sealed class LookupError : Union
    {
        public bool IsNotFound => Is("not_found");
    }

    public sealed class GetMetadataError : Union
    {
        public bool IsPath => Is("path");

        public Path AsPath => IsPath ? new Path(Read<LookupError>(Value("path"))) : null;

        public sealed class Path
        {
            internal Path(LookupError value)
            {
                Value = value;
            }

            public LookupError Value { get; }
        }
    }

    public sealed class DownloadError : Union
    {
        public bool IsPath => Is("path");
    }

    public sealed class DeleteError : Union
    {
        public PathLookup AsPathLookup => Is("path_lookup") ? new PathLookup(Read<LookupError>(Value("path_lookup"))) : null;

        public sealed class PathLookup
        {
            internal PathLookup(LookupError value)
            {
                Value = value;
            }

            public LookupError Value { get; }
        }
    }

    public sealed class UploadError : Union
    {
    }

    public sealed class ListFolderError : Union
    {
    }

    public sealed class RelocationError : Union
    {
    }

    public sealed class UploadSessionStartError : Union
    {
    }

    public sealed class UploadSessionLookupError : Union
    {
    }

    public sealed class UploadSessionFinishError : Union
    {
    }

    #endregion
}
