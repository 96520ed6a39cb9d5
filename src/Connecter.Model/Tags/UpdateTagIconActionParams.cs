/*
 * Carries the tag, its new icon and the subtree flag into UpdateTagIconAction, whose constructor
 * copies each property into its own readonly fields; the private setters are assigned only here.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    internal class UpdateTagIconActionParams
    {
        public Tag Tag { get; private set; }
        public TagIcon Icon { get; private set; }
        /// <summary>
        /// When true, the action writes the icon attribute with RemoveAttributeFromSubtree,
        /// clearing descendants' icons.
        /// </summary>
        public bool RemoveIconsFromChildren { get; private set; }
        
        public UpdateTagIconActionParams(
            Tag tag,
            TagIcon icon,
            bool removeIconsFromChildren)
        {
            // Save params
            Tag                         = tag;
            Icon                        = icon;
            RemoveIconsFromChildren     = removeIconsFromChildren;
        }
    }
}
