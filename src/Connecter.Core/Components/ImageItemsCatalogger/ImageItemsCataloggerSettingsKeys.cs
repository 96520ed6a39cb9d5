/*
 * Holds distinct ushort keys, numbered 1 to 8, for the image cataloguer's settings, plus an
 * int-backed repository mode that picks either all folders or one selected folder.
 */
using Connecter.IO;

namespace Connecter.Components.ImageItemsCatalogger
{
    public static class ImageItemsCataloggerSettingsKeys
    {
        public const ushort Version = 1;
        public const ushort ParentTagName = 2;
        public const ushort IgnoreWhitespaceInNames = 3;
        public const ushort UppercaseFirstLetterInTagNames = 4;
        public const ushort ParseKeywordAsTagPath = 5;
        public const ushort ImageExtensions = 6;
        public const ushort RepositoryMode = 7;
        public const ushort IncludeSubrepositories = 8;
    }

    public enum ImageItemsCataloggerRepositoryMode : int
    {
        AllFolders = 0,
        SelectedFolder = 1
    }
}
