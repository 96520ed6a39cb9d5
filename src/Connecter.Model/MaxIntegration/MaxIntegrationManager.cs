/*
 * Links the application to a Max script for drag and drop. Initialize installs the bundled script
 * when it is missing, corrupted or older than the current version. It also prepares the settings,
 * tags and root folders documents in the working directory. Dragging items out writes a generated
 * .ds macro script that lists their file paths and offers only that script as the dragged file. A
 * single .ds file dropped back in is parsed with a regex for the same path array. Start opens the
 * API host, whose DLL path is embedded in each generated script.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Input;
using Connecter.Model.Properties;
using sybelio.IO;

namespace Connecter.Model.MaxIntegration
{
    /// <summary>
    /// Exported both as an application component and as a drag-and-drop data object provider with a
    /// shared creation policy, so both roles use one instance and its drop script state.
    /// </summary>
    [Export(typeof(IDragDropDataObjectProvider))]
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class MaxIntegrationManager : ApplicationComponentBase, IDragDropDataObjectProvider
    {
        /// <summary>
        /// Matches the "local fArr = #(...)" line of a drop script. The FilePaths group repeats, so
        /// each quoted path becomes one capture; for #("a", "b") the captures are a and b.
        /// </summary>
        readonly string mDropScriptFilePathsMatchPattern;
        readonly IFileSystem mFileSystem;
        readonly ISettingsManager mSettingsManager;
        readonly IKeyboardService mKeyboardService;
        readonly ConnecterApiHost mApiHost;
        readonly DocumentsSynchronizer mDocumentsSynchronizer;
        readonly TagsDocument mTagsDoc;
        readonly SettingsDocument mSettingsDoc;
        readonly RootFoldersDocument mRootFoldersDoc;

        /// <summary>
        /// True once the script is installed or found up to date; drag data objects are created
        /// only while it is true.
        /// </summary>
        bool mIsScriptExtracted;
        /// <summary>
        /// Path of the last drop script written; that file is deleted when the next one is created.
        /// </summary>
        string mCurrentDropScriptFileFullPath;

        [ImportingConstructor]
        public MaxIntegrationManager(IFileSystem fileSystem, IItemsManager itemsManager,
                                               ISettingsManager settingsManager, IKeyboardService keyboardService)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            mKeyboardService = keyboardService;

            mApiHost = new ConnecterApiHost(itemsManager);

            // Settings are initialized before the documents are built, because each document is
            // given MaxIntegrationSettings.WorkingDirectory.
            MaxIntegrationSettings.Initialize(settingsManager);
            mTagsDoc = new TagsDocument(mFileSystem, MaxIntegrationSettings.WorkingDirectory);
            mSettingsDoc = new SettingsDocument(mFileSystem, MaxIntegrationSettings.WorkingDirectory);
            mRootFoldersDoc = new RootFoldersDocument(mFileSystem, MaxIntegrationSettings.WorkingDirectory);
            mDocumentsSynchronizer = new DocumentsSynchronizer(mTagsDoc, mRootFoldersDoc);

            mDropScriptFilePathsMatchPattern = @"local\s+fArr\s+=\s+#\s*" +
                                                @"\(\s*(""\s*(?<FilePaths>[^""]*)\s*""\s*,?\s*)*\)\s*";
        }

        public override AppComponentInitResult Initialize()
        {
            var resourceInitializer = new ResourceInitializer(mFileSystem);
            resourceInitializer.Run();

            var maxScriptInstaller = new MaxScriptInstaller(mFileSystem);
            var scriptContent = Resources.ConnecterScript;

            //determine if connecter script should be installed or updated
            var installationInfo = maxScriptInstaller.GetInstallationInfo(MaxIntegrationSettings.ScriptInstallationDirectory);
            // Because of short-circuit evaluation, Manifest.Version is read only when the status
            // is neither NotInstalled nor Corrupted.
            var shouldInstall = installationInfo.Status == InstallationStatus.NotInstalled ||
                                installationInfo.Status == InstallationStatus.Corrupted ||
                                installationInfo.Manifest.Version < MaxIntegrationSettings.CurrentVersion;
            if (shouldInstall)
            {
                MaxScriptInstallResult result = maxScriptInstaller.Install(MaxIntegrationSettings.ScriptInstallationDirectory,
                                                                           scriptContent,
                                                                           new ScriptManifest(MaxIntegrationSettings.CurrentVersion));

                // A failed install means this provider creates no drag data objects, yet
                // Initialize still returns Success.
                mIsScriptExtracted = result == MaxScriptInstallResult.Successful;
            }
            else
            {
                mIsScriptExtracted = true;
            }

            //dependency
            mSettingsDoc.Initialize();

            mDocumentsSynchronizer.Initialize();

            RefreshWorkspaceType(mSettingsManager.ActiveWorkspace);
            return AppComponentInitResult.Success;
        }

        public override void Start()
        {
            mApiHost.Open();
        }

        /// <summary>
        /// Stores the workspace type's name in the settings document.
        /// </summary>
        private void RefreshWorkspaceType(IWorkspace workspace)
        {
            mSettingsDoc.WorkspaceType = (workspace.WorkspaceType == WorkspaceType.ServerlessTeamwork)
                                        ? "ServerlessTeamwork"
                                        : workspace.WorkspaceType.ToString();
        }

        #region IDragDropDataObjectProvider implementation
        /// <summary>
        /// Holding Alt widens the allowed set from MainExtensions to AllExtensions. A data object
        /// is made only when every dragged item's extension is in the chosen set and the script was
        /// extracted, and the result reports whether one was made.
        /// </summary>
        bool IDragDropDataObjectProvider.TryCreateDataObject(IEnumerable<IBaseItem> items, out DataObject dobj)
        {
            dobj = null;
            var dataOnlyRestrictionEnabled = mKeyboardService.IsAltActive() ?
                                            items.All(i => MaxIntegrationSettings.AllExtensions.Contains(i.Extension.Value)) :
                                            items.All(i => MaxIntegrationSettings.MainExtensions.Contains(i.Extension.Value));
            if (dataOnlyRestrictionEnabled)
            {
                dobj = CreateDataObject(items);
            }

            return dobj != null;
        }

        /// <summary>
        /// Handles only a drop of exactly one file ending in .ds and reads the paths it lists.
        /// Returns false for anything else, or when that file cannot be read or its path array
        /// cannot be found.
        /// </summary>
        bool IDragDropDataObjectProvider.TryGetFilesDropList(DataObject data, out IEnumerable<string> fileFullPaths)
        {
            fileFullPaths = null;
            StringCollection fileList = data.GetFileDropList();
            if (fileList.Count == 1 && fileList[0].HasExtension(".ds"))
            {
                var dropScriptFullPath = fileList[0];
                fileFullPaths = GetFilePathsFromDropScript(dropScriptFullPath);
            }

            return fileFullPaths != null;
        }
        #endregion IDragDropDataObjectProvider implementation

        /// <summary>
        /// Returns null when the script was not extracted. Otherwise it writes a new GUID-named .ds
        /// script in ScriptIntegrationDirectory, overwriting any file at that path. It then offers
        /// that single path as the drop list, so the drop target receives the script instead of the
        /// item files.
        /// </summary>
        private DataObject CreateDataObject(IEnumerable<IBaseItem> items)
        {
            DataObject data = null;
            if (mIsScriptExtracted)
            {
                if (!mCurrentDropScriptFileFullPath.IsNullOrEmpty())
                {
                    mFileSystem.DeleteFileAsync(mCurrentDropScriptFileFullPath, false);
                }

                string dropScriptFileName = string.Format("{0}.ds", GuidGenerator.NewStringGuid(useFileSystemFriendlyGuids: true));
                var dropScriptFullPath = MaxIntegrationSettings.ScriptIntegrationDirectory.GetFilePath(dropScriptFileName).FullPath;
                var dropScriptContent = GenerateDropScriptContent(items, dropScriptFullPath);

                //save the drop script
                using (var writer = new StreamWriter(dropScriptFullPath, append: false))
                {
                    writer.Write(dropScriptContent);
                }

                mCurrentDropScriptFileFullPath = dropScriptFullPath;

                //generate DataObject for the drag drop
                var files = new StringCollection();
                files.Add(mCurrentDropScriptFileFullPath);

                data = new DataObject();
                data.SetFileDropList(files);
            }

            return data;
        }

        private IEnumerable<string> GetFilePathsFromDropScript(string dropScriptFullPath)
        {
            try
            {
                const RegexOptions options = RegexOptions.Singleline;
                var scriptContent = File.ReadAllText(dropScriptFullPath);
                var match = Regex.Match(scriptContent, mDropScriptFilePathsMatchPattern, options);
                if (match.Success)
                {
                    var filePathsGroup = match.Groups["FilePaths"];
                    if (filePathsGroup.Success)
                    {
                        var filesPaths = new List<string>();
                        foreach (Capture filePathCapture in filePathsGroup.Captures)
                        {
                            // Turns doubled backslashes in the script text back into single ones,
                            // so each capture is an ordinary path.
                            filesPaths.Add(filePathCapture.Value.Replace(@"\\", @"\"));
                        }

                        return filesPaths;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read or parse error is logged and gives null, the same result as a script
                // without a match.
                sybelio.Diagnostics.Log.Error(ex, "Error while reading .ds file!");
            }

            return null;
        }

        private string GenerateDropScriptContent(IEnumerable<IBaseItem> items, string dropScriptFullPath)
        {
            var filesList = new StringBuilder();
            foreach (var item in items)
            {
                filesList.AppendLine().AppendFormat("\"{0}\", ", item.FilePath);
            }

            // Each item added a new line plus "path", followed by a space, so cutting two
            // characters removes the last comma and space; with paths a and b the list becomes a
            // new line, "a", a comma and space, then a new line and "b".
            filesList.Length = filesList.Length - 2;

            // Placeholders: {0} script path, {1} messages directory with a trailing separator, {2}
            // script log, {3} file list, {4} this drop script's path, {5} root folders document,
            // {6} tags document, {7} API DLL. The macro accepts a drop unless the script is loaded
            // and already last received this file. If the script is not loaded, it loads it and
            // updates its paths, then passes fArr to ConnecterScript.Drop;
            // GetFilePathsFromDropScript reads that same fArr line back.
            var scriptContent = string.Format(
                                            @"macroScript ConnecterDropMacroScript
			(
				local dsFile = ""{4}""

				on droppable window node: return 
				( 
					(superclassof ConnecterScript != StructDef) or (ConnecterScript.lastDropedFile != dsFile)
				)

				on drop window node: do 
				(
					local errorLog = """"
					global ConnecterScript
					if superclassof ConnecterScript != StructDef then 
					(
						local scriptPath = ""{0}""
						local scriptAssets = ""{1}""
						local scriptLog = ""{2}""
						local workingDir = ""{5}""
						local categoriesFile = ""{6}""
                        local apiDllFileFullPath = ""{7}""
						if  doesfileexist scriptPath then
						(
							try 
							(
								filein scriptPath
							) 
							catch
							(
								errorLog += ""Error loading Connecter Script! "" + getCurrentException() + ""\n""
							)

							try
							(								
								ConnecterScript.UpdatePaths #(scriptPath,scriptAssets,scriptLog,workingDir,categoriesFile,apiDllFileFullPath)
							) 
							catch
							(
								errorLog += ""Error updating Connecter Paths! "" + getCurrentException() + ""\n""
							)
						)
						else
						(							
							errorLog += ""Connecter Script file is not found!\n""
						)
					)
					if superclassof ConnecterScript == StructDef then
					(
						local fArr = #({3})
						ConnecterScript.Drop fArr target:node dsFile:dsFile
					)
					else errorLog += ""Connecter Script is not loaded!\n""

					if errorLog != """" then messageBox errorLog title:""Connecter | Drop""
				)
			)
			",
                        MaxIntegrationSettings.ScriptFilePath.FullPath.EscapeDirectorySeparator(),
                        (MaxIntegrationSettings.ExternalMessagesDirectory.FullPath + Path.DirectorySeparatorChar).EscapeDirectorySeparator(),
                        MaxIntegrationSettings.ScriptLogFilePath.FullPath.EscapeDirectorySeparator(),
                        filesList.ToString().EscapeDirectorySeparator(),
                        dropScriptFullPath.EscapeDirectorySeparator(),
                        mRootFoldersDoc.FullPath.EscapeDirectorySeparator(),
                        mTagsDoc.FullPath.EscapeDirectorySeparator(),
                        mApiHost.ApiDllFullPath.EscapeDirectorySeparator());
            return scriptContent;
        }
    }
}
