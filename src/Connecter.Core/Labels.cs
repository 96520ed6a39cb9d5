/*
 * Keeps fixed UI text in one place as const strings, so each value is compiled into its callers
 * and a change needs them rebuilt. Some labels exist in more than one case or form, and each form
 * is a separate string.
 */
namespace Connecter
{
    /// <summary>
    /// All the hard-coded strings like UI labels
    /// </summary>
    public static class Labels
    {
        public const string _0 = "0"; //Labels._3dModel is also existing

        /// <summary>
        /// Unknown and UnknownLowercase differ only in case. Neither is derived from the other, so
        /// editing one leaves the other as it is.
        /// </summary>
        public const string Unknown = "Unknown";
        public const string UnknownLowercase = "unknown";
        public const string Version = "Version";
        public const string NewFolder = "New Folder";
        public const string _3dModel = "3d Model";
        /// <summary>
        /// The uppercase labels are stored in capitals rather than converted at runtime, so a
        /// replacement text must also be typed in capitals.
        /// </summary>
        public const string FileUppercase = "FILE";
        public const string ImageUppercase = "IMAGE";
        public const string _3DFileUppercase = "3D FILE";
        public const string ExternalFilesUppercase = "EXTERNAL FILES";
        public const string FilePropertiesUpperbase = "FILE PROPERTIES";
        public const string CustomPropertiesUppercase = "CUSTOM PROPERTIES";
        public const string ImagePropertiesUpperbase = "IMAGE PROPERTIES";
        public const string MaxFilePropertiesUpperbase = "3DS MAX PROPERTIES";        
        public const string UEAssetPropertiesUppercase = "UE ASSET PROPERTIES";
        public const string RevitFamilyPropertiesUpperbase = "REVIT FAMILY PROPERTIES";
        public const string CancelUppercase = "CANCEL";
        public const string WatchVideoUppercase = "WATCH VIDEO";
        public const string Archive = "Archive";
        public const string Installations = "Installations";
        public const string MissingAssetUppercase = "MISSING ASSET !";
        public const string MissingPreviewUppercase = "MISSING PREVIEW !";

        public const string PbrMaterialMixer = "PBR Material Mixer";

        public const string PBR = "PBR";
        public const string VAR = "VAR";

        public const string SIZE = "SIZE";

        public const string Tags = "Tags";
        public const string TagsUppercase = "TAGS";

        public const string CtrlAndClickToOpenLink = "CTRL + click to open the link";
    }
}
