using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Sybelio.FileFormats.Substance
{
    /// <summary>
    /// Reads the materials of Substance archives (.sbsar) and renders their outputs through the
    /// native library. Everything the library returns is copied into managed objects and then
    /// released.
    /// </summary>
    public class SBSARFileReader
    {
        public IEnumerable<SBSMaterialMetadata> GetMaterials(string fileName)
        {
            return GetMaterials(fileName, SBSMaterialOptions.None);
        }

        public IEnumerable<SBSMaterialMetadata> GetMaterials(string fileName, SBSMaterialOptions options)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Cannot read materials of " + fileName + ". File doesn't exist!", fileName);

            var result = ManagedWrapper.GetMaterials(fileName, options);
            return ReadMaterials(result, fileName);
        }

        public IEnumerable<SBSMaterialMetadata> GetMaterials(Stream stream)
        {
            byte[] data;
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                data = memoryStream.ToArray();
            }

            var result = ManagedWrapper.GetMaterialsFromBytes(data, data.Length, SBSMaterialOptions.None);
            return ReadMaterials(result, null);
        }

        public Task<IEnumerable<SBSMaterialMetadata>> GetMaterialsAsync(string fileName)
        {
            return GetMaterialsAsync(fileName, SBSMaterialOptions.None, CancellationToken.None);
        }

        public Task<IEnumerable<SBSMaterialMetadata>> GetMaterialsAsync(string fileName, CancellationToken cancellation)
        {
            return GetMaterialsAsync(fileName, SBSMaterialOptions.None, cancellation);
        }

        public Task<IEnumerable<SBSMaterialMetadata>> GetMaterialsAsync(string fileName, SBSMaterialOptions options, CancellationToken cancellation)
        {
            return Task.Run(() => GetMaterials(fileName, options), cancellation);
        }

        public Task<IEnumerable<SBSMaterialMetadata>> GetMaterialsAsync(Stream stream)
        {
            return Task.Run(() => GetMaterials(stream));
        }

        /// <summary>
        /// Renders the material's outputs as 8-bit RGBA images of the given size. The generation
        /// options decide how many processor cores the rendering may take.
        /// </summary>
        public IEnumerable<SBSOutputImage> GetOutputImages(SBSMaterialMetadata material, SBSImageSize size, SBSWorkflowType workflowType, SBSImageGenerationOptions options)
        {
            return GetOutputImages(material, size, null, workflowType, options);
        }

        public IEnumerable<SBSOutputImage> GetOutputImages(SBSMaterialMetadata material, SBSImageSize size, SBSMaterialPreset preset, SBSWorkflowType workflowType, SBSImageGenerationOptions options)
        {
            if (material.FilePath == null)
                throw new InvalidOperationException("The material was not read from a file");

            var side = (int)size;
            var randomSeed = material.Inputs.FirstOrDefault(i => i.IsRandomSeed);
            var inputs = new SBSMaterialInputNative[0];

            var result = ManagedWrapper.GetOutputImages(
                material.FilePath,
                material.PackageUrl,
                SBSPixelFormat.RGBA8,
                side,
                side,
                workflowType,
                GetCoresCount(options),
                preset != null ? preset.Label : null,
                randomSeed != null ? randomSeed.ValueAsInt : 0,
                inputs.Length,
                inputs,
                true);

            try
            {
                return ReadOutputImages(result.OutputImages, material, SBSPixelFormat.RGBA8);
            }
            finally
            {
                ManagedWrapper.ReleaseOutputImages(result);
            }
        }

        /// <summary>
        /// Renders the outputs of prms.Material from the archive at filePath: the given inputs and
        /// preset are applied, images come in prms.ImageFormat, and the inputs after rendering are
        /// read back only when prms.ReturnModifiedInputs is set.
        /// </summary>
        public GetOutputImagesResult GetOutputImages(string filePath, GetOutputImagesParams prms)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException("Cannot render outputs of " + filePath + ". File doesn't exist!", filePath);

            var side = (int)prms.Size;
            var randomSeed = prms.Material.Inputs.FirstOrDefault(i => i.IsRandomSeed);
            var inputs = (prms.Inputs ?? Enumerable.Empty<SBSMaterialInput>())
                .Select(i => new SBSMaterialInputNative { ID = i.Metadata.ID, Value = i.ValueAsString })
                .ToArray();

            var result = ManagedWrapper.GetOutputImages(
                filePath,
                prms.Material.PackageUrl,
                prms.ImageFormat,
                side,
                side,
                prms.RequestedWorkflowType,
                GetCoresCount(prms.ImageOptions),
                prms.Preset != null ? prms.Preset.Label : null,
                randomSeed != null ? randomSeed.ValueAsInt : 0,
                inputs.Length,
                inputs,
                true);

            try
            {
                var images = ReadOutputImages(result.OutputImages, prms.Material, prms.ImageFormat);
                var modifiedInputs = prms.ReturnModifiedInputs
                    ? ReadArray<SBSInputMetadataNative>(result.Inputs, result.InputsCount).Select(ReadInput).ToArray()
                    : new SBSMaterialInputMetadata[0];
                return new GetOutputImagesResult(images, modifiedInputs);
            }
            finally
            {
                ManagedWrapper.ReleaseOutputImages(result);
            }
        }

        public Task<GetOutputImagesResult> GetOutputImagesAsync(string filePath, GetOutputImagesParams prms)
        {
            return GetOutputImagesAsync(filePath, prms, CancellationToken.None);
        }

        public Task<GetOutputImagesResult> GetOutputImagesAsync(string filePath, GetOutputImagesParams prms, CancellationToken cancellation)
        {
            return Task.Run(() => GetOutputImages(filePath, prms), cancellation);
        }

        public Task<IEnumerable<SBSOutputImage>> GetOutputImagesAsync(SBSMaterialMetadata material, SBSImageSize size, SBSWorkflowType workflowType, SBSImageGenerationOptions options, CancellationToken cancellation)
        {
            return Task.Run(() => GetOutputImages(material, size, null, workflowType, options), cancellation);
        }

        public Task<IEnumerable<SBSOutputImage>> GetOutputImagesAsync(SBSMaterialMetadata material, SBSImageSize size, SBSMaterialPreset preset, SBSWorkflowType workflowType, SBSImageGenerationOptions options, CancellationToken cancellation)
        {
            return Task.Run(() => GetOutputImages(material, size, preset, workflowType, options), cancellation);
        }

        /// <summary>
        /// Low usage takes one core, mid usage half of them, full usage all.
        /// </summary>
        internal static int GetCoresCount(SBSImageGenerationOptions options)
        {
            var cores = Environment.ProcessorCount;
            switch (options)
            {
                case SBSImageGenerationOptions.LowResourceUsage:
                    return 1;
                case SBSImageGenerationOptions.MidResourceUsage:
                    return Math.Max(1, cores / 2);
                default:
                    return cores;
            }
        }

        private static IEnumerable<SBSMaterialMetadata> ReadMaterials(SBSFileMetadataNative result, string fileName)
        {
            try
            {
                return ReadArray<SBSMaterialMetadataNative>(result.Materials, result.MaterialsCount)
                    .Select(m => ReadMaterial(m, fileName))
                    .ToArray();
            }
            finally
            {
                ManagedWrapper.ReleaseResult(result);
            }
        }

        private static SBSMaterialMetadata ReadMaterial(SBSMaterialMetadataNative native, string fileName)
        {
            var outputs = ReadArray<SBSOutputMetadataNative>(native.Outputs, native.OutputsCount)
                .Select(o => new SBSMaterialOutputMetadata(o.ID, new SBSOutputType(Marshal.PtrToStringAnsi(o.Type))))
                .ToArray();

            var inputs = ReadArray<SBSInputMetadataNative>(native.Inputs, native.InputsCount)
                .Select(ReadInput)
                .ToArray();

            var material = new SBSMaterialMetadata(fileName, Marshal.PtrToStringAnsi(native.Label), Marshal.PtrToStringAnsi(native.PakageUrl), outputs, inputs);

            material.Presets = ReadArray<SBSPresetNative>(native.Presets, native.PresetsCount)
                .Select(p => new SBSMaterialPreset(material, Marshal.PtrToStringAnsi(p.Label)))
                .ToArray();

            return material;
        }

        private static SBSMaterialInputMetadata ReadInput(SBSInputMetadataNative native)
        {
            var enumValues = ReadArray<SBSMaterialInputEnumValueNative>(native.EnumValues, native.EnumValuesCount)
                .Select(v => new SBSMaterialInputEnumValue(Marshal.PtrToStringAnsi(v.Label), v.Value))
                .ToArray();

            return new SBSMaterialInputMetadata(
                native.ID,
                Marshal.PtrToStringAnsi(native.Group),
                Marshal.PtrToStringAnsi(native.Label),
                (InputWidget)native.GuiWidget,
                (SubstanceIOType)native.Type,
                Marshal.PtrToStringAnsi(native.ValueAsString),
                Marshal.PtrToStringAnsi(native.MinValue),
                Marshal.PtrToStringAnsi(native.MaxValue),
                native.SliderStep,
                native.SliderClamp,
                enumValues);
        }

        /// <summary>
        /// Copies each image's pixels out of native memory; an output the material doesn't list is
        /// kept with the Unknown type.
        /// </summary>
        private static IEnumerable<SBSOutputImage> ReadOutputImages(SBSOutputImagesNative images, SBSMaterialMetadata material, SBSPixelFormat format)
        {
            return ReadArray<SBSOutputImageNative>(images.Images, images.ImagesCount)
                .Select(i =>
                {
                    var pixels = new byte[i.Size];
                    if (i.Size > 0)
                        Marshal.Copy(i.Data, pixels, 0, i.Size);

                    var output = material.Outputs.FirstOrDefault(o => o.ID == i.OutputID)
                        ?? new SBSMaterialOutputMetadata(i.OutputID, SBSOutputType.Unknown);

                    return new SBSOutputImage(output, (int)i.Width, (int)i.Height, format, pixels);
                })
                .ToArray();
        }

        private static T[] ReadArray<T>(IntPtr first, int count) where T : struct
        {
            var items = new T[Math.Max(0, count)];
            var itemSize = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = (T)Marshal.PtrToStructure(first + i * itemSize, typeof(T));
            }
            return items;
        }
    }
}
