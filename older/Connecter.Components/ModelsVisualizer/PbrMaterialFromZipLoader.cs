/*
 * Loads a PBR material from the entries of a zip archive, following the same steps as the
 * directory loader but without a material-name filter. The archive and its underlying file stream
 * stay open for the whole LoadAsync call, because every map is read from an entry stream and
 * awaited before the using blocks close them. Results and texture cleanup match the directory
 * loader: NotFound, missing maps with the loaded textures disposed, or a built material.
 */
#region Dependecies

using System;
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
    class PbrMaterialFromZipLoader
    {
        private readonly IFileSystem mFileSystem;

        #region Constructor

        public PbrMaterialFromZipLoader(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        #endregion

        #region Public methods

        public async Task<PbrMaterialLoadResult> LoadAsync(FilePath filePath, SBSImageSize size, CancellationToken cancellation)
        {
            IGLPbrMaterialBuilder builder = null;
            try
            {
                // FileShare.Read lets other readers open the zip while it is being loaded but
                // keeps writers out.
                using (var zipFileStream = mFileSystem.OpenFileStream(filePath.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var zipArchive = new System.IO.Compression.ZipArchive(zipFileStream))
                    {
                        var workflowType = SelectWorkflowType(zipArchive);

                        if (workflowType == SBSWorkflowType.Undefined)
                            return PbrMaterialLoadResult.NotFound;

                        builder = PbrMaterialLoadHelper.CreateMaterialBuilderForWorkflow(workflowType);

                        foreach (var slotType in builder.SupportedMaps)
                        {
                            await TryLoadMapFromZipAsync(zipArchive, builder, slotType);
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

                        // Returning from inside the using blocks disposes the archive and then the
                        // file stream, which happens only after every entry read has been awaited.
                        return loadResult;
                    }
                }
            }
            catch (Exception)
            {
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

        private SBSWorkflowType SelectWorkflowType(System.IO.Compression.ZipArchive zipArchive)
        {
            // ZipArchiveEntry.Name is the last path segment, so maps inside subfolders of the
            // archive match too; as in the directory loader, a specular entry takes precedence
            // over an albedo one.
            if (zipArchive.Entries.Any(e => PbrMaterialFromFileSystemHelper.CanUseFileForMap(GLPbrTextureSlotType.Specular, e.Name)))
            {
                return SBSWorkflowType.Specular;
            }

            if (zipArchive.Entries.Any(e => PbrMaterialFromFileSystemHelper.CanUseFileForMap(GLPbrTextureSlotType.Albedo, e.Name)))
            {
                return SBSWorkflowType.MetallicRoughness;
            }

            return SBSWorkflowType.Undefined;
        }

        private async Task TryLoadMapFromZipAsync(System.IO.Compression.ZipArchive zipArchive, IGLPbrMaterialBuilder builder, GLPbrTextureSlotType slotType)
        {
            foreach (var entry in zipArchive.Entries)
            {
                if (!PbrMaterialFromFileSystemHelper.CanUseFileForMap(slotType, entry.Name))
                    continue;

                // Entries are tried in archive order and the first one that fits the slot is used,
                // whatever its base name is.
                await builder.WithMapFromStreamAsync(entry.Open(), slotType);
                break;
            }
        }

        #endregion
    }
}
