/*
 * Keeps a local library of preview studios and render templates under a root folder. Studios live
 * in Studios/<guid>, each with a <guid>.json manifest plus Content and Previews subfolders, and
 * templates are Templates/<guid>.json files. Packages are zip archives unpacked into Studios, and
 * reads deserialize the manifests and fill in full file paths. StudiosLibraryRootDirectoryPath
 * must be set before any other call, because every path is recomputed from it on each access.
 * Studios or templates that cannot be read are logged and skipped, not thrown.
 */
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class StudiosInFileSystemService
    {
        private const string ContentFolderName = "Content";
        private const string PreviewFolderName = "Previews";
        private const string TemplatesFolderName = "Templates";
        private const string StudiosFolderName = "Studios";

        private readonly IFileSystem mFileSystem;

        private DirectoryPath StudiosDirectoryPath => StudiosLibraryRootDirectoryPath.GetChildDirectoryPath(StudiosFolderName);
        private DirectoryPath TemplatesDirectoryPath => StudiosLibraryRootDirectoryPath.GetChildDirectoryPath(TemplatesFolderName);

        /// <summary>
        /// Starts as DirectoryPath.Empty, so callers must assign the real root before using any
        /// path-based member.
        /// </summary>
        public DirectoryPath StudiosLibraryRootDirectoryPath { get; set; }

        public StudiosInFileSystemService(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;

            StudiosLibraryRootDirectoryPath = DirectoryPath.Empty;
        }

        /// <summary>
        /// Move the studios which are in root folder as is to studios subfolder.
        /// This was previous implementation where studios were not kept in studio specific directories, newer update does this.
        /// </summary>
        internal void MoveStudiosInRootFolderToStudiosSubfolder()
        {
            // Creates the destination parent first so each move below has an existing target
            // folder.
            mFileSystem.CreateDirectoryIfNotExists(StudiosDirectoryPath);

            // Only top-level folders that load as studios are moved, which requires
            // <name>/<name>.json to exist and parse. Each one keeps its name under Studios and
            // replaces any folder already there.
            mFileSystem.SafelyEnumerateSubdirectories(StudiosLibraryRootDirectoryPath, SearchOption.TopDirectoryOnly, delegate (DirectoryPath directoryPath)
            {
                var studio = TryGetStudioFromDirectory(directoryPath);

                if (studio != null)
                {
                    mFileSystem.MoveDirectory(directoryPath, StudiosDirectoryPath.GetChildDirectoryPath(directoryPath.Name), overwriteIfExists: true);
                }
            });
        }

        public IEnumerable<PreviewRenderingStudio> GetStudios(CancellationToken cancellation)
        {
            var result = new List<PreviewRenderingStudio>();
            mFileSystem.SafelyEnumerateSubdirectories(StudiosDirectoryPath, SearchOption.TopDirectoryOnly, delegate (DirectoryPath directoryPath)
            {
                // Checked before each folder is read, so a cancelled scan stops between studios.
                cancellation.ThrowIfCancellationRequested();
                var studio = TryGetStudioFromDirectory(directoryPath);
                if (studio != null)
                {
                    result.Add(studio);
                }
            });
            return result;
        }

        public IEnumerable<RenderWithStudioTemplate> GetTemplates(CancellationToken cancellation)
        {
            var result = new List<RenderWithStudioTemplate>();
            // A missing Templates folder yields an empty list instead of an enumeration over a
            // nonexistent path.
            if (mFileSystem.DirectoryExists(TemplatesDirectoryPath))
            {
                mFileSystem.SafelyEnumerateFilePaths(TemplatesDirectoryPath, FilesFilter.FromString("*.json"), SearchOption.TopDirectoryOnly, delegate (FilePath filePath)
                {
                    cancellation.ThrowIfCancellationRequested();
                    var template = TryGetTempalteFromFile(filePath);
                    if (template != null)
                    {
                        result.Add(template);
                    }
                    return EnumerationAction.Continue;
                });
            }
            return result;
        }

        /// <summary>
        /// Returns null when the folder or its manifest is missing or unreadable. The lookup works
        /// because the folder name is the Guid string, which TryGetStudioFromDirectory reuses as
        /// the manifest file name.
        /// </summary>
        public PreviewRenderingStudio GetStudioByGuid(Guid studioGuid)
        {
            DirectoryPath studioDirectoryPath = GetStudioDirectoryPath(studioGuid);
            return TryGetStudioFromDirectory(studioDirectoryPath);
        }

        public async Task AddStudioFromPackageAsync(Guid studioGuid, FileName studioFileName, FilePath packageFilePath, bool isUserAdded)
        {
            // The returned studio file path is discarded here.
            byte[] studioPackageData = await mFileSystem.ReadFileBytesAsync(packageFilePath).ConfigureAwait(false);
            AddStudioFromPackage(studioGuid, studioFileName, studioPackageData, isUserAdded);
        }

        /// <summary>
        /// The archive is extracted into Studios itself, not into a per-Guid folder, so it must
        /// carry its own top-level &lt;guid&gt; folder for the manifest and the returned path to
        /// resolve. For example, a studio Guid g with file name s.x returns Studios/g/Content/s.x.
        /// </summary>
        public FilePath AddStudioFromPackage(Guid studioGuid, FileName studioFileName, byte[] studioPackageData, bool isUserAdded)
        {
            studioPackageData.ReadAsArchive(delegate (System.IO.Compression.ZipArchive zipArchive)
            {
                zipArchive.ExtractToDirectory(mFileSystem, StudiosDirectoryPath, overwriteExistingFiles: true);
            });

            // The flag is written after extraction because the manifest it edits comes from the
            // archive, and extraction would otherwise overwrite it.
            if (isUserAdded)
            {
                var studioManifestPath = GetStudioManifestFilePath(studioGuid);
                AddUserAddedFlag(studioManifestPath);
            }

            return StudiosDirectoryPath.GetFilePath(studioGuid.ToString(), ContentFolderName, studioFileName.ToString());
        }

        /// <summary>
        /// Writing to a path keyed by the template Guid makes this an add for a new Guid and an
        /// overwrite for an existing one.
        /// </summary>
        public void AddOrUpdateTemplate(RenderWithStudioTemplate template)
        {
            EnsureTemplatesDirectoryExits();
            byte[] json = JSONSerializer.Instance.SerializeToBytes(template);
            FilePath fileWhereTemplateIsEdited = GetTemplateFilePath(template.Guid);
            mFileSystem.WriteDataToFile(fileWhereTemplateIsEdited, json);
        }

        public void RemoveTemplate(IRenderWithStudioTemplate template)
        {
            FilePath templateFilePath = GetTemplateFilePath(template.Guid);
            mFileSystem.DeleteFile(templateFilePath);
        }

        /// <summary>
        /// Returns true when the studio folder existed and was deleted, and false when nothing was
        /// there.
        /// </summary>
        public bool DeleteStudio(IPreviewRenderingStudio studio)
        {
            DirectoryPath studioDirectory = GetStudioDirectoryPath(studio.Guid);
            if (mFileSystem.DirectoryExists(studioDirectory))
            {
                mFileSystem.DeleteDirectory(studioDirectory);
                return true;
            }
            return false;
        }

        #region Generate paths

        private FilePath GetTemplateFilePath(Guid templateGuid)
        {
            return TemplatesDirectoryPath.GetFilePath(templateGuid.ToString(), FileExtensions.JSON);
        }

        public FilePath GetStudioManifestFilePath(Guid studioGuid)
        {
            // Yields Studios/<guid>/<guid>.json, the same name TryGetStudioFromDirectory builds
            // from the folder name.
            return GetStudioDirectoryPath(studioGuid).GetFilePath(studioGuid.ToString(), FileExtensions.JSON);
        }

        public DirectoryPath GetStudioDirectoryPath(Guid studioGuid)
        {
            return StudiosDirectoryPath.GetChildDirectoryPath(studioGuid.ToString());
        }

        public DirectoryPath GetStudioContentDirectoryPath(Guid studioGuid)
        {
            return GetStudioDirectoryPath(studioGuid).GetChildDirectoryPath(ContentFolderName);
        }

        public DirectoryPath GetStudioPreviewsDirectoryPath(Guid studioGuid)
        {
            return GetStudioDirectoryPath(studioGuid).GetChildDirectoryPath(PreviewFolderName);
        }
        #endregion

        #region Parsing objects from file

        private RenderWithStudioTemplate TryGetTempalteFromFile(FilePath filePath)
        {
            RenderWithStudioTemplate template = null;

            try
            {
                // Any read or parse error is logged and produces null, which GetTemplates skips.
                string json = mFileSystem.ReadTextFromFile(filePath);
                template = JSONSerializer.Instance.DeserializeFromString<RenderWithStudioTemplate>(json);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading template");
            }
            return template;
        }

        private PreviewRenderingStudio TryGetStudioFromDirectory(DirectoryPath studioDirectoryPath)
        {
            PreviewRenderingStudio studio = null;
            try
            {
                // The manifest is named after its folder, so folder "abc" is read from
                // abc/abc.json. A missing manifest returns null without logging.
                FilePath studioDescriptionPath = studioDirectoryPath.GetFilePath(studioDirectoryPath.Name.ToString(), FileExtensions.JSON);
                if (mFileSystem.FileExists(studioDescriptionPath))
                {
                    string json = mFileSystem.ReadTextFromFile(studioDescriptionPath);
                    studio = JSONSerializer.Instance.DeserializeFromString<PreviewRenderingStudio>(json);
                    // Relative file names from the manifest are turned into full paths under the
                    // Content and Previews subfolders.
                    studio.StudioFilePath = studioDirectoryPath.GetFilePath(ContentFolderName, studio.StudioFileName.Value);
                    studio.PreviewFilePath = studioDirectoryPath.GetFilePath(PreviewFolderName, studio.PreviewFileName.Value);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading studio");
            }
            return studio;
        }

        private void AddUserAddedFlag(FilePath studioDescriptionFilePath)
        {
            var studioDescriptionManifestString = mFileSystem.ReadTextFromFile(studioDescriptionFilePath);
            // The manifest is read as the flagged manifest type so the flag can be set and written
            // back with the other manifest fields, indented.
            var webLibraryStudioManifest = JSONSerializer.Instance.DeserializeFromString<PreviewStudioManifestWithUserAddedFlag>(studioDescriptionManifestString);
            webLibraryStudioManifest.IsUserAdded = true;
            string jsonAsString = JSONSerializer.Instance.SerializeToString(webLibraryStudioManifest, Formatting.Indented);
            mFileSystem.WriteDataToFile(studioDescriptionFilePath, jsonAsString);
        }

        private void EnsureTemplatesDirectoryExits()
        {
            mFileSystem.CreateDirectoryIfNotExists(TemplatesDirectoryPath);
        }
        #endregion
    }
}
