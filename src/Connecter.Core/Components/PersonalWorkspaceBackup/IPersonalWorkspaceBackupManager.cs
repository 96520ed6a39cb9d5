namespace Connecter.Components.PersonalWorkspaceBackup
{
    using System;
    using System.Threading.Tasks;

    using Connecter.IO;

    /// <summary>
    /// Service for management of <see cref="PersonalWorkspaceBackupSettings"/>.
    /// </summary>
    public interface IPersonalWorkspaceBackupManager
    {
        /// <summary>
        /// Raised when the backup settings change, for example after they are saved.
        /// </summary>
        event EventHandler SettingsChanged;

        /// <summary>
        /// Get the <see cref="PersonalWorkspaceBackupSettings"/> asynchronously.
        /// </summary>
        /// <returns>A <see cref="PersonalWorkspaceBackupSettings"/> that temporises the process completion.</returns>
        Task<PersonalWorkspaceBackupSettings> GetSettingsAsync();

        /// <summary>
        /// Save the <see cref="PersonalWorkspaceBackupSettings"/> asynchronously.
        /// </summary>
        /// <param name="settings">The <see cref="PersonalWorkspaceBackupSettings"/> to save.</param>
        /// <returns>A <see cref="Task"/> that temporises the process completion.</returns>
        Task SaveSettingsAsync(PersonalWorkspaceBackupSettings settings);

        /// <summary>
        /// Get the <see cref="BackupData"/> of the last performed backup.
        /// </summary>
        /// <param name="backupsDirectoryPath">Path to the current backup directory.</param>
        /// <returns>A <see cref="Task{T}"/> that temporises the process completion and provide the last
        /// performed <see cref="BackupData"/>.</returns>
        Task<BackupData> GetLastBackupAsync(DirectoryPath backupsDirectoryPath);

        /// <summary>
        /// Perform a backup of the current <see cref="PersonalWorkspace"/> according to
        /// the current <see cref="PersonalWorkspaceBackupSettings"/>.
        /// </summary>
        /// <returns>A <see cref="Task"/> that temporises the process completion.</returns>
        Task PerformBackupAsync();

        /// <summary>
        /// Performs the next schedules <see cref="Backup"/> according to the
        /// <see cref="SchedulerRestrictions"/> of the <see cref="PersonalWorkspaceBackupSettings"/>.
        /// </summary>
        /// <returns>A <see cref="Task"/> that temporises the process completion.</returns>
        Task PerformNextScheduledBackupAsync();
    }

    /// <summary>
    /// Represent the restriction for the <see cref="Backup"/> schedule.
    /// </summary>
    public enum BackupMode
    {
        /// <summary>
        /// None means no backup is scheduled.
        /// </summary>
        None,
        Daily,
        Weekly,
        Monthly,
        /// <summary>
        /// NextExit schedules the backup for the next application exit instead of a calendar
        /// period.
        /// </summary>
        NextExit
    }
}
