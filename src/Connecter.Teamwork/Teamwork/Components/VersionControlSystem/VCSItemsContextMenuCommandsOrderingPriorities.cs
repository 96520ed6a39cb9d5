/*
 * Ordering priority values for the version-control context menu commands, ranging from 20
 * (SetupVersionControl) to 150 (OpenSyncQueue), with unused gaps such as the one from 60 to 100.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    static class VCSItemsContextMenuCommandsOrderingPriorities
    {
        public const double SetupVersionControl = 20.00;
        public const double AddNewVersion = 40.00;

        public const double ReviewVersion = 60.00;

        public const double UpdateToVersion = 100.00;

        public const double Workflows = 110.00;

        public const double VersionHistory = 120.00;

        public const double RemoveFromVersionControl = 140.00;

        public const double OpenSyncQueue = 150.00;

    }
}
