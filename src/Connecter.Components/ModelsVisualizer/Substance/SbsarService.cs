/*
 * Fills a channels parameter set for a Substance material and renders the material's output
 * images. FillChannelsParameters prefers the material's inputs in the "Channels" group. When there
 * are none, it adds one checkbox per output, keyed by the output type name. Every descriptor it
 * adds is given the value true. GetOutputImagesAsync builds reader arguments from a size and pixel
 * format, optionally maps caller-set inputs, and asks a new SBSARFileReader for the images.
 */
using Connecter.IO;
using Sybelio.FileFormats.Substance;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer.Substance
{
    static class SbsarService
    {
        public static void FillChannelsParameters(SBSMaterialMetadata material, ParameterSet channelsParameterSet, double groupOrderingPriority = double.MaxValue)
        {
            GroupDescription group = new GroupDescription(
                "Channels",
                groupOrderingPriority);

            FillChannelsParameters(material, group, channelsParameterSet);
        }

        private static void FillChannelsParameters(SBSMaterialMetadata material, GroupDescription group, ParameterSet channelsParameterSet)
        {
            SBSMaterialInputMetadata[] channelsInputs = material.Inputs.Where(i => StringMatcher.ExactMatchNoCase(i.Group, "Channels")).ToArray();

            // Channel inputs take precedence: because of the early return, outputs are never added
            // when any channel input exists.
            if (channelsInputs.Any())
            {
                for (int i = 0; i < channelsInputs.Length; i++)
                {
                    // The loop index is the ordering priority, so descriptors keep the material's
                    // input order; the third channel input, for example, gets priority 2.
                    ParameterDescriptor d = InputMappingService.CreateDescriptor(channelsInputs[i], group, i);
                    channelsParameterSet.Add(d, true);
                }

                return;
            }

            foreach (SBSMaterialOutputMetadata m in material.Outputs)
            {
                // The output type name is the descriptor key. Checking the output's box later
                // means looking it up by this name.
                ParameterDescriptor d = new ParameterDescriptor(
                    m.Type.Name,
                    StringUtil.FirstLetterToUpper(m.Type.Name),
                    ParamType.Bool,
                    ParamUIControlType.Checkbox,
                    group,
                    null);

                channelsParameterSet.Add(d, true);
            }
        }


        public static async Task<GetOutputImagesResult> GetOutputImagesAsync(
            FilePath filePath,
            SBSMaterialMetadata material,
            ExportPixelFormat pixelFormat,
            SbsOutputSize size,
            IParameterSet inputs = null)
        {
            GetOutputImagesParams args = new GetOutputImagesParams(
                    material,
                    size.GetOutputSize())
            {
                ImageFormat = (SBSPixelFormat)pixelFormat
            };
            // Inputs are mapped only when a parameter set is given; otherwise args.Inputs keeps
            // whatever the constructor set.
            if (inputs != null)
            {
                args.Inputs = SBSARParamMapper.CreateInputs(inputs, material.Inputs);
            }

            SBSARFileReader reader = new SBSARFileReader();
            // ConfigureAwait(false) lets the continuation run off the caller's context, so callers
            // must not count on returning to the UI thread.
            return await reader.GetOutputImagesAsync(filePath.FullPath, args).ConfigureAwait(false);
        }
    }
}
