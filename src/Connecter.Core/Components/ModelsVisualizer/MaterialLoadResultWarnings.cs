/*
 * Warnings a material load can report; None is the default value 0.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public enum MaterialLoadResultWarnings
    {
        None,
        HasIgnoredFiles
    }
}
