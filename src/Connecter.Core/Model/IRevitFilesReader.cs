using Connecter.IO;
using System.IO;
using System.Threading.Tasks;

namespace Connecter.Model
{
    /// <summary>
    /// Reads Revit version information for family files and project files.
    /// </summary>
    public interface IRevitFilesReader
    {
        /// <summary>
        /// Returns Rfa format version or rvt version file.
        /// </summary>
        Task<GetRevitVersionResult> GetRevitVersionAsync(Stream stream, System.Threading.CancellationToken cancellation);

        /// <summary>
        /// Returns Rfa format version or rvt version file.
        /// </summary>
        Task<GetRevitVersionResult> GetRevitVersionAsync(FilePath filePath, System.Threading.CancellationToken cancellation);
    }

}
