/*
 * Fixed minimum, maximum and default sizes for the main window, its containers and the previews
 * panel, kept as double constants.
 */
namespace Connecter
{
    public static class MainWindowSizes
    {
        public const double MainWindowMinHeight = 465d;
        public const double MainWindowMinWidth = 1051d;

        /// <summary>
        /// The left, central and right minimum widths add up to 220 + 210 + 400 = 830, which is 221
        /// below MainWindowMinWidth.
        /// </summary>
        public const double LeftContainerMinWidth = 220d;
        public const double LeftContainerMaxWidth = 690d;

        public const double CentralContainerMinWidth = 210d;

        /// <summary>
        /// The default of 425 lies inside the 400 to 600 range set by the next two constants.
        /// </summary>
        public const double RightContainerDefaultWidth = 425d;
        public const double RightContainerMinWidth = 400d;
        public const double RightContinaerMaxWidth = 600d;

        public const double VerticalPreviewsPanelMinWidth = 220d;
        public const double VerticalPreviewsPanelMaxWidth = 690d;

        public const double HorizontalPreviewsPanelMinHeight = 180d;
    }
}
