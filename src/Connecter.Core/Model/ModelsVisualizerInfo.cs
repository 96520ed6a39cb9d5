/*
 * Constants for the models visualizer: the current renderer versions and its component name.
 */
namespace Connecter.Model
{
  public static class ModelsVisualizerInfo
  {
    public const int AssimpVisualizerVersion = 3;

    public const int SubstanceVisualizerVersion = 9;

    public const string ComponentName = "ModelsVisualizer";
  }
}
