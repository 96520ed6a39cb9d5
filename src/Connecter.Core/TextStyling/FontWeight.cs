/*
 * Font weight for styled text; None is the zero value, separate from Normal.
 */
namespace Connecter.TextStyling
{
    public enum FontWeight
    {
        None,
        Normal,
        Bold
    }
}
