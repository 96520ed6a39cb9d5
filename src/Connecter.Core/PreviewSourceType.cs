/*
 * Where a preview comes from: none, a preview, a path, data or a provider.
 */
namespace Connecter
{
    public enum PreviewSourceType
    {
        None,
        Preview,
        ImageFilePath,
        ImageData,
        AsynImageDataProvider
    }
}
