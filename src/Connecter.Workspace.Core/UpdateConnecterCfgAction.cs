/*
 * Records a finished workspace operation in the application's settings XML: key 1 receives the new
 * workspace path, and key 2 holds the recent workspaces as a '|'-separated list. OnExecute must
 * run first, because it stores the settings path that the lazily loaded document reads from. The
 * document is loaded once per instance, and each changed value is saved to disk at once. For a
 * Move, the old path leaves the recent list before the new path is appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;

namespace Connecter.Workspace.Core
{
    class UpdateConnecterCfgAction : ActionBase
    {
        #region Constants

        /// <summary>
        /// Compared against each setting's "key" attribute read as an int.
        /// </summary>
        private const ushort LastActiveWorkspaceSettingKey = 1;
        private const ushort RecentWorkspacesKey = 2;
        /// <summary>
        /// A path that itself contains '|' would be split into two entries when read back.
        /// </summary>
        private const char mSeparator = '|';

        #endregion

        #region Fields

        private XDocument mSettingsDocument;
        private string mConnecterSettingsFullPath;

        #endregion

        #region Properties

        /// <summary>
        /// Loaded on first access and cached, so changes made to the file afterwards by others are
        /// not seen; a missing or malformed file makes Load throw.
        /// </summary>
        private XDocument SettingsDocument
        {
            get 
            {
                if (mSettingsDocument == null)
                {
                    mSettingsDocument = XDocument.Load(mConnecterSettingsFullPath);   
                }
                return mSettingsDocument;
            }     
        }

        /// <summary>
        /// The root must have a child element named "settings"; every read and write goes under it.
        /// </summary>
        private XElement SettingsNode
        {
            get
            {
                //load document
                return this.SettingsDocument.Root.Element("settings");                
            }
        }

        #endregion

        #region Overrides

        public override string Name
        {
            get { return WorkspaceActions.UpdateConnecterConfig; }
        }

        public override string DisplayMessage
        {
            get { return ActionMessages.UpdatingConnecterConfiguration; }
        }

        /// <summary>
        /// A throw here leaves the settings file untouched, since nothing has been loaded or saved
        /// yet.
        /// </summary>
        protected override void OnExecute(WorkspaceOperation operation, ActionContext context)
        {
            mConnecterSettingsFullPath = context.ApplicationSettingsFileFullPath;

            if (String.IsNullOrEmpty(mConnecterSettingsFullPath) || !System.IO.File.Exists(mConnecterSettingsFullPath))
            {
                throw new SettingsFileNotFoundExecption("Cannot find setting file" + mConnecterSettingsFullPath);
            }

            IConnecterWorkspace newWorkspace = context.NewWorkspace;

            //set last open workspace
            this.SetSettingValue(LastActiveWorkspaceSettingKey, newWorkspace.FullPath);

            //if workspace is moved, old workspace is removed from list 
            if (operation == WorkspaceOperation.Move)
            { 
                this.RemoveWorkspaceFromRecent(context.CurrentWorkspace);
            }
                        
            // Runs after the removal, so moving A to B with stored "A|C|" gives "C|" and then
            // "C|B|".
            this.AddWorkspaceToRecent(context.NewWorkspace);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Uses the first setting with a matching key and adds one if none exists; a setting
        /// element with no key attribute makes the int cast throw. The file is saved only when the
        /// value actually changes.
        /// </summary>
        void SetSettingValue(ushort settingkey, string value)
        {
            XElement element = this.SettingsNode.Descendants("setting").FirstOrDefault(n => (int)n.Attribute("key") == settingkey);
            if (element == null)
            {
                XElement settingsRoot = SettingsNode;
                settingsRoot.Add(new XElement("setting", new XAttribute("key", settingkey), value));
                // Save writes the cached document, which is set because SettingsNode was read just
                // before.
                Save();
            }
            else
            {
                if (!string.Equals(element.Value, value))
                {
                    element.SetValue(value);
                    Save();
                }
            }
        }

        /// <summary>
        /// Returns false with an empty value when no setting has the key, otherwise true with the
        /// element's text.
        /// </summary>
        bool GetSettingValue(ushort settingkey, out string value)
        {
            value = string.Empty;
            bool isFound = false;
            XElement element = this.SettingsNode.Descendants("setting").FirstOrDefault(n => (int)n.Attribute("key") == settingkey);
            if (element != null)
            {
                isFound = true;
                value = element.Value;
            }
            return isFound;
        }

        /// <summary>
        /// Relies on mSettingsDocument already being loaded; each caller reaches it only after
        /// reading SettingsNode.
        /// </summary>
        private void Save()
        {
            mSettingsDocument.Save(mConnecterSettingsFullPath);
        }

        /// <summary>
        /// Empty entries are dropped, so the trailing separator that MakeString writes vanishes:
        /// "A|B|" gives ["A","B"].
        /// </summary>
        private string[] ReadStrings(string joinedStrings, char separator)
        { 
            return joinedStrings.Split(new char []{separator}, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Every entry is followed by the separator, the last one included: ["A","B"] gives "A|B|",
        /// and an empty sequence gives "". Lists are indexed, other sequences are enumerated, with
        /// the same output.
        /// </summary>
        private string MakeString(IEnumerable<string> strings, char separator)
        {
            StringBuilder result = new StringBuilder();
            IList<string> stringsList = strings as IList<string>;
            if (stringsList != null)
            {
                for (int i = 0; i < stringsList.Count; ++i)
                {
                    result.Append(stringsList[i]);
                    result.Append(separator);
                }
            }
            else
            { 
                foreach (var item in strings)
	            {
                    result.Append(item);
                    result.Append(separator);
	            }
            }

            return result.ToString();
        }

        /// <summary>
        /// With stored "C:\A|", adding "c:\a" keeps "C:\A|" because the duplicate check ignores
        /// case, while adding "D:\B" gives "C:\A|D:\B|".
        /// </summary>
        private void AddWorkspaceToRecent(IConnecterWorkspace workspace)
        { 
            String newWorkspaceFullPath = workspace.FullPath;

            string currentWorkspaces = string.Empty;
            if (this.GetSettingValue(RecentWorkspacesKey, out currentWorkspaces))
            {
                List<string> workspaces = ReadStrings(currentWorkspaces, mSeparator).ToList();
                
                //avoid duplicates
                if (!workspaces.Any(ws => ws.Equals(newWorkspaceFullPath, StringComparison.OrdinalIgnoreCase)))
                {
                    workspaces.Add(newWorkspaceFullPath);
                }
                if (workspaces.Any())
                {
                    currentWorkspaces = MakeString(workspaces, mSeparator);
                }
            }
            // Reached with an empty value when key 2 is missing; the bare path "D:\B" is stored
            // with no separator, which ReadStrings reads the same way.
            if (string.IsNullOrEmpty(currentWorkspaces))
            {
                currentWorkspaces = newWorkspaceFullPath; 
            }

            this.SetSettingValue(RecentWorkspacesKey, currentWorkspaces);                
        }

        /// <summary>
        /// Removes only the first case-insensitive match and writes back only when one was found;
        /// removing the sole entry stores "".
        /// </summary>
        private void RemoveWorkspaceFromRecent(IConnecterWorkspace workspace)
        { 
            string currentWorkspaces = string.Empty;
            if (this.GetSettingValue(RecentWorkspacesKey, out currentWorkspaces))
            {
                List<string> workspaces = ReadStrings(currentWorkspaces, mSeparator).ToList();

                string removedWorkspace = workspaces.FirstOrDefault(ws => ws.Equals(workspace.FullPath, StringComparison.OrdinalIgnoreCase));
                if (removedWorkspace != null)
                {   
                    workspaces.Remove(removedWorkspace);
                    string minusWorkspace = MakeString(workspaces, mSeparator);
                    this.SetSettingValue(RecentWorkspacesKey, minusWorkspace);
                }
            }
        }
              
        #endregion
    }
}
