/*
 * Contract for a scene renderer: load a scene, set up the viewport and materials, render frames
 * into a bitmap, then unload. Also defines the material activation outcome.
 */
using Assimp;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace FilePreviewGeneratorLibrary
{
    internal interface ISceneRenderer
    {
        void LoadScene(Scene scene, string sceneFileFullPath);

        void UnloadScene();

        RenderingEnvironmentSetupResult SetupRenderingEnvironment(Size viewportSize);

        void RenderFrame(PreviewGenerationContext context, ref WriteableBitmap bitmap);
    }

    internal enum LoadMaterialResult
    {
        TexturesLoaded = 0,
        NoTexturesLoaded = 1
    }
}
