/*
 * Empty bus message that is sent when the tooltip becomes visible.
 */
namespace Connecter.ViewModels.ImageDifferencesViewer
{
    internal class ShowImageDifferencesViewerTooltipMessage : IMessage
    {
    }
}
