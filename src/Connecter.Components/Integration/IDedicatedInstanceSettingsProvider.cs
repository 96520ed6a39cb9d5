/*
 * Exposes a readable and writable executable file path for a dedicated instance.
 */
namespace Connecter.Components.Integration
{
  using Connecter.IO;

  internal interface IDedicatedInstanceSettingsProvider
  {
    FilePath ExeFilePath { get; set; }
  }
}
