/*
 * Holds feedback display options: a DrawMarkupSettings object and a flag for showing only selected
 * markups. Default builds a new DrawMarkupSettings with the flag off, while the parameterless
 * constructor leaves both properties at their default values.
 */
namespace Connecter.Components.Feedback
{
    public class FeedbackSettings
    {
        public static FeedbackSettings Default()
        {
            return new FeedbackSettings(new DrawMarkupSettings(), false);
        }

        public DrawMarkupSettings DrawMarkupSettings { get; set; }
        public bool ShowAOnlySelectedMarkups { get; set; }

        public FeedbackSettings()
        {
        }

        public FeedbackSettings(DrawMarkupSettings drawMarkupSettings, bool showAOnlySelectedMarkups)
        {
            DrawMarkupSettings = drawMarkupSettings;
            ShowAOnlySelectedMarkups = showAOnlySelectedMarkups;
        }
    }
}
