using System.ComponentModel;

namespace Connecter
{
    /// <summary>
    /// The orientation of a line
    /// </summary>
    public enum LineOrientation
    {
        /// <summary>
        /// The line is Vertical
        /// </summary>
        [Description("Vertical")]
        Vertical,
        /// <summary>
        /// The line is Horizontal.
        /// </summary>
        [Description("Horizontal")]
        Horizontal
    }
}
