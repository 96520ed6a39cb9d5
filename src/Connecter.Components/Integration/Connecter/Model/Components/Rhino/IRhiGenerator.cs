/*
 * Contract for generating Rhi output asynchronously for a given file path.
 */
namespace Connecter.Model.Components.Rhino
{
  using Connecter.IO;
  using System.Threading.Tasks;

  internal interface IRhiGenerator
  {
    Task GenerateRhiAsync(FilePath filePath);
  }
}
