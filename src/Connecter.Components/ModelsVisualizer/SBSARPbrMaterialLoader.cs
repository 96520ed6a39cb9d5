/*
 * Turns a material from an SBSAR file into an OpenGL PBR material. The sync and async loaders read
 * the file's material list and take the first entry. They pick a workflow from that material's
 * outputs, have the reader render the output images, and pass the images to one shared builder
 * step. The preset loader skips the file read and the workflow choice, and uses the metadata and
 * workflow it is given. The builder step uploads each image as a texture and disposes the uploaded
 * textures when maps are missing, when the built result reports failure, or when an exception is
 * thrown.
 */
using Connecter.IO;
using Sybelio.FileFormats.Substance;
using Sybelio.Graphics;
using Sybelio.OpenGL.PBR;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer
{
    class SBSARPbrMaterialLoader
    {
        /// <summary>
        /// Only the first material in the file is loaded, and a file with no materials throws
        /// NotSupportedException. Cancellation is checked once after the list is read and again per
        /// image in the builder step, but the token is not passed to image generation.
        /// </summary>
        public SBSARPbrMaterialLoadResult Load(FilePath filePath, SBSImageSize size, SBSImageGenerationOptions imageGenerationOptions, CancellationToken cancellation)
        {
            var fileReader = new SBSARFileReader();

            var materials = fileReader.GetMaterials(filePath.FullPath);
            cancellation.ThrowIfCancellationRequested();

            SBSMaterialMetadata material;
            if (materials.Any())
               material = materials.First();
            else throw new NotSupportedException();

            return LoadGlMaterialFromSBSMaterial(material, size, imageGenerationOptions, fileReader, cancellation);
        }

        /// <summary>
        /// Follows the same first-material rule as Load and throws the same exception on an empty
        /// file, but here the token also reaches the reader's material listing and image
        /// generation.
        /// </summary>
        public async Task<SBSARPbrMaterialLoadResult> LoadAsync(FilePath filePath, SBSImageSize size, SBSImageGenerationOptions imageGenerationOptions, CancellationToken cancellation)
        {
            var fileReader = new SBSARFileReader();

            var materials = await fileReader.GetMaterialsAsync(filePath.FullPath, cancellation);
            cancellation.ThrowIfCancellationRequested();

            if (materials.Any() == false)
                throw new NotSupportedException();

            var material = materials.First();

            return await LoadGlMaterialFromSBSMaterialAsync(material, size, imageGenerationOptions, fileReader, cancellation);
        }

        /// <summary>
        /// Uses the caller's workflow type as given, so the Unknown check that returns NotFound in
        /// the other loaders does not happen here.
        /// </summary>
        public async Task<SBSARPbrMaterialLoadResult> LoadWithPresetAsync(SBSMaterialMetadata material, SBSMaterialPreset preset, SBSImageSize size, SBSWorkflowType workflowType, SBSImageGenerationOptions imageGenerationOptions, CancellationToken cancellation)
        {
            var outputImages = Enumerable.Empty<SBSOutputImage>();
            var fileReader = new SBSARFileReader();

            cancellation.ThrowIfCancellationRequested();

            outputImages = await fileReader.GetOutputImagesAsync(material, size, preset, workflowType, imageGenerationOptions, cancellation);

            return LoadGlMaterialFromSBSMaterial(material, workflowType, outputImages, cancellation);
        }

        /// <summary>
        /// Specular takes precedence when both kinds of output exist, so a material with both a
        /// specular edge color output and a base color output yields Specular. Base color alone
        /// yields MetallicRoughness, and neither output yields Unknown.
        /// </summary>
        private SBSWorkflowType SelectWorkflowType(SBSMaterialMetadata material)
        {
            if (material.Outputs.Any(o => o.Type == SBSOutputType.SpecularEdgeColorOutput))
            {
                return SBSWorkflowType.Specular;
            }

            if (material.Outputs.Any(o => o.Type == SBSOutputType.BaseColorOutput))
            {
                return SBSWorkflowType.MetallicRoughness;
            }

            return SBSWorkflowType.Unknown;
        }

        private SBSARPbrMaterialLoadResult LoadGlMaterialFromSBSMaterial(SBSMaterialMetadata material, SBSImageSize size, SBSImageGenerationOptions imageGenerationOptions, SBSARFileReader fileReader, CancellationToken cancellation)
        {
            var workflowType = SelectWorkflowType(material);

            // No builder can be chosen without a known workflow, so the shared NotFound result is
            // returned before any images are generated.
            if (workflowType == SBSWorkflowType.Unknown)
            {
                return SBSARPbrMaterialLoadResult.NotFound;
            }

            var outputImages = fileReader.GetOutputImages(material, size, workflowType, imageGenerationOptions);

            return LoadGlMaterialFromSBSMaterial(material, workflowType, outputImages, cancellation);
        }

        private async Task<SBSARPbrMaterialLoadResult> LoadGlMaterialFromSBSMaterialAsync(
            SBSMaterialMetadata material, SBSImageSize size, SBSImageGenerationOptions imageGenerationOptions, SBSARFileReader fileReader, CancellationToken cancellation)
        {
            var workflowType = SelectWorkflowType(material);

            if (workflowType == SBSWorkflowType.Unknown)
            {
                return SBSARPbrMaterialLoadResult.NotFound;
            }

            var outputImages = await fileReader.GetOutputImagesAsync(material, size, workflowType, imageGenerationOptions, cancellation);

            return LoadGlMaterialFromSBSMaterial(material, workflowType, outputImages, cancellation);
        }

        /// <summary>
        /// Builds the GL material from images that are already rendered, and disposes the uploaded
        /// textures itself on every exit that does not return a successful result.
        /// </summary>
        private SBSARPbrMaterialLoadResult LoadGlMaterialFromSBSMaterial(SBSMaterialMetadata material, SBSWorkflowType workflowType, IEnumerable<SBSOutputImage> outputImages, CancellationToken cancellation)
        {
            var materialBuilder = PbrMaterialLoadHelper.CreateMaterialBuilderForWorkflow(workflowType);

            try
            {
                foreach (var outputImage in outputImages)
                {
                    cancellation.ThrowIfCancellationRequested();

                    // Each image goes into the slot mapped from its output type as 8-bit RGBA
                    // pixels, sized from the image's width and height.
                    materialBuilder.WithMapFromPixels(
                    PbrMaterialLoadHelper.ConvertOutputTypeToTextureSlotType(outputImage.Output.Type),
                    new System.Drawing.Size(outputImage.Width, outputImage.Height),
                    OpenTK.Graphics.OpenGL.PixelFormat.Rgba,
                    OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba,
                    OpenTK.Graphics.OpenGL.PixelType.UnsignedByte,
                    outputImage.Pixels);
                }

                // Textures already uploaded are disposed on this path.
                if (materialBuilder.RequiresMoreMaps)
                {
                    // The missing list is taken before the textures are disposed.
                    var missingResult = SBSARPbrMaterialLoadResult.WithMissingMaps(materialBuilder.GetMissingRequiredMaps());
                    materialBuilder.DisposeTextures();
                    return missingResult;
                }

                var result = SBSARPbrMaterialLoadResult.Successful(materialBuilder.Build(), material);

                // A result that reports failure after Build has its textures released here before
                // it is returned.
                if (result.IsSuccessful == false)
                {
                    materialBuilder.DisposeTextures();
                }

                return result;
            }
            catch (Exception)
            {
                // Any failure, including cancellation between images, frees the textures already
                // uploaded before the exception is rethrown.
                materialBuilder.DisposeTextures();
                throw;
            }
        }
    }
}
