/*
 * Tests a folder path against a folder match pattern.
 */
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews
{
    public interface IFoldersMatchPattern : IMatchPattern
    {
        bool IsMatch(DirectoryPath folderPath);
    }
}
