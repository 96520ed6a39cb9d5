namespace Connecter.Model.ItemsTypeSystem
{
    /// <summary>
    /// Keys of the item type system's settings in its component settings file. Every key is
    /// distinct; the custom file-type lists are also listed together, since an extension may sit
    /// in only one of them.
    /// </summary>
    internal static class ItemTypeSystemSettingsKeys
    {
        public const ushort Version = 1;
        public const ushort InternalVersion = 2;
        public const ushort ActiveExtensions = 3;
        public const ushort DisabledTypeIDs = 4;
        public const ushort OtherFileTypes = 5;
        public const ushort CustomModelFileTypes = 6;
        public const ushort CustomImageFileTypes = 7;
        public const ushort CustomMaterialFileTypes = 8;
        public const ushort CustomVideoFileTypes = 9;
        public const ushort CustomAudioFileTypes = 10;
        public const ushort CustomScriptFileTypes = 11;
        public const ushort CustomCADFileTypes = 12;
        public const ushort CustomBIMFileTypes = 13;

        public static readonly ushort[] CustomFileTypesKeys =
        {
            CustomModelFileTypes,
            CustomImageFileTypes,
            CustomMaterialFileTypes,
            CustomVideoFileTypes,
            CustomAudioFileTypes,
            CustomScriptFileTypes,
            CustomCADFileTypes,
            CustomBIMFileTypes
        };
    }
}
