/*
 * Declares descriptors for two rendering parameters: a public boolean checkbox for showing the
 * environment and a float spinner for the environment rotation.
 */
namespace Connecter.Components.ModelsVisualizer
{
    internal static class PBRRenderingSettingsParams
    {
        public static readonly ParameterDescriptor ShowEnvironmentParamDescriptor = new ParameterDescriptor(
            "ShowEnvironment",
            "Show Environment",
            ParamType.Bool,
            ParamUIMode.Public,
            ParamUIControlType.Checkbox);

        public static readonly ParameterDescriptor EnvironmentRotationParamDescriptor = new ParameterDescriptor(
            "EnvironmentRotation", 
            "Environment Rotation",
            ParamType.Float, 
            ParamUIMode.ID,
            ParamUIControlType.Spinner);
    }
}
