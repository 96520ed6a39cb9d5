/*
 * Holds the user-facing text for the workspace backup feature. BackupModeFormatter turns a
 * BackupMode into a display sentence. BackupPresentationTexts groups fixed captions and messages,
 * with nested classes for the automatic and manual backup flows. The automatic-backup notice
 * embeds the formatter's sentence for the scheduled mode.
 */
namespace Connecter.Components.PersonalWorkspaceBackup
{
    public static class BackupModeFormatter
    {
        public static string GetDisplayName(BackupMode backupMode)
        {
            switch (backupMode)
            {
                case BackupMode.Daily:
                    return "Daily backup, when Connecter exits";
                case BackupMode.Weekly:
                    return "Weekly backup, when Connecter exits";
                case BackupMode.Monthly:
                    return "Montly backup, when Connecter exits";
                case  BackupMode.NextExit:
                    return "When Connecter next exits";
                // Handles None and any value not listed above, so an unrecognised mode is shown as
                // having no automatic backup.
                default:
                    return "No automatic backup";
            }
        }
    }

    public static class BackupPresentationTexts
    {
        public const string ToolName = "Workspace backup";
        public const string SelectBackupsFolder = "Select folder for the backups";
        public const string CreatingBackup = "Creating workspace backup";
        public const string BackupFailed = "The backup process failed!";
        public const string CannotAccessBackupsFolder = "The backup destination folder is missing or not accessible.\nPlease, make sure you have access to the folder specified or chose another location.";

        public static class AutomaticBackup
        {
            /// <summary>
            /// {0} receives the mode's display name, and the \n puts the settings hint on a second
            /// line.
            /// </summary>
            private const string AutomaticBackupIsScheduledFormat = "An automatic workspace backup is scheduled: {0}\nTo change settings, go to Tools > Workspace Backup";
            public static string AutomaticBackupIsScheduled(BackupMode mode)
            {
                // For example, BackupMode.Weekly produces the scheduled-backup sentence ending in
                // "Weekly backup, when Connecter exits", followed by the Tools hint on the next
                // line.
                return string.Format(AutomaticBackupIsScheduledFormat, BackupModeFormatter.GetDisplayName(mode));
            }
            public const string YesDialogButtonCaption = "Backup";
            public const string NotDialogButtonCaption = "Skip this time";
        }

        public static class ManualBackup
        {
            public const string BackupSuccessful = "Workspace backup successfully created!";
            public const string BackupFailedDialogMessage = "Workspace backup failed.\n\nThe workspace is corrupted.";
        }
    }
}
