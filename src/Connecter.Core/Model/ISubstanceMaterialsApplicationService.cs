/*
 * Declares a format check and a map export for a file path, with an overload that also takes an
 * IParameterSet.
 */
using Connecter.IO;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public interface ISubstanceMaterialsApplicationService
    {
        bool Supports(FileExtension format);
      
        Task ExportMapsAsync(FilePath filePath);

        Task ExportMapsAsync(FilePath filePath, IParameterSet parameters);
    }
}
