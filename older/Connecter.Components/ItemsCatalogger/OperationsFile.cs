/*
 * Persists, as an indented JSON array, a record of each change a cataloguing run makes, so that
 * the change can later be reversed. Each OperationsFile instance loads the file once when created
 * and rewrites the whole file after every add or remove, with writes from all instances going
 * through one static lock. OperationData holds a tag's name and Guid string, whether the tool
 * created the tag, and the tagged file paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json;

namespace Connecter.Model.ItemsCatalogger
{
    internal class OperationData
    {
        public static OperationData Create(Model.BusinessObjects.ITag tag, bool tagAddedFromTool)
        {
            return new OperationData(tag.Name, tag.Guid.ToString())
            {
                TagAddedFromTool = tagAddedFromTool,
            };
        }

        /// <summary>
        /// Stores the tagged item paths with the tag so that undo can look the same items up again
        /// by path.
        /// </summary>
        public static OperationData Create(Model.BusinessObjects.ITag tag, IEnumerable<string> itemPaths, bool addedFromTool)
        {
            var operation = new OperationData(tag.Name,
                                              tag.Guid.ToString())
            {
                TagAddedFromTool = addedFromTool,
            };

            operation.FilePaths.AddRange(itemPaths);
            return operation;
        }

        public string TagName { get; set; }

        public string TagGuid { get; set; }

        public bool TagAddedFromTool { get; set; }

        public List<string> FilePaths { get; set; }

        /// <summary>
        /// Used for JSON deserialization, and guarantees FilePaths is non-null for records created
        /// in code.
        /// </summary>
        public OperationData()
        {
            FilePaths = new List<string>();
        }

        public OperationData(string tagName, string tagGuid) : this()
        {
            TagName = tagName;
            TagGuid = tagGuid;
        }
    }

    internal class OperationsFile
    {
        public static bool HasOperationsIn(string filePath)
        {
            return new OperationsFile(filePath).HasOperations();
        }

        public static void ClearAllOperations(string filePath)
        {
            lock (mLock)
            {
                // Writes an empty JSON array instead of deleting the file, so later loads parse it
                // into an empty list.
                File.WriteAllText(filePath, JsonConvert.SerializeObject(new OperationData[] { }, Newtonsoft.Json.Formatting.Indented));
            }
        }

        public static OperationsFile Create(string filePath)
        {
            return new OperationsFile(filePath);
        }

        public string FilePath { get; private set; }

        private OperationsFile(string filePath)
        {
            FilePath = filePath;

            if (File.Exists(filePath))
            {
                // Records are loaded only here; anything another instance writes afterwards is not
                // seen by this one.
                mOperations = JsonConvert.DeserializeObject<List<OperationData>>(File.ReadAllText(FilePath));
            }
            else
            {
                mOperations = new List<OperationData>();
            }
        }

        public bool HasOperations()
        {
            return mOperations.Any();
        }

        public IEnumerable<OperationData> GetOperations()
        {
            // Returns a copy, so a caller can Remove records while iterating over the result.
            return mOperations.ToArray();
        }

        public void AddOperation(OperationData operation)
        {
            mOperations.Add(operation);
            SaveOperations();
        }

        public void Remove(OperationData operation)
        {
            // OperationData does not override Equals, so only the very instance obtained from
            // GetOperations is removed.
            mOperations.Remove(operation);
            SaveOperations();
        }

        private void SaveOperations()
        {
            lock (mLock)
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(mOperations, Newtonsoft.Json.Formatting.Indented));
            }
        }

        private static readonly object mLock = new object();
        private readonly List<OperationData> mOperations;
    }
}
