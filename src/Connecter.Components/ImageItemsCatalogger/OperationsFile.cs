/*
 * Stores the undo log on disk as an indented JSON array of `OperationData`. The constructor loads
 * the file once. A missing file gives an empty list. A file that fails to read or parse also gives
 * an empty list, and the error is logged on a background task. Every change rewrites the whole
 * file from the in-memory list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Connecter.IO;

using sybelio.IO;

using sybelio.Diagnostics;

using Newtonsoft.Json;

namespace Connecter.Components.ImageItemsCatalogger
{
    /// <summary>
    /// One undoable step: a tag, stored by name and GUID string, whether the tool created it, and
    /// the file paths it was applied to.
    /// </summary>
    internal class OperationData
    {
        /// <summary>
        /// Records only the tag; `FilePaths` stays empty.
        /// </summary>
        public static OperationData Create (Model.BusinessObjects.ITag tag, bool tagAddedFromTool)
        {
            return new OperationData (tag.Name, tag.Guid.ToString ()) {
                TagAddedFromTool = tagAddedFromTool
            };
        }

        public static OperationData Create (Model.BusinessObjects.ITag tag, IEnumerable<string> itemPaths, bool addedFromTool)
        {
            var result = new OperationData (tag.Name, tag.Guid.ToString ()) {
                TagAddedFromTool = addedFromTool,
            };
            // Enumerates `itemPaths` once and copies the paths into the list.
            result.FilePaths.AddRange (itemPaths);

            return result;
        }

        public string TagName { get; set; }
        public string TagGuid { get; set; }
        public bool TagAddedFromTool { get; set; }

        public List<string> FilePaths { get; set; }

        /// <summary>
        /// Both constructors start `FilePaths` as an empty list.
        /// </summary>
        public OperationData ()
        {
            FilePaths = new List<string> ();
        }

        public OperationData (string tagName, string tagGuid) : this ()
        {
            TagName = tagName;
            TagGuid = tagGuid;
        }
    }

    internal class OperationsFile
    {
        /******************************** Static part ********************************/

        private static readonly object mLock = new object ();

        /******************************** Normal part ********************************/

        private readonly IFileSystem mFileSystem;
        private readonly List<OperationData> mOperations;

        public FilePath FilePath { get; private set; }

        public OperationsFile (IFileSystem fileSystem, FilePath filePath)
        {
            mFileSystem = fileSystem;
            FilePath = filePath;

            if(mFileSystem.FileExists (filePath)) {
                try {
                    // The whole file is read and parsed in one go.
                    mOperations = JsonConvert.DeserializeObject<List<OperationData>> (mFileSystem.ReadTextFromFile (FilePath));
                } catch (Exception e) {
                    // Logging runs on the thread pool, so the constructor does not wait for it.
                    Task.Run (() => Log.Error (e, "Error while reading operations from file"));
                    mOperations = new List<OperationData> ();
                }
            } else {
                mOperations = new List<OperationData> ();
            }

        }

        /// <summary>
        /// Checks only the in-memory list, as loaded plus any changes made through this instance.
        /// </summary>
        public bool HasOperations ()
        {
            return mOperations.Any ();
        }

        public void ClearAllOperations ()
        {
            // The lock object is static, so it is shared by every instance. `SaveOperations` takes
            // the same lock again, which a C# lock allows on the same thread.
            lock (mLock) {
                mOperations.Clear ();
                SaveOperations ();
            }
        }

        public IEnumerable<OperationData> GetOperations ()
        {
            // Returns an array copy, so callers can loop over it while `Remove` changes the list.
            return mOperations.ToArray ();
        }

        public void AddOperation (OperationData operation)
        {
            mOperations.Add (operation);
            SaveOperations ();
        }

        public void Remove (OperationData operation)
        {
            // `OperationData` does not override `Equals`, so this matches by reference; pass an
            // instance obtained from `GetOperations`.
            mOperations.Remove (operation);
            SaveOperations ();
        }

        private void SaveOperations ()
        {
            lock (mLock) {
                // Overwrites the file with the full list each time.
                mFileSystem.WriteDataToFile (FilePath, JsonConvert.SerializeObject (mOperations, Formatting.Indented));
            }
        }
    }
}
