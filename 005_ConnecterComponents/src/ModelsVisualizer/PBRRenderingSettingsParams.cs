namespace Connecter.Components.ModelsVisualizer
{
    internal static class PBRRenderingSettingsParams
    {
        /// <summary>
        /// A public boolean option shown as a checkbox. EnvironmentRotation below is a Single
        /// edited through a number picker.
        /// </summary>
        public static readonly ParameterDescriptor ShowEnvironmentParamDescriptor = new ParameterDescriptor(
            "ShowEnvironment",
            "Show Environment",
            ParamType.Boolean,
            ParamUIMode.Public,
            ParamUIControlType.CheckBox);

        public static readonly ParameterDescriptor EnvironmentRotationParamDescriptor = new ParameterDescriptor(
            "EnvironmentRotation", 
            "Environment Rotation",
            ParamType.Single, 
            ParamUIMode.ID,
            ParamUIControlType.NumberPicker);
    }
}
