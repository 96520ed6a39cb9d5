/*
 * Drawing mode for markup; Normal (0) applies when none is set.
 */
namespace Connecter.Components.Feedback
{
    public enum DrawingMode
    {
        Normal = 0,
        Equalization = 1,
        Centralization = 2,
        CenteredEqualization = 3,
    }
}
