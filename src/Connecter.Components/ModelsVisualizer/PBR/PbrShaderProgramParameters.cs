/*
 * String names for PBR shader program parameters: texture and image-based lighting maps, then
 * workflow, height, light arrays, environment rotation, transform matrices, camera position and
 * parallax. Several member names differ from their values, and only the values reach code that
 * reads them.
 */
namespace Connecter.Components.ModelsVisualizer.PBR
{                                        
    internal static class PbrShaderProgramParameters
    {
        #region Texture maps
        public const string AlbedoMap = "albedoMap";
        public const string NormalMap = "normalMap";
        public const string MetallicMap = "metallicMap";
        /// <summary>
        /// RoughtnessMap's value is "roughnessMap" and AmbientOcclussion's value is "aoMap", so
        /// searching for a member name's text will not find its string.
        /// </summary>
        public const string RoughtnessMap = "roughnessMap";
        public const string AmbientOcclussion = "aoMap";
        public const string HeightMap = "heightMap";
        public const string OpacityMap = "opacityMap";
        public const string IrradianceMap = "irradianceMap";
        public const string PrefilterMap = "prefilterMap";
        public const string BrdfIntegrationMap = "brdfIntegrationMap";
        #endregion

        #region Other parameters
        public const string MetallicWorkflow = "metallicWorkflow";
        public const string UseIBL = "useIBL";
        public const string HeightScale = "heightScale";
        public const string LightsCount = "lightsCount";
        /// <summary>
        /// Light data uses parallel names: LightsCount plus positions, attenuations, colors and
        /// intensities, the last under the lowercase member lightIntensities.
        /// </summary>
        public const string LightPositions = "lightPositions";
        public const string LightAttenuations = "lightAttenuations";
        public const string LightColors = "lightColors";
        public const string lightIntensities = "lightIntensities";
        public const string EnvRotation = "envRotation";
        public const string ModelToWorld = "modelToWorld";
        public const string WorldToView = "worldToView";
        public const string Projection = "projection";
        public const string NormalModelToWorld = "normalModelToWorld";
        public const string CameraPosition = "cameraPosition";
        public const string EnableParallax = "enableParallax";
        #endregion
    }
}
