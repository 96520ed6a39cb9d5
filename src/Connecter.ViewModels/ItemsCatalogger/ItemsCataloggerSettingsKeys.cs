/*
 * Declares eight distinct ushort keys, 1 to 8, for catalogger settings: version, catalogue mode,
 * whitespace and capitalisation options, folder tags, parent category and the model and image
 * extension lists.
 */
using System;

namespace Connecter.ViewModels.ItemsCatalogger
{
  internal static class ItemsCataloggerSettingsKeys
  {
    public const ushort Version = 1;
    public const ushort ItemsCatalogueMode = 2;
    public const ushort IgnoreWhitespaceInNames = 3;
    public const ushort UppercaseFirstLetterInTagNames = 4;
    public const ushort CreateTagsFromFoldersWithoutItems = 5;
    public const ushort ParentCategoryName = 6;
    public const ushort ModelExtensions = 7;
    public const ushort ImageExtensions = 8;
  }
}
