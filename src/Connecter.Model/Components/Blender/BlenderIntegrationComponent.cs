/*
 * Lets .blend files be dragged out of the repository view as a single marker file. While Alt is
 * held and every item is a blend file, their full paths are serialized as JSON into a .ctrdrop
 * file under the component root directory. The drag then carries only that file's path in its file
 * drop list. On the receiving side, TryGetFilesDropList recognizes a drop list holding exactly one
 * .ctrdrop file and reads the original paths back out of it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.IO;
using sybelio.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Input;
using System.Linq;

namespace Connecter.Model.Components.Blender
{
    /// <summary>
    /// Provides the capability of sending to blender the items selected in the file repository view to be quickly imported
    /// to the currently opened scene.
    /// </summary>
    internal class BlenderIntegrationComponent : IDragDropDataObjectProvider
    {
        private readonly IFileSystem mFileSystem;
        private readonly IKeyboardService mKeyboardService;

        /// <summary>
        /// Every drag writes to this same file name, so each new drag reuses the previous drop
        /// file's path.
        /// </summary>
        private string mDropFileName = "f5ccf53df53a49e0b4342c305a0745ae.ctrdrop";

        private FilePath mCurrentDropScriptFilePath;

        [ImportingConstructor]
        public BlenderIntegrationComponent(IFileSystem fileSystem, IKeyboardService keyboardService)
        {
            mFileSystem = fileSystem;
            mKeyboardService = keyboardService;
        }

        public bool TryCreateDataObject(IEnumerable<IBaseItem> items, out DataObject data)
        {
            data = null;
            if (CanDragDropItems(items))
            {
                data = CreateDataObject(items);
                return true;
            }
            return false;
        }

        public bool TryGetFilesDropList(DataObject data, out IEnumerable<string> fileFullPaths)
        {
            fileFullPaths = null;
            var dropList = data.GetFileDropList();
            // Anything other than exactly one .ctrdrop entry leaves fileFullPaths null, which
            // makes the method return false.
            if (dropList.Count == 1 && PathUtil.HasExtension(dropList[0], ".ctrdrop"))
                fileFullPaths = GetFilePathsFromDropScript(dropList[0]);
            return fileFullPaths != null;
        }

        private bool CanDragDropItems(IEnumerable<IBaseItem> items)
        {
            // True only when no item fails IsBlendFile. An empty selection with Alt held also
            // passes and produces a drop file with an empty path array.
            return mKeyboardService.IsAltActive() && !items.Any(i => !i.IsBlendFile());
        }

        private DataObject CreateDataObject(IEnumerable<IBaseItem> items)
        {
            ConnecterDropFile dropFile = GenerateDropFile(items);
            FilePath dropFilePath = GenerateNewDropFilePath();

            SaveDropFileToFS(dropFilePath, dropFile);

            mCurrentDropScriptFilePath = dropFilePath;
            return CreateDataObjectForDropFile(dropFilePath);
        }

        private void DeletFile(FilePath filePath)
        {
            if (!filePath.IsNullOrEmpty())
                mFileSystem.DeleteFileAsync(filePath, dispose: false);
        }

        private FilePath GenerateNewDropFilePath()
        {
            // Depends on BlenderIntegrationSettings.Initialize having already set
            // ComponentRootDirectory.
            return BlenderIntegrationSettings.ComponentRootDirectory.GetFilePath(mDropFileName);
        }

        private void SaveDropFileToFS(FilePath dropFilePath, ConnecterDropFile dropFile)
        {
            mFileSystem.CreateFile(dropFilePath, JSONSerializer.Instance.SerializeToBytes(dropFile));
        }

        private DataObject CreateDataObjectForDropFile(FilePath dropFile)
        {
            var dragDropList = new StringCollection();
            dragDropList.Add(dropFile.FullPath);

            var dragDropObject = new DataObject();
            dragDropObject.SetFileDropList(dragDropList);

            return dragDropObject;
        }

        private ConnecterDropFile GenerateDropFile(IEnumerable<IBaseItem> items)
        {
            // Paths are stored as full path strings, in the order the items are enumerated.
            return new ConnecterDropFile(items.Select(i => i.FilePath.FullPath).ToArray());
        }

        private IEnumerable<string> GetFilePathsFromDropScript(string fileFullPath)
        {
            var dropFile = JSONSerializer.Instance.DeserializeFromBytes<ConnecterDropFile>(mFileSystem.ReadFileBytes(fileFullPath));
            return dropFile.FilePaths;
        }
    }

    internal class ConnecterDropFile
    {
        public int Version { get; set; }

        public string[] FilePaths {  get; set; }

        /// <summary>
        /// New drop files are stamped Version 1, and the path-taking constructor chains here, so
        /// files written by CreateDataObject carry that version.
        /// </summary>
        public ConnecterDropFile()
        {
            Version = 1;
        }

        public ConnecterDropFile(string[] filePaths) : this()
        {
            FilePaths = filePaths;
        }
    }
}
