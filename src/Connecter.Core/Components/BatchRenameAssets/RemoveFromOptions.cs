/*
 * Start of a removal: Position (0, the default) or After (1).
 */
namespace Connecter.Components.BatchRenameAssets
{
    public enum RemoveFromOptions
    {
        Position = 0,
        After = 1
    }
}
