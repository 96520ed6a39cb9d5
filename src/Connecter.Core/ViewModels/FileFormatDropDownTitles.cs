/*
 * Fixed title and name strings that FileFormatsViewModelBase uses for the model and other item
 * types instead of labels derived from the type.
 */
namespace Connecter.ViewModels
{
    public static class FileFormatDropDownTitles
    {
        public const string ModelsTitle = "3D ASSET FORMATS";
        public const string ModelsName = "3d Assets";
        public const string OtherName = "Other Assets";
    }
}
