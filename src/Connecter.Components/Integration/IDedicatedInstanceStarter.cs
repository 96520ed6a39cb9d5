/*
 * Contract for starting a dedicated instance asynchronously from an executable path plus
 * additional data, returning a start result.
 */
namespace Connecter.Components.Integration
{
  using System.Threading.Tasks;

  using Connecter.IO;

  internal interface IDedicatedInstanceStarter
  {
    Task<StartDedicatedInstanceResult> StartAsync(FilePath exeFilePath, IDedicatedInstanceStarterAdditionalData additionalData);
  }
}
