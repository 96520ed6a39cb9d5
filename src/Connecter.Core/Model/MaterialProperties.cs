/*
 * Defines enums for material highlights and for document, texture-repeat and element kinds.
 * DescriptionAttribute supplies display text where it is present; RevitDocumentType has none.
 */
using System.ComponentModel;

namespace Connecter.Model
{
    public enum MaterialHightlights
    {
        [DescriptionAttribute("Metallic")]
        Metallic,
        [DescriptionAttribute("Non-Metallic")]
        NonMetallic
    }

    public enum RevitDocumentType
    {
        Project,
        Family,
    }

    public enum RevitTextureRepeat
    {
        [DescriptionAttribute("None")]
        None,
        [DescriptionAttribute("Tile")]
        Tile
    }

    public enum RevitElementType
    {
        [DescriptionAttribute("None")]
        None,
        [DescriptionAttribute("Material")]
        Material
    }
}
