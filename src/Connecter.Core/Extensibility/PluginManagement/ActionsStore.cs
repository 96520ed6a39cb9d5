/*
 * Keeps a list of pending plugin actions as indented JSON in actions.json inside the given
 * directory. Every public call takes one lock and rereads the whole file, so each change is a
 * read-modify-write of the full list. Initialize must run before the other calls so that the file
 * exists and holds an empty array.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Connecter.Extensibility.PluginManagement
{
    internal class ActionsStore
    {
        private const string ActionsFileName = "actions.json";
        /// <summary>
        /// This lock is per instance, so it only orders calls made through the same ActionsStore
        /// object.
        /// </summary>
        private readonly object mLock = new object();
        private readonly string mFilePath;

        public ActionsStore(string directoryPath)
        {
            mFilePath = Path.Combine(directoryPath, ActionsFileName);
        }

        public void Initialize()
        {
            lock (mLock)
            {
                if (!File.Exists(mFilePath))
                {
                    // The stream from File.Create is closed at once so that WriteAllText can open
                    // the file when SaveActions writes the empty list.
                    File.Create(mFilePath).Close();
                    SaveActions(new List<ActionInfo>());
                }
            }
        }

        public IEnumerable<ActionInfo> GetActions()
        {
            lock (mLock)
            {
                // Each call deserializes a new list, so a caller that changes the returned list
                // does not change the file.
                return GetActionsCore();
            }
        }

        public void StoreAction(ActionInfo action)
        {
            lock (mLock)
            {
                var list = GetActionsCore();

                list.Add(action);

                SaveActions(list);
            }
        }

        public bool DeleteAction(string guid)
        {
            lock (mLock)
            {
                var list = GetActionsCore();

                // Only the first entry with a matching Guid is removed, and when none matches the
                // method returns false without writing the file.
                var actionToRemove = list.FirstOrDefault(a => a.Guid == guid);
                if (actionToRemove == null)
                {
                    return false;
                }  

                list.Remove(actionToRemove);

                SaveActions(list);

                return true;
            }
        }

        private List<ActionInfo> GetActionsCore()
        {
            var json = File.ReadAllText(mFilePath);
            return JsonConvert.DeserializeObject<List<ActionInfo>>(json);
        }

        private void SaveActions(IEnumerable<ActionInfo> actions)
        {
            var json = JsonConvert.SerializeObject(actions, Formatting.Indented);
            File.WriteAllText(mFilePath, json);
        }
    }
}
