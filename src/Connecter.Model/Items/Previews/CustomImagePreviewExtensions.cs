using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Previews
{
    /// <summary>
    /// Rebases a cached custom preview when its repository moves: the part of the path under
    /// directoryPath is kept and put under with (as the stored PreviewEntity does), inside the
    /// transaction that carries the move.
    /// </summary>
    internal static class CustomImagePreviewExtensions
    {
        public static void ReplaceDirectoryPath(this CustomImagePreview preview, ITransaction transaction, DirectoryPath directoryPath, DirectoryPath with)
        {
            preview.ChangeFilePath(transaction, preview.FilePath.ReplaceDirectory(directoryPath, with));
        }
    }
}
