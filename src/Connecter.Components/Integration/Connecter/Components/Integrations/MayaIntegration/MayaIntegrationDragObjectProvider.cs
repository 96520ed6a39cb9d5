/*
 * Lets a single Maya scene item be dragged out as a temporary .py drop script, and reads the asset
 * path back when such a script is dropped in. When dragging out, it writes the script into the
 * temporary data directory and keeps only the latest script's path in a field. That file is
 * deleted at the start of the next drag. Each public query except IsDraggingFiles returns false
 * while internal features are disabled.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.Integrations.MayaIntegration
{
    internal class MayaIntegrationDragObjectProvider : IDragDropDataObjectProvider
    {
        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;

        /// <summary>
        /// Path of the last script written. It is empty until the first successful
        /// TryCreateDataObject, and each later drag replaces it.
        /// </summary>
        private FilePath mCurrentDropScriptFilePath;

        [ImportingConstructor]
        public MayaIntegrationDragObjectProvider(IFileSystem fileSystem, ISettingsManager settingsManager)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
        }

        /// <summary>
        /// Claims a drop only when it carries exactly one file with the .py extension; the script's
        /// content is not checked here.
        /// </summary>
        public bool ProvidesServicesFor(DataObject data)
        {
            if (!InternalFeaturesState.AreInternalFeaturesEnabled)
            {
                return false;
            }

            StringCollection filesPaths = data.GetFileDropList();
            return filesPaths.Count == 1 && filesPaths[0].HasExtension(FileExtensions.PY);
        }

        public bool IsDraggingFiles(DataObject data)
        {
            return true;
        }

        public bool TryCreateDataObject(IEnumerable<IBaseItem> items, out DataObject dataObject)
        {
            if (!InternalFeaturesState.AreInternalFeaturesEnabled)
            {
                dataObject = null;
                return false;
            }

            if (CanProvideDropFor(items))
            {
                // The old path has to be deleted before GenerateNewDropScriptFilePath overwrites
                // the field. Otherwise the previous script would no longer be referenced and would
                // stay in the temporary directory.
                DeleteOldDropScript();
                GenerateNewDropScriptFilePath();
                CreateDropScriptFile(items);

                dataObject = DataObjectService.CreateDataObjectForFilePath(mCurrentDropScriptFilePath);
                return true;
            }

            dataObject = null;
            return false;
        }

        public bool TryGetFilesDropList(DataObject data, out IEnumerable<string> fileFullPaths)
        {
            if (!InternalFeaturesState.AreInternalFeaturesEnabled)
            {
                fileFullPaths = null;
                return false;
            }

            StringCollection filesPaths = data.GetFileDropList();
            if (filesPaths.Count == 1 && filesPaths[0].HasExtension(FileExtensions.PY))
            {
                // Returns true even if reading or matching fails; in that case the extractor
                // yields an empty sequence.
                fileFullPaths = FilePathsFromDropScriptExtractor.Extract(mFileSystem, filesPaths[0]);
                return true;
            }

            fileFullPaths = null;
            return false;
        }

        private void DeleteOldDropScript()
        {
            if (mCurrentDropScriptFilePath.IsNotNullOrEmpty())
            {
                mFileSystem.DeleteFileAsync(mCurrentDropScriptFilePath);
            }
        }

        private void GenerateNewDropScriptFilePath()
        {
            mCurrentDropScriptFilePath = mSettingsManager.TemporaryDataDirectory.GetRandomFilePath(FileExtensions.PY);
        }

        private void CreateDropScriptFile(IEnumerable<IBaseItem> items)
        {
            string dropScriptContent = DropScriptFactory.CreateDropScriptFileContent(items.First());
            mFileSystem.WriteDataToFile(mCurrentDropScriptFilePath, dropScriptContent);
        }

        private bool CanProvideDropFor(IEnumerable<IBaseItem> items)
        {
            // Requires exactly one item whose extension passes IsMB or IsMA; an empty or
            // multi-item selection is rejected.
            return items.Count() == 1 && IsExtensionSupported(items.First().Extension);
        }

        private bool IsExtensionSupported(FileExtension extension)
        {
            return extension.IsMB() ||
                   extension.IsMA();
        }
    }
}
