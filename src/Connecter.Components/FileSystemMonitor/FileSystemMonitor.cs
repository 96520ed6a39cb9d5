/*
 * Watches the folders of root repositories and turns raw file-system notifications into domain
 * events on the message bus. Repository domain events drive the set of listeners: a load or add
 * queues listener creation, a removal queues teardown, and a path change queues both. Listener
 * creation, teardown and every notification-to-event translation are queued on one task factory
 * built with a level of 1, and the shared listener list is only touched from work queued there.
 * Initialize must run before repository events arrive, since it loads the local and network flags
 * and subscribes the handlers; ReleaseResources undoes both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using NLog;

namespace Connecter.Components.FileSystemMonitor
{
	[Export(typeof (IApplicationComponent))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	class FileSystemMonitor : ApplicationComponentBase
	{
		#region Constructor

		[ImportingConstructor]
		public FileSystemMonitor(IComponentSettingsProvider settingsProvider, IFileSystemEventListenerFactory fileSystemEventListenerFactory)
		{
			mFileSystemEventListenerFactory = fileSystemEventListenerFactory;
			// Built with a level of 1; every job in this class goes through it, including each one
			// that reads or changes mRepositoriesEventListeners, which is a plain List.
			mTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);
			mRepositoriesEventListeners = new List<IFileSystemEventListener>();

			mConfiguration = new FileSystemMonitorConfiguration(settingsProvider);
		}

		#endregion

		#region IApplicationComponent

		public override AppComponentInitResult Initialize()
		{
			// Loaded before any handler is registered, so the first listener start already sees
			// the stored local and network flags rather than the constructor defaults.
			mConfiguration.Initialize();

			// The bus runs every handler on the publisher's thread; the initial load asks for no
			// more than that.
			MessageBus.RegisterEventHandler<RootRepositoriesLoaded>(OnRootRepositoriesLoadedDomainEventHandler, EventRegistrationOptions.None);
			MessageBus.RegisterEventHandler<RootRepositoryAdded>(OnRootRepositoryAddedDomainEventHandler);
			MessageBus.RegisterEventHandler<RepositoriesRemoved>(OnRepositoriesRemovedDomainEventHandler);
			MessageBus.RegisterEventHandler<RepositoryFullPathChanged>(OnRepositoryFullPathChangedDomainEventHandler);

			return AppComponentInitResult.Keep;
		}

		public override void ReleaseResources()
		{
			// Handlers are removed first so no later domain event can queue new start or stop work
			// after the cleanup.
			MessageBus.UnregisterEventHandler<RootRepositoriesLoaded>(OnRootRepositoriesLoadedDomainEventHandler);
			MessageBus.UnregisterEventHandler<RootRepositoryAdded>(OnRootRepositoryAddedDomainEventHandler);
			MessageBus.UnregisterEventHandler<RepositoriesRemoved>(OnRepositoriesRemovedDomainEventHandler);
			MessageBus.UnregisterEventHandler<RepositoryFullPathChanged>(OnRepositoryFullPathChangedDomainEventHandler);

			// Cleanup is queued on the same factory as starts and stops, and this method returns
			// without waiting for it; each listener is stopped before it is disposed.
			mTaskFactory.StartNewWithErrorLogging(() =>
			{
				foreach (IFileSystemEventListener repoEvtListener in mRepositoriesEventListeners)
				{
					repoEvtListener.Stop();
					repoEvtListener.Dispose();
				}

				mRepositoriesEventListeners.Clear();
			}, "Error while disposing listeners");
		}

		#endregion

		#region Private methods

		private void PublishEvent(IDomainEvent evnt)
		{
			MessageBus.PublishEvent(evnt);
		}

		/// <summary>
		/// The repositories sequence is enumerated inside the queued job, not at call time. A
		/// repository is skipped when monitoring for its kind is off; for example, with network
		/// monitoring off and repositories A (local) and B (network), only A gets a listener.
		/// </summary>
		private Task StartRepositoriesEventListenersAsync(IEnumerable<IRepository> repositories)
		{
			return mTaskFactory.StartNewWithErrorLogging(() =>
			{
				var errors = new List<Exception>();
				foreach (var repo in repositories)
				{
					if (repo.IsNetworkPath && !mConfiguration.EnableNetworkFoldersMonitoring)
						continue;

					if (!repo.IsNetworkPath && !mConfiguration.EnableLocalFoldersMonitoring)
						continue;

					IFileSystemEventListener listener = mFileSystemEventListenerFactory.CreateListener(repo.DirectoryPath.FullPath, true);

					listener.Events = FileSystemEvents.Created
									| FileSystemEvents.Deleted
									| FileSystemEvents.Changed;
					listener.Changes = FileSystemItemChangeType.Name | FileSystemItemChangeType.ParentFolderName;

					// Handlers are attached before Start so notifications raised right after
					// starting reach them.
					listener.ItemCreated += OnFileSystemItemCreatedEventHandler;
					listener.ItemDeleted += OnFileSystemItemDeletedEventHandler;
					listener.ItemChanged += OnFileSystemItemChangedEventHandler;

					// Tracked only after Start returns. If Start throws, that listener is
					// disposed and the remaining repositories still get listeners.
					try
					{
						listener.Start();
					}
					catch (Exception ex)
					{
						listener.Dispose();
						errors.Add(ex);
						continue;
					}

					mRepositoriesEventListeners.Add(listener);
				}
				// For example, with three repositories where the second one's Start throws, one
				// AggregateException holding a single inner exception is thrown at the end, inside
				// the queued job.
				if (errors.Count > 0) throw new AggregateException(errors);
			}, "Error while restarting repositories watchers!");
		}

		/// <summary>
		/// Each path is matched against a listener's Folder with Equals; only the first match is
		/// stopped, disposed and removed, and a path with no listener is ignored.
		/// </summary>
		private Task StopRepositoriesEventListenersAsync(IEnumerable<DirectoryPath> repositoryPaths)
		{
			return mTaskFactory.StartNewWithErrorLogging(() =>
			{
				foreach (var repoPath in repositoryPaths)
				{
					IFileSystemEventListener repoEvtListener = mRepositoriesEventListeners.FirstOrDefault(w => repoPath.Equals(w.Folder));

					if (repoEvtListener != null)
					{
						repoEvtListener.Stop();
						repoEvtListener.Dispose();
						mRepositoriesEventListeners.Remove(repoEvtListener);
					}
				}
			}, "Error while stopping repositories watchers!");
		}

		/// <summary>
		/// Occurs when a new file or folder is created on a given repository
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnFileSystemItemCreatedEventHandler(object sender, FileSystemChangedEventArgs e)
		{
			// Folder creations and file creations publish different events; any other item type
			// publishes nothing.
			FileSystemItemType itemType = e.ItemType;

			mTaskFactory.StartNewWithErrorLogging(() =>
			{
				if (itemType == FileSystemItemType.Folder)
				{
					PublishEvent(new DirectoryCreatedInFS(e.ItemFullPath));
				}
				else if (itemType == FileSystemItemType.File)
				{
					PublishEvent(new FileCreatedInFS(e.ItemFullPath));
				}
			}, string.Format("Error while handling item created for {0}", e.ItemFullPath));
		}

		/// <summary>
		/// Occurs when a new file or folder is deleted on a given repository
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnFileSystemItemDeletedEventHandler(object sender, FileSystemChangedEventArgs e)
		{
			// The item type is not checked here: every deletion publishes a file-deleted event and
			// then a directory-deleted event for the same path.
			mTaskFactory.StartNewWithErrorLogging(() =>
			{
				FileDeletedFromFS file = new FileDeletedFromFS(e.ItemFullPath);
				PublishEvent(file);

				DirectoryDeletedInFS dir = new DirectoryDeletedInFS(e.ItemFullPath);
				PublishEvent(dir);
			}, string.Format("Error while handling item deleted for {0}", e.ItemFullPath));
		}

		/// <summary>
		/// Occurs when a file or folder is changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnFileSystemItemChangedEventHandler(object sender, FileSystemItemChangedEventArgs e)
		{
			// Each supported pair of item type and change kind is queued as its own publish job;
			// other pairs, such as a file whose parent folder was renamed, publish nothing.
			if (e.ItemType == FileSystemItemType.Folder)
			{
				if (e.ItemChangeType == FileSystemItemChangeType.LastWriteTime)
				{
					mTaskFactory.StartNewWithErrorLogging(() =>
					{
						DirectoryLastWriteTimeChangedInFS item = new DirectoryLastWriteTimeChangedInFS(e.ItemFullPath);
						PublishEvent(item);
					}, "error while handling folder name changed");
				}
				else if (e.ItemChangeType == FileSystemItemChangeType.Name)
				{
					mTaskFactory.StartNewWithErrorLogging(() =>
					{
						// A rename carries the old full path and the new name, while a
						// parent-folder rename carries both full paths.
						DirectoryRenamedInFS item = new DirectoryRenamedInFS(e.ItemFullPath, e.NewName);
						PublishEvent(item);
					}, "error while handling folder name changed");
				}
				else if (e.ItemChangeType == FileSystemItemChangeType.ParentFolderName)
				{
					mTaskFactory.StartNewWithErrorLogging(() =>
					{
						DirectoryFullPathChangedInFS item = new DirectoryFullPathChangedInFS(e.ItemFullPath, e.NewFullPath);
						PublishEvent(item);
					}, "error while handling folder parent name changed");
				}
			}
			else if(e.ItemType == FileSystemItemType.File)
			{
				if (e.ItemChangeType == FileSystemItemChangeType.Name)
				{
					mTaskFactory.StartNewWithErrorLogging(() =>
					{
						FileRenamedInFS item = new FileRenamedInFS(e.ItemFullPath, e.NewName);
						PublishEvent(item);
					}, "Error while handling LastWriteTimeChanged");
				}
				else if (e.ItemChangeType == FileSystemItemChangeType.LastWriteTime)
				{
					mTaskFactory.StartNewWithErrorLogging(() =>
					{
						FileLastWriteTimeChangedInFS item = new FileLastWriteTimeChangedInFS(e.ItemFullPath);
						PublishEvent(item);
					}, "Error while handling LastWriteTimeChanged");
				}
			}
		}

		#endregion

		#region Domain Event handlers

		private void OnRootRepositoriesLoadedDomainEventHandler(RootRepositoriesLoaded evnt)
		{
			// The returned task is not awaited; the handler returns once the job is queued.
			StartRepositoriesEventListenersAsync(evnt.RootRepositories);
		}

		private void OnRootRepositoryAddedDomainEventHandler(RootRepositoryAdded evnt)
		{
			StartRepositoriesEventListenersAsync(new[] { evnt.Repository });
		}

		private void OnRepositoriesRemovedDomainEventHandler(RepositoriesRemoved evnt)
		{
			if (evnt.WereUserRoots)
			{
				// ToArray takes the paths now, so the queued job does not run the Select over
				// evnt.Repositories later. Removals that were not user roots leave listeners
				// running.
				DirectoryPath[] repoPaths = evnt.Repositories.Select(r => r.DirectoryPath).ToArray();
				StopRepositoriesEventListenersAsync(repoPaths);
			}
		}

		private void OnRepositoryFullPathChangedDomainEventHandler(RepositoryFullPathChanged evnt)
		{
			if (!evnt.Repository.IsUserRoot)
				return;

			// The stop job is queued before the start job; since evnt.Repository is used to start
			// the new listener, the old one is looked up by OldRepositoryPath.
			StopRepositoriesEventListenersAsync(new[] { evnt.OldRepositoryPath });
			StartRepositoriesEventListenersAsync(new[] { evnt.Repository });
		}

		#endregion

		#region Fields

		private readonly IFileSystemEventListenerFactory mFileSystemEventListenerFactory;
		private readonly FileSystemMonitorConfiguration mConfiguration;
		private readonly TaskFactory mTaskFactory;
		/// <summary>
		/// Listeners whose Start succeeded.
		/// </summary>
		private readonly List<IFileSystemEventListener> mRepositoriesEventListeners;

		#endregion
	}
}
