/*
 * Pairs a child element with a working size read from its DataContext, which must implement
 * IFluidPreviewsPanelElement, and lets that size be scaled in place.
 */
using System.Windows;
using Connecter.ViewModels;

namespace Connecter.Controls
{
    class FluidPreviewsPanelRowEntry
    {
        public readonly FrameworkElement Element;

        public Size CurrentSize;

        public FluidPreviewsPanelRowEntry(FrameworkElement element)
        {
            Element = element;
            // Any other DataContext type makes this cast throw.
            var viewModel = (IFluidPreviewsPanelElement)element.DataContext;
            CurrentSize = new Size(viewModel.Width, viewModel.Height);
        }

        public void ApplyScaleFactor(double scaleFactor)
        {
            CurrentSize = CurrentSize.Scale(scaleFactor);
        }
    }
}
