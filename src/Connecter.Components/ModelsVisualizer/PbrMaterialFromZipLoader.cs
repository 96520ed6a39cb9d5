using System;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;
using Sybelio.FileFormats.Substance;
using Sybelio.OpenGL.PBR;
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Loads a PBR material from a zip archive, choosing the workflow from the file names inside
    /// and feeding each supported map from the first matching entry.
    /// </summary>
    internal class PbrMaterialFromZipLoader
    {
        // LOADER COMPONENTS
        private readonly IFileSystem mFileSystem;

        public PbrMaterialFromZipLoader(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }


        // MAIN LOADING METHODS
        // =========================
        // There are two main loading methods, which synchronously or asyncronously load the PbrMaterialLoadResult from a .zip using the PbrMaterialLoadHelper to create the builder.

        public PbrMaterialLoadResult Load(FilePath filePath, SBSImageSize sBSOutputSize, CancellationToken cancellation)
        {
            IGLPbrMaterialBuilder builder = null;
            try
            {
                // The builder is declared outside the lambda so the catch below can dispose any
                // textures already loaded when reading the archive throws.
                return mFileSystem.OpenZipArchiveForReading(filePath, zipArchive =>
                {
                    // Depending on the presence of metalRoughness or specularGlossiness map, select a new builder for the workflow
                    PbrMaterialLoadResult materialLoadResult = null;
                    var workflowType = SelectWorkflowType(zipArchive);
                    if (workflowType == SBSWorkflowType.None)
                    {
                        materialLoadResult = PbrMaterialLoadResult.NotFound;
                    }
                    else
                    {
                        // The builder is only created once a workflow is known, so on the NotFound
                        // path it stays null and the catch has nothing to dispose.
                        builder = PbrMaterialLoadHelper.CreateMaterialBuilderForWorkflow(workflowType);
                        foreach (GLPbrTextureSlotType mapSlotType in builder.SupportedMaps)
                        {
                            TryLoadMapFromZip(zipArchive, builder, mapSlotType);
                        }
                        materialLoadResult = FinalizeBuild(builder);
                    }
                    return materialLoadResult;
                });
            }
            catch
            {
                // Textures loaded before the failure are released here, then the exception is
                // rethrown unchanged to the caller.
                builder?.DisposeTextures();
                throw;
            }
        }

        public async Task<PbrMaterialLoadResult> LoadAsync(FilePath filePath, SBSImageSize size, CancellationToken cancellation)
        {
            IGLPbrMaterialBuilder builder = null;
            try
            {
                return await mFileSystem.OpenZipArchiveForReadingAsync(filePath, async (zipArchive) =>
                {
                    // Depending on the presence of metalRoughness or specularGlossiness map, select a new builder for the workflow
                    PbrMaterialLoadResult materialLoadResult = null;
                    var workflowType = SelectWorkflowType(zipArchive);
                    if (workflowType == SBSWorkflowType.None)
                    {
                        materialLoadResult = PbrMaterialLoadResult.NotFound;
                    }
                    else
                    {
                        builder = PbrMaterialLoadHelper.CreateMaterialBuilderForWorkflow(workflowType);
                        // Maps are loaded one at a time, awaiting each, so only one entry stream
                        // of the archive is read at once.
                        foreach (var mapSlotType in builder.SupportedMaps)
                        {
                            await TryLoadMapFromZipAsync(zipArchive, builder, mapSlotType);
                        }
                        materialLoadResult = FinalizeBuild(builder);
                    }
                    return materialLoadResult;
                });
            }
            catch
            {
                builder?.DisposeTextures();
                throw;
            }
        }


        // BUILD METHODS
        // ================================
        // FinalizeBuild completes the process and builds the material if it can, or returns a result with the list of essential maps for which needed files (or filenames) were not supplied.

        private PbrMaterialLoadResult FinalizeBuild(IGLPbrMaterialBuilder builder)
        {
            // If all the maps the builder needs were not supplied, return a PbrMaterialLaodResult with the list of missing maps
            // Otherwise, the result has the built material
            PbrMaterialLoadResult materialLoadResult;
            // When required maps are missing, the partly filled builder's textures are disposed
            // here because no material will own them.
            if (builder.RequiresMoreMaps)
            {
                materialLoadResult = PbrMaterialLoadResult.WithMissingMaps(builder.GetMissingRequiredMaps());
                builder.DisposeTextures();
            }
            else
            {
                var material = builder.Build();
                materialLoadResult = PbrMaterialLoadResult.Successful(material);
            }
            return materialLoadResult;
        }

        /// <summary>
        /// Metal/roughness is checked first, so an archive holding files for both workflows is
        /// always loaded as metal/roughness.
        /// </summary>
        private SBSWorkflowType SelectWorkflowType(ZipArchive zipArchive)
        {
            // Check for metalRoughness maps
            if (zipArchive.Entries.Any(e => PbrMaterialFromFileSystemHelper.CanUseFileForMap(GLPbrTextureSlotType.Metallic, e.Name)))
            {
                return SBSWorkflowType.MetallicRoughness;
            }
            // See if specularGlossiness types are present
            if (zipArchive.Entries.Any(e => PbrMaterialFromFileSystemHelper.CanUseFileForMap(GLPbrTextureSlotType.Specular, e.Name)))
            {
                return SBSWorkflowType.SpecularGlossiness;
            }
            // None is present, so return
            return SBSWorkflowType.None;
        }

        /// <summary>
        /// Only the first entry whose name matches the slot is used; later matches are ignored, and
        /// a slot with no match is left for FinalizeBuild to report.
        /// </summary>
        private void TryLoadMapFromZip(ZipArchive zipArchive, IGLPbrMaterialBuilder builder, GLPbrTextureSlotType slotType)
        {
            foreach (var entry in zipArchive.Entries)
            {
                var isMatchingFile = PbrMaterialFromFileSystemHelper.CanUseFileForMap(slotType, entry.Name);
                if (isMatchingFile)
                {
                    // The opened entry stream is handed to the builder.
                    builder.WithMapFromStream(entry.Open(), slotType);
                    break;
                }
            }
        }

        private async Task TryLoadMapFromZipAsync(ZipArchive zipArchive, IGLPbrMaterialBuilder builder, GLPbrTextureSlotType slotType)
        {
            foreach (var entry in zipArchive.Entries)
            {
                var isMatchingFile = PbrMaterialFromFileSystemHelper.CanUseFileForMap(slotType, entry.Name);
                if (isMatchingFile)
                {
                    await builder.WithMapFromStreamAsync(entry.Open(), slotType);
                    break;
                }
            }
        }
    }
}
