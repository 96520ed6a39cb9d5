/*
 * Numeric ushort keys, numbered one through nine, that identify the stored settings of the image
 * items cataloguing tool.
 */
namespace Connecter.Model.ImageItemsCatalogger
{
  public static class ImageItemsCataloggerSettingsKeys
  {
    /// <summary>
    /// Each key has its own distinct value, so every setting maps to exactly one key.
    /// </summary>
    public const ushort Version = 1;

    public const ushort ParentTagName = 2;

    public const ushort IgnoreWhitespaceInNames = 3;

    public const ushort UppercaseFirstLetterInTagNames = 4;

    public const ushort ParseKeywordAsTagPath = 5;

    public const ushort ImageExtensions = 6;

    public const ushort RepositoryMode = 7;

    public const ushort IncludeSubrepositories = 8;

    public const ushort EnableTool = 9;
    }
}
