using System.Windows.Media;

namespace Connecter.Components.Feedback
{
    /// <summary>
    /// Line width and colours with which new markups are drawn (kept in the feedback settings).
    /// </summary>
    public class DrawMarkupSettings
    {
        public int LineWidth { get; set; }

        public Color LineColor { get; set; }

        public Color FillColor { get; set; }

        public DrawMarkupSettings()
        {
            LineWidth = 2;
            LineColor = Colors.Red;
            FillColor = Colors.Transparent;
        }
    }
}
