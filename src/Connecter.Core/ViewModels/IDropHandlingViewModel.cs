/*
 * Flags for being in drop mode and for processing a drop.
 */
namespace Connecter.ViewModels
{
    public interface IDropHandlingViewModel
    {
        bool IsInDropMode { get; }
        bool IsProcessingDrop { get; }
    }
}
