using System.Windows;

namespace Connecter.Views
{
    /// <summary>
    /// Separate tool window holding the feedback toolbar of a viewer; the viewer shows, hides and
    /// closes it with its feedback panel.
    /// </summary>
    public class FeedbackToolbarWindow : Window
    {
    }
}
