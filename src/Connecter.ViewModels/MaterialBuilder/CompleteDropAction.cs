/*
 * Handles a finished drag-and-drop onto the material builder viewport and turns the dropped items
 * into a material, geometry or environment map load on the interactive viewport view model.
 * Execute ignores data not dragged from this application, classifies the rest through
 * MaterialBuilderDropListContent, and tries one branch in a fixed order: a lone directory, then
 * archive entries, then plain files. If the chosen branch accepts nothing, an invalid-selection
 * popup is pushed. The object holds only the viewport view model and the dropped data, and reaches
 * the visualizer, popup queue and drag-drop manager through that view model.
 */
using Connecter;
using Connecter.Components.ModelsVisualizer;
using Connecter.IO;
using Connecter.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Connecter.ViewModels.MaterialBuilder
{
    internal class CompleteDropAction
    {
        #region Fields

        /// <summary>
        /// The dropped data as received; Execute is its only reader.
        /// </summary>
        private readonly DataObject mData;
        private readonly MaterialBuilderInteractiveViewportViewModel mInteractiveViewportViewModel;

        #endregion

        /// <summary>
        /// These three properties read through the viewport view model on each access, so they
        /// follow whatever that view model currently holds.
        /// </summary>
        internal IMaterialVisualizer MaterialVisualizer => mInteractiveViewportViewModel.MaterialVisualizer;

        internal IPopupNotificationsQueue PopupNotificationsQueue => mInteractiveViewportViewModel.PopupNotificationsQueue;

        internal IDragDropDataObjectManager DragDropDataObjectManager => mInteractiveViewportViewModel.DragDropDataObjectManager;

        #region Constructors
        public CompleteDropAction(MaterialBuilderInteractiveViewportViewModel interactiveViewportViewModel, DataObject data)
        {
            mInteractiveViewportViewModel = interactiveViewportViewModel;
            mData = data;
        }

        #endregion

        #region Public Methods

        public void Execute()
        {
            IDropList dropList;
            // Drops that did not start in this application return silently, with no error popup.
            bool isDraggedFromThisApp = DragDropDataObjectManager.TryGetDropListIfDraggedFromThisApp(mData, out dropList);
            if (!isDraggedFromThisApp)
            {
                return;
            }

            var dropListContent = new MaterialBuilderDropListContent(MaterialVisualizer, dropList);

            var success = false;
            // A single directory takes priority over every other check and is always treated as a
            // material source.
            if (dropListContent.ContainsOnlySingleDirectory)
            {
                LoadMaterialFromDirectory(dropListContent.Directories.First());
                success = true;
            }
            else if (dropListContent.HasArchiveEntries)
            {
                // Archive entries are checked before files, so any drop with archive entries is
                // judged only by the archive rule, whatever files it also holds.
                success = ProcessArchiveEntriesDrop(dropListContent);
            }
            else
            {
                success = ProcessFilesDrop(dropListContent);
            }

            // success stays false only when the archive or file branch found no supported
            // combination.
            if (!success)
            {
                ShowInvalidSelectionError();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Tests run in order and the first match wins: environment map, material, geometry, then a
        /// set of images. A single file that passed both an earlier test and the image test would
        /// go to the earlier branch. Two image files fail the three single-file tests and, if both
        /// are supported images, become one material.
        /// </summary>
        private bool ProcessFilesDrop(MaterialBuilderDropListContent dropListContent)
        {
            var success = false;

            if (dropListContent.HasOnlySingleSupportedEnvironmentMapFile)
            {
                ChangeEnvironmentMap(dropListContent.Files.First());
                success = true;
            }
            else if (dropListContent.HasOnlySingleSupportedMaterialFile)
            {
                LoadMaterial(dropListContent.Files.First());
                success = true;
            }
            else if (dropListContent.HasOnlySingleSupportedGeometryFile)
            {
                LoadGeometry(dropListContent.Files.First());
                success = true;
            }
            else if(dropListContent.HasOnlySupportedImageFiles)
            {
                LoadMaterial(dropListContent.Files);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Returns false unless HasOnlySupportedImageArchiveEntries holds, which makes Execute show
        /// the invalid-selection error.
        /// </summary>
        private bool ProcessArchiveEntriesDrop(MaterialBuilderDropListContent dropListContent)
        {
            var success = false;
            if (dropListContent.HasOnlySupportedImageArchiveEntries)
            {
                LoadMaterial(dropListContent.ArchiveEntries);
                success = true;
            }

            return success;
        }

        private void LoadGeometry(FilePath filePath)
        {
            mInteractiveViewportViewModel.LoadGeometry(filePath);
        }

        private void LoadMaterial(FilePath filePath)
        {
            mInteractiveViewportViewModel.LoadMaterialAsync(MaterialSource.FromFilePath(filePath));
        }

        private void LoadMaterial(ArchiveEntriesList archiveEntries)
        {
            mInteractiveViewportViewModel.LoadMaterialAsync(MaterialSource.FromArchiveEntriesList(archiveEntries));
        }

        /// <summary>
        /// All dropped image files go into one material source, built by FromTextureFilePath.
        /// </summary>
        private void LoadMaterial(IEnumerable<FilePath> imageFilePaths)
        {
            mInteractiveViewportViewModel.LoadMaterialAsync(MaterialSource.FromTextureFilePath(imageFilePaths));
        }

        private void LoadMaterialFromDirectory(DirectoryPath directoryPath)
        {
            mInteractiveViewportViewModel.LoadMaterialAsync(MaterialSource.FromDirectoryPath(directoryPath));
        }

        private void ChangeEnvironmentMap(FilePath filePath)
        {
            mInteractiveViewportViewModel.ChangeEnvironmentMapAsync(filePath);
        }

        private void ShowInvalidSelectionError()
        {
            PopupNotificationsQueue.PushInvalidSelectionError();
        }
        #endregion
    }
}
