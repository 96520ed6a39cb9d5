/*
 * Empty bus message whose arrival stops the tooltip.
 */
namespace Connecter.ViewModels.ImageDifferencesViewer
{
    internal class ImageDifferencesViewerTooltipClosedMessage : IMessage
    {
    }
}
