/*
 * Sets where the previews panel is placed. None is 0, so it is the default value.
 */
namespace Connecter
{
    public enum PreviewsPanelType
    {
        None,
        Horizontal,
        Vertical
    }
}
