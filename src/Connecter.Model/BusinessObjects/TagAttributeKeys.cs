/*
 * Integer keys 1 to 4 that identify tag attributes such as ordering priority, color and icon.
 */
namespace Connecter.Model.BusinessObjects
{


    public static class TagAttributeKeys
    {
        public const int OrderingPriority = 1;
        public const int Color = 2;
        public const int Icon = 3;
        public const int ShowFilesInSubtags = 4;
    }
}
