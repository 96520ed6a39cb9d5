/*
 * Carries the file path for which GenerateNativePreviewAction builds a preview; the path is set
 * once, in the constructor.
 */
using Connecter.IO;

namespace Connecter.Model.Items.Previews
{
    class GenerateNativePreviewActionParams
    {
        public FilePath FilePath { get; private set; }

        public GenerateNativePreviewActionParams(FilePath filePath)
        {
            FilePath = filePath;
        }
    }
}
