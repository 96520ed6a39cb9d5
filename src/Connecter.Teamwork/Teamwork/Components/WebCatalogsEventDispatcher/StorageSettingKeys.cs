/*
 * Distinct ushort setting keys numbered 1 to 5, for version, progress, dedicated syncer, previews
 * progress and fix version.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    static class StorageSettingKeys
    {
        public const ushort Version = 1;
        public const ushort Progress = 2;
        public const ushort DedicatedSyncer = 3;
        public const ushort PreviewsSyncProgress = 4;
        public const ushort FixVersion = 5;
    }
}
