/*
 * Holds the previews panel's active orientation and a separate size and layout for each
 * orientation. Default supplies the starting values.
 */
namespace Connecter
{
    public class PreviewsPanelSettings
    {
        public const double DefaultHorizontalPreviewsPanelWidth = 441;
        public const double DefaultVerticalPreviewsPanelHeight = 329;

        public static PreviewsPanelSettings Default()
        {
            // Horizontal height takes the vertical-named constant and vertical width the
            // horizontal-named one, giving 329 and 441. Both layout data objects are left null.
            return new PreviewsPanelSettings
            {
                ActivePreviewsPanelType = PreviewsPanelType.Vertical,
                HorizontalPanelHeight = DefaultVerticalPreviewsPanelHeight,
                VerticalPanelWidth = DefaultHorizontalPreviewsPanelWidth
            };
        }

        /// <summary>
        /// This only selects which orientation is active; the sizes for both orientations stay
        /// stored either way.
        /// </summary>
        public PreviewsPanelType ActivePreviewsPanelType { get; set; }

        /// <summary>
        /// Each orientation keeps its own size, so changing ActivePreviewsPanelType keeps the other
        /// orientation's value.
        /// </summary>
        public double HorizontalPanelHeight { get; set; }
        public PreviewsPanelLayoutData HorizontalPanelLayoutData { get; set; }

        public double VerticalPanelWidth { get; set; }
        public PreviewsPanelLayoutData VerticalPanelLayoutData { get; set; }
    }

    /// <summary>
    /// Sizes for the single and multi preview regions within one orientation, plus whether the
    /// single region is collapsed.
    /// </summary>
    public class PreviewsPanelLayoutData
    {
        public double SinglePreviewsPanelSize { get; set; }
        public double MultiPreviewsPanelSize { get; set; }
        public bool IsSinglePreviewsPanelCollapsed { get; set; }
    }
}
