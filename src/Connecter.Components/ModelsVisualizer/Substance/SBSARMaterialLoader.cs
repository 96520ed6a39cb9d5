/*
 * Loads a material from an SBSAR file through SBSARFileReader and turns the images the reader
 * renders into a GL PBR material. There are two entry paths. One takes material options, lists the
 * file's materials and uses only the first, choosing its workflow from the metadata. The other
 * takes metadata the caller already has and uses the workflow in the load params. Both request the
 * output images, feed each image with a recognised slot into a builder made for the workflow, fill
 * missing required maps with defaults, and return either a successful result or one listing the
 * maps still missing. The sync and async methods mirror each other, and LoadedTextures keeps
 * growing across every load made on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.IO;
using Sybelio.FileFormats.Images;
using Sybelio.FileFormats.Substance;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer.Substance
{
    internal class SBSARMaterialLoader
    {
        private readonly IDefaultTextureProvider mDefaultTextureProvider;
        private readonly MaterialLoadOptions mLoadOptions;
        /// <summary>
        /// Filled only when LoadTexturesIntoSlots is set, and never cleared, so textures from
        /// earlier loads stay listed after later ones.
        /// </summary>
        private readonly List<PbrTextureSlotSource> mLoadedTextures;

        public IEnumerable<PbrTextureSlotSource> LoadedTextures
        {
            get { return mLoadedTextures; }
        }

        /// <summary>
        /// Falls back to the shared DefaultTexturesProvider.Instance for filling missing required
        /// maps.
        /// </summary>
        public SBSARMaterialLoader(MaterialLoadOptions loadOptions)
            : this(DefaultTexturesProvider.Instance, loadOptions)
        { }

        public SBSARMaterialLoader(IDefaultTextureProvider defaultTextureProvider, MaterialLoadOptions loadOptions)
        {
            mLoadOptions = loadOptions;
            mDefaultTextureProvider = defaultTextureProvider;
            mLoadedTextures = new List<PbrTextureSlotSource>();
        }

        /// <summary>
        /// Returns MaterialNotFound when the file yields no materials. Cancellation is checked once
        /// after listing and before any images are generated; the image request itself is made
        /// without the token.
        /// </summary>
        public SBSARMaterialLoadResult Load(FilePath filePath, SBSMaterialOptions materialOptions, SBSARMaterialLoadParams loadParams, CancellationToken cancellation)
        {
            var fileReader = new SBSARFileReader();
            var materials = fileReader.GetMaterials(filePath.FullPath, materialOptions);
            
            cancellation.ThrowIfCancellationRequested();

            if (!materials.Any())
                return SBSARMaterialLoadResult.MaterialNotFound;

            var firstMaterial = materials.First();

            return LoadGlMaterialFromSBSMaterial(filePath, fileReader, firstMaterial, loadParams, cancellation);
        }

        /// <summary>
        /// Skips workflow selection and trusts loadParams.WorkflowType, so this path never returns
        /// WorkflowNotRecognized.
        /// </summary>
        public SBSARMaterialLoadResult Load(FilePath filePath, SBSMaterialMetadata material, SBSARMaterialLoadParams loadParams, CancellationToken cancellation)
        {
            var fileReader = new SBSARFileReader();

            cancellation.ThrowIfCancellationRequested();

            var outputParam = loadParams.ToGetOutputImagesParams(material);
            var getOutputImagesResult = fileReader.GetOutputImages(filePath.FullPath, outputParam);

            return LoadGlMaterialFromSBSMaterial(material, loadParams.WorkflowType, getOutputImagesResult, cancellation);
        }
        
        /// <summary>
        /// Unlike the sync overload, the token reaches the reader both while listing materials and
        /// while generating images.
        /// </summary>
        public async Task<SBSARMaterialLoadResult> LoadAsync(FilePath filePath, SBSMaterialOptions materialOptions, SBSARMaterialLoadParams loadParams, CancellationToken cancellation)
        {
            var fileReader = new SBSARFileReader();
            var materials = await fileReader.GetMaterialsAsync(filePath.FullPath, materialOptions, cancellation);

            cancellation.ThrowIfCancellationRequested();

            if (!materials.Any())
                return SBSARMaterialLoadResult.MaterialNotFound;

            var firstMaterial = materials.First();

            return await LoadGlMaterialFromSBSMaterialAsync(filePath, fileReader, firstMaterial, loadParams, cancellation);
        }

        /// <summary>
        /// Async counterpart of the metadata overload; only image generation is awaited, and the GL
        /// material is then built synchronously.
        /// </summary>
        public async Task<SBSARMaterialLoadResult> LoadAsync(FilePath filePath, SBSMaterialMetadata material, SBSARMaterialLoadParams loadParams, CancellationToken cancellation)
        {
            var fileReader = new SBSARFileReader();

            cancellation.ThrowIfCancellationRequested();

            var outputParam = loadParams.ToGetOutputImagesParams(material);
            var getOutputImagesResult = await fileReader.GetOutputImagesAsync(filePath.FullPath, outputParam, cancellation);

            return LoadGlMaterialFromSBSMaterial(material, loadParams.WorkflowType, getOutputImagesResult, cancellation);
        }

        /// <summary>
        /// Rejects the material before any images are generated when its metadata maps to no known
        /// PBR workflow.
        /// </summary>
        private SBSARMaterialLoadResult LoadGlMaterialFromSBSMaterial(FilePath filePath, SBSARFileReader fileReader, SBSMaterialMetadata material, SBSARMaterialLoadParams loadParams, CancellationToken cancellation)
        {
            var workflowType = SBSPbrWorkflowTypeSelector.Select(material);

            if (workflowType == SBSWorkflowType.None)
                return SBSARMaterialLoadResult.WorkflowNotRecognized;

            var outputParam = loadParams.ToGetOutputImagesParams(material);
            var getOutputImagesResult = fileReader.GetOutputImages(filePath.FullPath, outputParam);

            return LoadGlMaterialFromSBSMaterial(material, workflowType, getOutputImagesResult, cancellation);
        }

        private async Task<SBSARMaterialLoadResult> LoadGlMaterialFromSBSMaterialAsync(FilePath filePath, SBSARFileReader fileReader, SBSMaterialMetadata material, SBSARMaterialLoadParams loadParams, CancellationToken cancellation)
        {
            var workflowType = SBSPbrWorkflowTypeSelector.Select(material);

            if (workflowType == SBSWorkflowType.None)
                return SBSARMaterialLoadResult.WorkflowNotRecognized;

            var outputParam = loadParams.ToGetOutputImagesParams(material);
            var getOutputImagesResult = await fileReader.GetOutputImagesAsync(filePath.FullPath, outputParam, cancellation);

            return LoadGlMaterialFromSBSMaterial(material, workflowType, getOutputImagesResult, cancellation);
        }

        /// <summary>
        /// Each image is checked against cancellation before being processed, and images whose
        /// output type maps to Unknown are skipped. The finally block disposes the builder whether
        /// Build succeeds, a slot throws or cancellation interrupts the loop; result stays null
        /// only when an exception escapes.
        /// </summary>
        private SBSARMaterialLoadResult LoadGlMaterialFromSBSMaterial(SBSMaterialMetadata material, SBSWorkflowType workflowType, GetOutputImagesResult getOutputImagesResult, CancellationToken cancellation)
        {
            SBSARMaterialLoadResult result = null;
            var builder = PbrMaterialLoadHelper.CreateMaterialBuilderForWorkflow(workflowType);

            try
            {
                foreach (var outputImage in getOutputImagesResult.Images)
                {
                    cancellation.ThrowIfCancellationRequested();

                    var slotType = outputImage.Output.Type.ToGLPbrTextureSlotType();

                    if (slotType != GLPbrTextureSlotType.Unknown)
                    {
                        // The GL map receives the possibly flipped pixels from GetPixels as width
                        // × height RGBA bytes, while the bitmap recorded in LoadedTextures is
                        // built from the unflipped outputImage.Pixels.
                        builder.WithMapFromPixels(slotType, new Size(outputImage.Width, outputImage.Height), PixelFormat.Rgba, PixelInternalFormat.Rgba, PixelType.UnsignedByte, GetPixels(outputImage));
                        if(mLoadOptions.LoadTexturesIntoSlots)
                            mLoadedTextures.Add(PbrTextureSlotSource.FromBitmap(slotType.ToPbrSlotType()
                                ,BitmapSourceFactory.FromRgba8bppPixels(outputImage.Pixels, outputImage.Width, outputImage.Height)));
                    }
                }

                result = FinalizeBuild(material, builder, getOutputImagesResult.Inputs);
            }
            finally
            {
                builder?.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Flips rows with 32 bits per pixel when FlipImagesVertically is set. If the flip throws,
        /// the exception is swallowed and the original unflipped array is returned, so the load
        /// carries on.
        /// </summary>
        private byte[] GetPixels(SBSOutputImage outputImage)
        {
            var pixels = outputImage.Pixels;

            if (mLoadOptions.FlipImagesVertically)
            {
                try
                {
                    pixels = ImageService.FlipYAxis(pixels, outputImage.Width, outputImage.Height, 32);
                }
                catch (Exception)
                {}
            }
            return pixels;
        }

        /// <summary>
        /// Defaults are filled before RequiresMoreMaps is checked. For example, if two required
        /// maps are missing and the provider has a texture for only one, the result is
        /// WithMissingMaps naming the one left. The modified inputs pass through unchanged into a
        /// successful result.
        /// </summary>
        private SBSARMaterialLoadResult FinalizeBuild(SBSMaterialMetadata material, IGLPbrMaterialBuilder builder, IEnumerable<SBSMaterialInputMetadata> modififedInputs)
        {
            SBSARMaterialLoadResult result = null;

            FillDefaultTexturesIfNecessary(builder);

            if (builder.RequiresMoreMaps)
            {
                result = SBSARMaterialLoadResult.WithMissingMaps(builder.GetMissingRequiredMaps());
            }
            else
            {
                result = SBSARMaterialLoadResult.Successful(builder.Build(), material, modififedInputs);
            }

            return result;
        }

        /// <summary>
        /// Only required maps that are still missing are considered. A slot for which the provider
        /// returns null stays empty and is later reported as missing.
        /// </summary>
        private void FillDefaultTexturesIfNecessary(IGLPbrMaterialBuilder builder)
        {
            var missingRequiredMaps = builder.GetMissingRequiredMaps();

            foreach (var slotType in missingRequiredMaps)
            {
                var defaultTexture = mDefaultTextureProvider.GetDefaultTexture(slotType.ToPbrSlotType());
                if (defaultTexture != null)
                {
                    builder.WithMap(slotType, defaultTexture);
                }
            }
        }
    }
}
