/*
 * Carries the tag, its new color and the subtree flag into UpdateTagColorAction, whose constructor
 * copies each property into its own readonly fields; the private setters are assigned only here.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    internal class UpdateTagColorActionParams
    {
        public Tag Tag { get; private set; }
        public TagColor Color { get; private set; }
        /// <summary>
        /// When true, the action writes the color attribute with RemoveAttributeFromSubtree,
        /// clearing descendants' colors.
        /// </summary>
        public bool RemoveColorsFromChildren { get; private set; }
        
        public UpdateTagColorActionParams(
            Tag tag,
            TagColor color,
            bool removeColorsFromChildren)
        {
            // Save params
            Tag                         = tag;
            Color                       = color;
            RemoveColorsFromChildren    = removeColorsFromChildren;
        }
    }
}
