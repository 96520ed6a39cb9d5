/*
 * Holds the editable Cinema4D command-line arguments; the default equals Cinema4DStarter's
 * fallback string.
 */
namespace Connecter.Components.Integration.Cinema4D
{
    class Cinema4DStartSettings
    {
        public string CommandLineArgs { get; set; }

        public Cinema4DStartSettings()
        {
            CommandLineArgs = "-nogui -dc_dedicated";
        }
    }
}
