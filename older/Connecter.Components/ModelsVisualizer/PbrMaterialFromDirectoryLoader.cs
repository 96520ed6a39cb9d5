/*
 * Loads a PBR material from the image files sitting directly in one directory, without searching
 * subfolders. LoadAsync first picks a workflow from which map files exist. It then derives a
 * material name from one matching file. For each map slot the builder from PbrMaterialLoadHelper
 * supports, it hands the builder the first file that carries that name and fits that slot. The
 * outcome is NotFound, a result listing the still-missing required maps, or a built material, and
 * textures already created are disposed whenever no material is returned.
 */
#region Dependecies

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.IO;
using Sybelio.FileFormats.Substance;
using Sybelio.OpenGL.PBR;

#endregion

namespace Connecter.Model.ModelsVisualizer
{
    class PbrMaterialFromDirectoryLoader
    {
        /// <summary>
        /// Every directory listing goes through this file system, so each step sees whatever the
        /// directory holds at the moment that step enumerates it.
        /// </summary>
        private readonly IFileSystem mFileSystem;

        #region Constructor

        public PbrMaterialFromDirectoryLoader(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        #endregion

        #region Public methods

        public async Task<PbrMaterialLoadResult> LoadAsync(DirectoryPath directoryPath, SBSImageSize size, CancellationToken cancellation)
        {
            IGLPbrMaterialBuilder builder = null;
            try
            {

                var workflowType = SelectWorkflowType(directoryPath);

                // Undefined means neither a specular nor an albedo file was found, so no builder
                // exists yet and nothing needs disposing.
                if (workflowType == SBSWorkflowType.Undefined)
                    return PbrMaterialLoadResult.NotFound;

                var materialName = SelecteMaterialNameToLoad(directoryPath, workflowType);

                builder = PbrMaterialLoadHelper.CreateMaterialBuilderForWorkflow(workflowType);

                // A slot with no matching file is left empty here, and RequiresMoreMaps below
                // decides whether that matters.
                foreach (var slotType in builder.SupportedMaps)
                {
                    await TryLoadMapFromDirectoryAsync(directoryPath, materialName, builder, slotType);
                }

                PbrMaterialLoadResult loadResult;

                if (builder.RequiresMoreMaps)
                {
                    // Return a load result that still needs more maps
                    loadResult = PbrMaterialLoadResult.WithMissingMaps(builder.GetMissingRequiredMaps());

                    // Builder canceled - cleanup everything
                    builder.DisposeTextures();
                }
                else
                {
                    // All maps loaded, build a material and return a load result with it
                    var material = builder.Build();
                    loadResult = PbrMaterialLoadResult.Successful(material);
                }

                return loadResult;
            }
            catch (Exception)
            {
                // builder is still null if the failure came from workflow or name selection, such
                // as the NotSupportedException thrown when no file fits; the exception is rethrown
                // either way.
                if (builder != null)
                {
                    // Something unexpected happen while loading maps - free opengl textures
                    builder.DisposeTextures();
                }
                throw;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A specular file wins even when albedo files are also present, so a directory holding
        /// both is loaded as Specular; each check lists the directory anew.
        /// </summary>
        private SBSWorkflowType SelectWorkflowType(DirectoryPath directoryPath)
        {
            // Some programms like marvelous designer export metalness as this 
            if (mFileSystem.EnumerateFileInfos(directoryPath.FullPath, "*", SearchOption.TopDirectoryOnly)
                .Any(f => PbrMaterialFromFileSystemHelper.CanUseFileForMap(GLPbrTextureSlotType.Specular, f.Name)))
            {
                return SBSWorkflowType.Specular;
            }

            // Or like google blocks that exports speculat-glosiness maps as glosiness-albedo(roughness-albedo)
            if (mFileSystem.EnumerateFileInfos(directoryPath.FullPath, "*", SearchOption.TopDirectoryOnly)
                .Any(f => PbrMaterialFromFileSystemHelper.CanUseFileForMap(GLPbrTextureSlotType.Albedo, f.Name)))
            {
                return SBSWorkflowType.MetallicRoughness;
            }

            return SBSWorkflowType.Undefined;
        }

        /// <summary>
        /// Takes the first file that fits the workflow's key slot and strips from its name,
        /// case-insensitively, the first occurrence of each name associated with that slot, in list
        /// order. For instance, if the list held "_Albedo", "Brick_Albedo.png" would become
        /// "Brick". Because the removals run one after another, an earlier removal can create or
        /// destroy a match for a later name.
        /// </summary>
        private string SelecteMaterialNameToLoad(DirectoryPath directoryPath, SBSWorkflowType workflowType)
        {
            var slotType = workflowType == SBSWorkflowType.Specular
                ? GLPbrTextureSlotType.Specular
                : GLPbrTextureSlotType.Albedo;

            // Marking textures have three basic namings convetions
            //
            // 01. [CapitalizedFirstLetter][_]R
            // 02. [_]R
            // 03. R
            //
            // Or shorter versions like:
            // 04. RS
            // and
            // 05. NRM
            var fileInfo = mFileSystem
                .EnumerateFileInfos(directoryPath.FullPath, "*", SearchOption.TopDirectoryOnly)
                .FirstOrDefault(f => PbrMaterialFromFileSystemHelper.CanUseFileForMap(slotType, f.Name));

            // No material file - nothing to load
            if (fileInfo == null)
                throw new NotSupportedException("File not found");

            var materialName = Path.GetFileNameWithoutExtension(fileInfo.Name);

            #region Clean extension parts

            // Get an array of possible slot maping names. Will use to clean up the file name
            var possibleMapNames = PbrMaterialFromFileSystemHelper.GetAssosiatedNamesWithMapType(slotType);

            foreach (var mapTypeName in possibleMapNames)
            {
                var index = materialName.IndexOf(mapTypeName, StringComparison.OrdinalIgnoreCase);
                if (index > -1)
                    materialName = materialName.Remove(index, mapTypeName.Length);
            }

            #endregion

            return materialName;
        }

        /// <summary>
        /// Only the first file that both contains materialName and fits slotType is handed to the
        /// builder. Later candidates are ignored, and if none fits, the slot stays unloaded.
        /// </summary>
        private async Task TryLoadMapFromDirectoryAsync(DirectoryPath directoryPath, string materialName, IGLPbrMaterialBuilder builder, GLPbrTextureSlotType slotType)
        {
            foreach (var file in mFileSystem.EnumerateFileInfos(directoryPath.FullPath, "*", SearchOption.TopDirectoryOnly))
            {
                if (!StringUtil.Contains(file.Name, materialName, true))
                    continue;

                if (!PbrMaterialFromFileSystemHelper.CanUseFileForMap(slotType, file.Name))
                    continue;

                await builder.WithMapFromFileAsync(file.FullName, slotType);
                break;
            }
        }

        #endregion
    }
}
