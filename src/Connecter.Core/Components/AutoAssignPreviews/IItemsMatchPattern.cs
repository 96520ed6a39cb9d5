/*
 * Tests an item file path against an item match pattern.
 */
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews
{
    public interface IItemsMatchPattern : IMatchPattern
    {
        bool IsMatch(FilePath itemPath);
    }
}
