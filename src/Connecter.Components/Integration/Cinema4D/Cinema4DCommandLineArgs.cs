/*
 * Holds the default Cinema 4D command-line string, made of two space-separated switches.
 */
namespace Connecter.Components.Integration.Cinema4D
{
  internal static class Cinema4DCommandLineArgs
  {
    public const string DefaultCommandLineArgs = "-nogui -dc_dedicated";
  }
}
