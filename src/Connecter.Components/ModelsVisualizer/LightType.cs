namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Undefined is first, so default(LightType) is Undefined.
    /// </summary>
    internal enum LightType
    {
        Undefined,
        Directional,
        Point,
        Spot,
        Ambient,
        Area
    }
}
