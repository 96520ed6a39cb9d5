using System;

namespace Connecter.Teamwork.Components.VersionControlSystem.Dropbox
{
    /// <summary>
    /// Keys used for storing settings in <see cref="StorageProviderSetting"/> for 
    /// <see cref="DropboxStorageManager"/>
    /// </summary>
    internal static class DropboxStorageProviderSettingKeys
    {
        /// <summary>
        /// The numbers are the stored setting keys; renumbering them makes stored Dropbox settings
        /// unreadable.
        /// </summary>
        public const UInt16 Key = 1;
        public const UInt16 IV = 2;
        public const UInt16 Token = 3;
    }
}
