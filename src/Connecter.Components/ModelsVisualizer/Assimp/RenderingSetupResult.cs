/*
 * Wraps one MaterialsLoadResult, which is assigned once in the constructor and cannot be replaced
 * afterwards because its setter is private.
 */
namespace Connecter.Components.ModelsVisualizer.Assimp
{
    internal class RenderingSetupResult
    {
        public MaterialsLoadResult MaterialsLoadResult { get; private set; }

        public RenderingSetupResult(MaterialsLoadResult materialsLoadResult)
        {
            MaterialsLoadResult = materialsLoadResult;
        }
    }
}
