/*
 * Tests an image path against a pattern, with the item path as context.
 */
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews
{
    public interface IImagesMatchPattern : IMatchPattern
    {
        bool IsMatch(FilePath imagePath, FilePath itemPath);
    }
}
