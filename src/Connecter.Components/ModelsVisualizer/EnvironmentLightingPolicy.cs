using System.Linq;
using Connecter.Components.ModelsVisualizer.PBR;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Decides whether HDR environment lighting can be used.
    /// </summary>
    internal static class EnvironmentLightingPolicy
    {
        /// <summary>
        /// determines if HDR lighting can be used or not
        /// </summary>
        /// <returns>true if HDR lighting can be used</returns>
        public static bool CanUseHDRLighting()
        {
            // An explicit UseHDRLighting or DisableHDRLighting setting wins. Any other mode falls through to the
            // GPU check.
            if (PBR.PBRDefaultRenderingSettings.EnvironmentLightingMode == EnvironmentLightingMode.UseHDRLighting)
                return true;

            if (PBR.PBRDefaultRenderingSettings.EnvironmentLightingMode == EnvironmentLightingMode.DisableHDRLighting)
                return false;

            var gpus = EnvironmentService.GetGPUInfoList();
            // At least one GPU must report more than 512 MB, so exactly 512 fails. An empty GPU
            // list gives false.
            return gpus.Any(gpuInfo =>  gpuInfo.GetRAMInMB() > 512);
        }
    }
}
