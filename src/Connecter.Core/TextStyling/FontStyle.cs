/*
 * Font style for styled text; None is the zero value, separate from Normal.
 */
namespace Connecter.TextStyling
{
    public enum FontStyle
    {
        None,
        Normal,
        Italic
    }
}
