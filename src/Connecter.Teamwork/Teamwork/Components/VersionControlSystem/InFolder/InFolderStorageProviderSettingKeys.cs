using System;

namespace Connecter.Teamwork.Components.VersionControlSystem.InFolder
{
    /// <summary>
    /// Keys used for storing settings in <see cref="StorageProviderSetting"/> for 
    /// <see cref="InFolderStorageManager"/>
    /// </summary>
    internal static class InFolderStorageProviderSettingKeys
    {
        /// <summary>
        /// The key value is stored with the setting, so changing it stops the stored repository
        /// path from being found.
        /// </summary>
        public const UInt16 VersionControlRepositoryFullPath = 2;
    }
}
