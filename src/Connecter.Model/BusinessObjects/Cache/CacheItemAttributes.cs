/*
 * Byte identifiers for attributes of cached items, with a separate nested set for Revit data.
 */
namespace Connecter.Model.BusinessObjects.Cache
{
    public static class CacheItemAttributes
    {
        public const byte MaxVersion = 0;
        public const byte Renderer = 2;
        public const byte Materials = 3;
        public const byte Sha256Hash = 4;

        /// <summary>
        /// These values reuse 0 to 3 and overlap the outer constants, so a value needs its set.
        /// </summary>
        public static class Revit
        {
            public const byte FileFormatData = 0;
            public const byte FamilyTypesData = 1;
            public const byte FamilyDetails = 2;
            public const byte FamilyTypesThumbnailsData = 3;
        }
    }
}
