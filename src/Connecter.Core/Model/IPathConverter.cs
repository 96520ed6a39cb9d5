/*
 * Contract for converting a file path, reporting success and the converted path.
 */
using Connecter.IO;

namespace Connecter.Model
{
    public interface IPathConverter
    {
        bool TryConvertFilePath(FilePath path, out FilePath result);
    }
}
