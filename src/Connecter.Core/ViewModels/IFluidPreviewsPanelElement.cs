/*
 * The width and height of one element in the fluid previews panel.
 */
namespace Connecter.ViewModels
{
    public interface IFluidPreviewsPanelElement
    {
        double Width { get; }
        double Height { get; }
    }
}
