/*
 * Holds the result of loading textures during rendering environment setup; it is fixed at
 * construction.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public class RenderingEnvironmentSetupResult
    {
        public TexturesLoadResult TexturesLoadResult { get; private set; }

        public RenderingEnvironmentSetupResult(TexturesLoadResult texturesLoadResult)
        {
            TexturesLoadResult = texturesLoadResult;
        }
    }
}
