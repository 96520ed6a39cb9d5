using System.Windows.Media;

namespace Connecter.Model.Tags
{
    /// <summary>
    /// Default global values for tag objects.
    /// </summary>
    public static class TagsSettings
    {
        /// <summary>
        /// Default name (unique per parent) for newly created tags.
        /// </summary>
        public const string DefaultNewTagName = "New Tag";

        /// <summary>
        /// Identifier for the default tag icon.
        /// </summary>
        public const string DefaultIconID = "DefaultTagIconGeometry";

        /// <summary>
        /// Default tag color, for tags without a selected color.
        /// </summary>
        public static readonly Color DefaultTagColor = Color.FromArgb( 255, 124, 125, 128 );
    }
}
