/*
 * Defines the kinds of value a custom property can hold, with DescriptionAttribute labels for
 * display, and whether a definition is shared.
 */
using System;
using System.ComponentModel;

namespace Connecter.Model.BusinessObjects
{
    public enum CustomPropertyType    
    {
        [DescriptionAttribute("Short text")]
        ShortText = 1,
        [DescriptionAttribute("Text block")]
        LongText = 2,
        [DescriptionAttribute("Checkbox")]
        Boolean = 3,
        [DescriptionAttribute("Number")]
        Double = 4,
        [DescriptionAttribute("Date")]
        Date = 5,
    }

    /// <summary>
    /// Uses the same numbers as the matching CustomPropertyType members, so a value casts to
    /// CustomPropertyType unchanged; LongText and Boolean have no shared counterpart.
    /// </summary>
    public enum SupportedSharedCustomPropertyType
    {
        [DescriptionAttribute("Short text")]
        ShortText = 1,
        [DescriptionAttribute("Number")]
        Double = 4,
        [DescriptionAttribute("Date")]
        Date = 5,
    }

    public enum CustomPropertyDefinitionType
    {
        Shared = 1,
        NonShared = 2
    }
}
