/*
 * Drives the shared previews layout from the panel's width.
 */
using System.Windows;

namespace Connecter.Views
{
    public class PreviewsPanelHorizontalLayoutManager : PreviewsPanelLayoutManagerBase
    {
        public PreviewsPanelHorizontalLayoutManager()
        {
        }

        /// <summary>
        /// Only widths are passed on; height changes still reach UpdateSize, but old and new width
        /// are then equal.
        /// </summary>
        public override void SizeChanged(SizeChangedInfo sizeInfo)
        {
            this.UpdateSize(sizeInfo.PreviousSize.Width, sizeInfo.NewSize.Width);
        }
    }
}
