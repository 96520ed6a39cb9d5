using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Components.PersonalWorkspaceBackup;
using Connecter.IO;
using Connecter.Model.Personal;
using Connecter.Personal;
using Connecter.Services;
using Connecter.WorkspaceBackup;
using sybelio.IO;

namespace Connecter.Personal.Components.WorkspaceBackup
{
	/// <summary>
	/// Backup settings and backups of the active personal workspace. The settings live in the
	/// workspace's backup management directory, so they are (re)bound whenever another workspace
	/// becomes active.
	/// </summary>
	[Export(typeof(IPersonalWorkspaceBackupManager))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class PersonalWorkspaceBackupManager : IPersonalWorkspaceBackupManager
	{
		private readonly IPersonalModuleState mModuleState;
		private readonly BackupSettingsProvider mSettingsProvider;
		private readonly BackupStorage mBackupStorage;
		private readonly PersonalWorkspaceBackupper mBackupper;
		private readonly object mSync = new object();
		private IPersonalWorkspace mSettingsWorkspace;

		public event EventHandler SettingsChanged;

		[ImportingConstructor]
		public PersonalWorkspaceBackupManager(IPersonalModuleState moduleState, IFileSystem fileSystem, IMessageDialog messageDialog, IPersonalWorkspaceManager workspaceManager,
			IFolderBrowserDialog folderBrowserDialog, IPopupNotificationsQueue popupNotificationsQueue, ILoadingDialogPresenterService loadingDialogPresenterService,
			ICommonSettingsProvider settingsProvider)
		{
			mModuleState = moduleState;
			mBackupStorage = new BackupStorage(fileSystem);
			mSettingsProvider = new BackupSettingsProvider(settingsProvider);
			mSettingsProvider.SettingsChanged += (s, e) => SettingsChanged?.Invoke(this, EventArgs.Empty);
			mBackupper = new PersonalWorkspaceBackupper(mBackupStorage, fileSystem, messageDialog, workspaceManager, folderBrowserDialog, popupNotificationsQueue,
				loadingDialogPresenterService, mSettingsProvider);
		}

		public Task<PersonalWorkspaceBackupSettings> GetSettingsAsync()
		{
			return Task.Run(() =>
			{
				BindToActiveWorkspace();
				return mSettingsProvider.Settings;
			});
		}

		public Task SaveSettingsAsync(PersonalWorkspaceBackupSettings settings)
		{
			return Task.Run(() =>
			{
				BindToActiveWorkspace();
				mSettingsProvider.Settings = settings;
			});
		}

		public Task<BackupData> GetLastBackupAsync(DirectoryPath backupsDirectoryPath)
		{
			return Task.Run(() => mBackupStorage.GetLastBackup(BindToActiveWorkspace(), backupsDirectoryPath));
		}

		public Task PerformBackupAsync()
		{
			return mBackupper.BackupNowAsync(BindToActiveWorkspace());
		}

		public Task PerformNextScheduledBackupAsync()
		{
			var workspace = mModuleState.ActiveWorkspace;
			// With no personal workspace open there is nothing to back up.
			return workspace == null ? Task.CompletedTask : mBackupper.PerformNextScheduledBackupAsync(BindToActiveWorkspace());
		}

		private IPersonalWorkspace BindToActiveWorkspace()
		{
			lock (mSync)
			{
				var workspace = mModuleState.ActiveWorkspace;
				if (workspace == null)
				{
					throw new InvalidOperationException("No personal workspace is active");
				}
				if (!workspace.Equals(mSettingsWorkspace))
				{
					mSettingsProvider.Initialize(workspace);
					mSettingsWorkspace = workspace;
				}
				return workspace;
			}
		}
	}
}
