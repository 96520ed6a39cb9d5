/*
 * Stands in for a web catalogs API by appending events as JSON to a file under a
 * WebCatalogsWorkingDir folder on the desktop. The constructor fixes the file path and deletes any
 * earlier file, so each instance starts a fresh log. SendEventAsync wraps its single event in an
 * array and passes it to SendEventsAsync, which does the writing. Catalog lookups return fixed
 * details built from the workspace GUID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class ToFileWebCatalogsEventsApi : IWebCatalogsApi
    {
        private readonly IFileSystem mFileSystem;
        private readonly FilePath mEventsFilePath;

        /// <summary>
        /// Writes event property names in camel case.
        /// </summary>
        private readonly JsonSerializerSettings mSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public ToFileWebCatalogsEventsApi(IFileSystem fileSystem)
        {
            Debug.Assert(fileSystem != null);

            this.mFileSystem = fileSystem;
            mEventsFilePath = StringUtil.ToDirectoryPath(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory))
                .GetChildDirectoryPath("WebCatalogsWorkingDir")
                .GetFilePath("Events.json");
            // An existing file implies its folder exists, so only deletion is needed; otherwise
            // the folder is created so later opens can succeed.
            if (mFileSystem.FileExists(mEventsFilePath))
            {
                mFileSystem.DeleteFile(mEventsFilePath, false);
            }
            else
            {
                mFileSystem.CreateDirectoryIfNotExists(mEventsFilePath.DirectoryPath);
            }
        }

        public Task<WebCatalogDetails> GetWebCatalogDetailsForWorkspaceAsync(Guid workspaceGuid)
        {
            // The workspace GUID string becomes the catalog id; nothing is looked up.
            WebCatalogDetails webCatalog = new WebCatalogDetails(workspaceGuid.ToString(), "Test Catalog");
            return Task.FromResult(webCatalog);
        }

        public Task SendEventAsync(Guid webCatalogGuid, IIntegrationEvent evnt)
        {
            return SendEventsAsync(webCatalogGuid, new IIntegrationEvent[] { evnt });
        }

        public async Task SendEventsAsync(Guid webCatalogGuid, IReadOnlyList<IIntegrationEvent> events)
        {
            using (Stream output = mFileSystem.OpenFileStream(mEventsFilePath.FullPath, FileMode.OpenOrCreate))
            {
                // OpenOrCreate keeps existing content, so seeking to the end appends events after
                // those from earlier calls.
                output.Seek(0, SeekOrigin.End);
                using (StreamWriter writer = new StreamWriter(output))
                {
                    foreach (IIntegrationEvent evnt in events)
                    {
                        // Each indented event is followed by a line break, so the file holds
                        // consecutive JSON objects rather than one JSON array.
                        await writer.WriteLineAsync(
                            JSONSerializer.Instance.SerializeToString(evnt, Formatting.Indented, mSerializerSettings))
                            .ConfigureAwait(false);
                    }
                }
            }
        }
    }
}
