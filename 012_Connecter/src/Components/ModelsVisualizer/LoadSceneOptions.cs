namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Options that skip inputs, presets, or both when a scene is loaded.
    /// </summary>
    public enum LoadSceneOptions
    {
        None,
        IgnoreInputs,
        IgnorePresets,
        IgnoreInputsAndPresets
    }
}
