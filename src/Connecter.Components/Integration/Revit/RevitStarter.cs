using System.Diagnostics;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Components.Integration.Revit
{
    /// <summary>
    /// Starts the Revit instance the integration talks to. Revit has no windowless mode and takes
    /// no start settings, so the additional data is not read; the add-in registers its session
    /// once Revit has loaded it.
    /// </summary>
    class RevitStarter : IDedicatedInstanceStarter
    {
        public Task<StartDedicatedInstanceResult> StartAsync(FilePath exeFilePath, IDedicatedInstanceStarterAdditionalData additionalData)
        {
            var startInfo =
                new ProcessStartInfo()
                {
                    UseShellExecute = false,
                    FileName = exeFilePath.FullPath
                };
            var process = Process.Start(startInfo);
            return Task.FromResult(StartDedicatedInstanceResult.Successful(process));
        }
    }
}
