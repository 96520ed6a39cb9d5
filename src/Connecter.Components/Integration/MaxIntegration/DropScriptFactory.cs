using System.Collections.Generic;
using System.IO;
using System.Text;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Components.Integration.MaxIntegration
{
    /// <summary>
    /// Writes the 3ds Max drop script (.ds) a drag from the gallery hands to 3ds Max: dropped in a
    /// viewport it loads the Connecter script if it is not loaded yet, gives it its paths and
    /// drops the files. Joined from the stale 009 MaxIntegrationManager's GenerateDropScriptContent
    /// (the tags and root folders documents now come from the documents synchronizer).
    /// </summary>
    internal class DropScriptFactory
    {
        private readonly string mTagsDocFullPath;
        private readonly string mRootFoldersDocFullPath;

        /// <summary>
        /// Empty until the API host has found the API assembly.
        /// </summary>
        public string ApiDllFullPath { get; set; }

        public DropScriptFactory(string tagsDocFullPath, string rootFoldersDocFullPath)
        {
            mTagsDocFullPath = tagsDocFullPath;
            mRootFoldersDocFullPath = rootFoldersDocFullPath;
            ApiDllFullPath = string.Empty;
        }

        /// <summary>
        /// The material details of a material drag are not written in the script: they travel in
        /// the data object next to it (MaterialsDragDropService), the script carries the .mat file.
        /// </summary>
        public byte[] GenerateDropScriptContent(IEnumerable<FilePath> filePaths, FilePath dropScriptFilePath, MaxMaterialsDropList maxMaterialsDropList)
        {
            var filesList = new StringBuilder();
            foreach (var filePath in filePaths)
            {
                filesList.AppendLine().AppendFormat("\"{0}\", ", filePath.FullPath);
            }

            // Every entry ends in ", ", so the last two characters are cut.
            filesList.Length = filesList.Length - 2;

            // {3} is the file list FilePathsFromDropScriptExtractor parses back, {4} this script's
            // own path.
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
                        MaxIntegrationSettings.ConnecterScriptFilePath.FullPath.EscapeDirectorySeparator(),
                        (MaxIntegrationSettings.ExternalMessagesDirectory.FullPath + Path.DirectorySeparatorChar).EscapeDirectorySeparator(),
                        MaxIntegrationSettings.ConnecterScriptLogFilePath.FullPath.EscapeDirectorySeparator(),
                        filesList.ToString().EscapeDirectorySeparator(),
                        dropScriptFilePath.FullPath.EscapeDirectorySeparator(),
                        mRootFoldersDocFullPath.EscapeDirectorySeparator(),
                        mTagsDocFullPath.EscapeDirectorySeparator(),
                        ApiDllFullPath.EscapeDirectorySeparator());
            return Encoding.UTF8.GetBytes(scriptContent);
        }
    }
}
