/*
 * Carries the dedicated Cinema4D executable path that Cinema4DComponentSettingsProvider stores and
 * reads back as JSON.
 */
namespace Connecter.Components.Integration.Cinema4D
{
    class DedicatedCinema4DInstanceConfiguration
    {
        public string ExeFileFullPath { get; set; }

        public DedicatedCinema4DInstanceConfiguration()
        {
        }

        public DedicatedCinema4DInstanceConfiguration( string exeFileFullPath )
        {
            ExeFileFullPath = exeFileFullPath;
        }
    }
}
