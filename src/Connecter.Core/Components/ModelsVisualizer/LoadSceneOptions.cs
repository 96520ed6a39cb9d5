namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Options that skip inputs, presets, or both when a scene is loaded. The last three say what
    /// the load is for: a thumbnail (material icon only), the original material (its parameters),
    /// or a chosen geometry (both).
    /// </summary>
    public enum LoadSceneOptions
    {
        None,
        IgnoreInputs,
        IgnorePresets,
        IgnoreInputsAndPresets,
        GenerateThumbnails,
        LoadOriginalMaterial,
        LoadSelectedGeometry
    }
}
