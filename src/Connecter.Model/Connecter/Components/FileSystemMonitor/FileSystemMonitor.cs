/*
 * Watches the folders of root repositories on disk and turns file system notifications into domain
 * events on the message bus. Domain events about root repositories being loaded, added, removed or
 * moved start and stop one listener per repository folder. Listener callbacks then classify each
 * change as a folder (repository) or file (item) event and publish it. Every edit to the listener
 * list and every publish is queued on one task factory with a concurrency level of one, so they
 * run one after another and the list needs no lock. Initialize must run before events arrive, and
 * ShutDown unregisters and then disposes the listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using System.ComponentModel.Composition;

namespace Connecter.Components.FileSystemMonitor
{
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class FileSystemMonitor : ApplicationComponentBase
    {
        private readonly IFileSystemEventListenerFactory mFileSystemEventListenerFactory;
        private readonly FileSystemMonitorConfiguration mConfiguration;
        private readonly TaskFactory mTaskFactory;
        /// <summary>
        /// Holds only listeners whose Start succeeded, one per watched repository folder. It is
        /// read and changed only inside tasks queued on mTaskFactory.
        /// </summary>
        private readonly List<IFileSystemEventListener> mRepositoriesEventListeners;

        [ImportingConstructor]
        public FileSystemMonitor(IComponentSettingsProvider settingsProvider, IFileSystemEventListenerFactory fileSystemEventListenerFactory)
        {
            mFileSystemEventListenerFactory = fileSystemEventListenerFactory;
            // A concurrency level of one makes queued tasks run one at a time, which keeps
            // mRepositoriesEventListeners consistent without locking.
            mTaskFactory = new LimitedConcurrencyLevelTaskFactory(maximumConcurrancyLevel: 1);
            mRepositoriesEventListeners = new List<IFileSystemEventListener>();
            mConfiguration = new FileSystemMonitorConfiguration(settingsProvider);
        }

        #region application component implementation

        public override AppComponentInitResult Initialize()
        {
            // Settings are loaded before any handler is registered, so the monitoring flags read
            // when listeners start are ready when the first repositories arrive.
            mConfiguration.Initialize();

            // Only the initial load asks for ReceiveLastPublished, since that load may already
            // have been published before this registration; the other events use None.
            MessageBus.RegisterEventHandler<RootRepositoriesLoaded>(OnRootRepositoriesLoadedDomainEventHandler, EventRegistrationOptions.ReceiveLastPublished);
            MessageBus.RegisterEventHandler<RootRepositoryAdded>(OnRootRepositoryAddedDomainEventHandler, EventRegistrationOptions.None);
            MessageBus.RegisterEventHandler<RepositoriesRemoved>(OnRepositoriesRemovedDomainEventHandler, EventRegistrationOptions.None);
            MessageBus.RegisterEventHandler<RepositoryFullPathChanged>(OnRepositoryFullPathChangedDomainEventHandler, EventRegistrationOptions.None);

            return AppComponentInitResult.Success;
        }

        public override void ShutDown()
        {
            MessageBus.UnregisterEventHandler<RootRepositoriesLoaded>(OnRootRepositoriesLoadedDomainEventHandler);
            MessageBus.UnregisterEventHandler<RootRepositoryAdded>(OnRootRepositoryAddedDomainEventHandler);
            MessageBus.UnregisterEventHandler<RepositoriesRemoved>(OnRepositoriesRemovedDomainEventHandler);
            MessageBus.UnregisterEventHandler<RepositoryFullPathChanged>(OnRepositoryFullPathChangedDomainEventHandler);

            // Disposal is queued on the same factory instead of run inline, so it waits behind any
            // start or stop task already queued and does not race them over the list. ShutDown
            // returns before the disposal has run.
            mTaskFactory.StartNewWithErrorLogging(() =>
            {
                foreach (var listener in mRepositoriesEventListeners)
                {
                    listener.Stop();
                    listener.Dispose();
                }
                mRepositoriesEventListeners.Clear();

            }, "Error while disposing listeners");
        }

        #endregion

        #region eventing

        private void PublishEvent(IDomainEvent evnt)
        {
            MessageBus.PublishEvent(evnt);
        }

        #endregion

        #region repositories watcher management

        /// <summary>
        /// Creates and starts a listener for each repository folder, skipping network folders or
        /// local folders when the matching setting is off. A listener whose Start throws is
        /// disposed and its exception kept, and the loop goes on. Only at the end are all failures
        /// thrown together as one AggregateException, which the error-logging task records. For
        /// example, three repositories with the second failing leave two listeners registered and
        /// one logged error.
        /// </summary>
        private Task StartRepositoriesEventListenersAsync(IEnumerable<IRepository> repositories)
        {
            return mTaskFactory.StartNewWithErrorLogging(() =>
            {
                var errors = new List<Exception>();
                foreach (var repo in repositories)
                {
                    if (repo.IsNetworkPath && !mConfiguration.EnableNetworkFoldersMonitoring) continue;
                    if (!repo.IsNetworkPath && !mConfiguration.EnableLocalFoldersMonitoring) continue;

                    // Subfolders are included, so one listener per root covers its whole tree.
                    var listener = mFileSystemEventListenerFactory.CreateListener(repo.DirectoryPath.FullPath, includeSubfolders: true);
                    listener.Events = FileSystemEvents.All;
                    listener.Changes = FileSystemItemChangeType.Name | FileSystemItemChangeType.LastWriteTime;
                    listener.ItemCreated += OnFileSystemItemCreatedEventHandler;
                    listener.ItemDeleted += OnFileSystemItemDeletedEventHandler;
                    listener.ItemChanged += OnFileSystemItemChangedEventHandler;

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
                if (errors.Count > 0) throw new AggregateException(errors);
            }, "Error while restarting repositories watchers!");
        }

        /// <summary>
        /// For each path, stops, disposes and removes the first listener whose Folder equals it. A
        /// path with no listener is ignored.
        /// </summary>
        private Task StopRepositoriesEventListenersAsync(IEnumerable<DirectoryPath> repositoryPaths)
        {
            return mTaskFactory.StartNewWithErrorLogging(() =>
            {
                foreach (var repoPath in repositoryPaths)
                {
                    var listener = mRepositoriesEventListeners.FirstOrDefault((w) => repoPath.Equals(w.Folder));

                    if (listener != null)
                    {
                        listener.Stop();
                        listener.Dispose();
                        mRepositoriesEventListeners.Remove(listener);
                    }
                }
            }, "Error while stopping repositories watchers!");
        }

        #endregion

        #region file system event handlers

        private void OnFileSystemItemCreatedEventHandler(object sender, FileSystemChangedEventArgs e)
        {
            // The item type is read on the notifying thread. Folders become repository-created
            // events, files become item-created events, and any other type publishes nothing.
            var notifierType = e.ItemType;

            mTaskFactory.StartNewWithErrorLogging(() =>
            {
                if (notifierType == FileSystemItemType.Folder)
                {
                    PublishEvent(new RepositoryCreatedInFS(e.ItemFullPath));
                }
                else if (notifierType == FileSystemItemType.File)
                {
                    PublishEvent(new ItemCreatedInFS(e.ItemFullPath));
                }
            }, string.Format("Error while handling item created for {0}", e.ItemFullPath));

        }

        private void OnFileSystemItemDeletedEventHandler(object sender, FileSystemChangedEventArgs e)
        {
            // No item type is checked here, so every deletion publishes both an item-deleted and a
            // repository-deleted event for the same path.
            mTaskFactory.StartNewWithErrorLogging(() =>
            {
                PublishEvent(new ItemDeletedInFS(e.ItemFullPath));
                PublishEvent(new RepositoryDeletedInFS(e.ItemFullPath));

            }, string.Format("Error while handling item deleted for {0}", e.ItemFullPath));
        }

        /// <summary>
        /// Folder changes to last-write time, name or full path become the matching repository
        /// event. File changes to name or last-write time become the matching item event. Any other
        /// combination publishes nothing, and only the publish itself is queued.
        /// </summary>
        private void OnFileSystemItemChangedEventHandler(object sender, FileSystemItemChangedEventArgs e)
        {
            if (e.ItemType == FileSystemItemType.Folder)
            {
                if (e.ItemChangeType == FileSystemItemChangeType.LastWriteTime)
                {
                    mTaskFactory.StartNewWithErrorLogging(() => PublishEvent(new RepositoryLastWriteTimeChangedInFS(e.ItemFullPath)), "error while handling folder name changed");
                }
                else if (e.ItemChangeType == FileSystemItemChangeType.Name)
                {
                    mTaskFactory.StartNewWithErrorLogging(() => PublishEvent(new RepositoryRenamedInFS(e.ItemFullPath, e.NewName)), "error while handling folder name changed");
                }
                else if (e.ItemChangeType == FileSystemItemChangeType.FullPath)
                {
                    mTaskFactory.StartNewWithErrorLogging(() => PublishEvent(new RepositoryFullPathChangedInFS(e.ItemFullPath, e.NewFullPath)), "error while handling folder parent name changed");
                }
            }
            else if (e.ItemType == FileSystemItemType.File)
            {
                if (e.ItemChangeType == FileSystemItemChangeType.Name)
                {
                    mTaskFactory.StartNewWithErrorLogging(() => PublishEvent(new ItemRenamedInFS(e.ItemFullPath, e.NewName)), "Error while handling LastWriteTimeChanged");
                }
                else if (e.ItemChangeType == FileSystemItemChangeType.LastWriteTime)
                {
                    mTaskFactory.StartNewWithErrorLogging(() => PublishEvent(new ItemLastWriteTimeChangedInFS(e.ItemFullPath)), "Error while handling LastWriteTimeChanged");
                }
            }
        }

        #endregion

        #region domain event handlers

        private void OnRootRepositoriesLoadedDomainEventHandler(RootRepositoriesLoaded evnt)
        {
            StartRepositoriesEventListenersAsync(evnt.RootRepositories);
        }

        private void OnRootRepositoryAddedDomainEventHandler(RootRepositoryAdded evnt)
        {
            StartRepositoriesEventListenersAsync(new IRepository[1] { evnt.Repository });
        }

        private void OnRepositoriesRemovedDomainEventHandler(RepositoriesRemoved evnt)
        {
            // Only removals of user roots stop listeners, because listeners are created only for
            // root repositories.
            if (!evnt.WereUserRoots) return;

            // ToArray takes the paths now instead of leaving a deferred query to run later on the
            // factory thread.
            var repoPaths = evnt.Repositories.Select(r => r.DirectoryPath).ToArray();
            StopRepositoriesEventListenersAsync(repoPaths);
        }

        private void OnRepositoryFullPathChangedDomainEventHandler(RepositoryFullPathChanged evnt)
        {
            // A moved user root has its old listener stopped and a new one started on the new
            // path. Both calls queue on the one-at-a-time factory, with the stop queued first.
            if (!evnt.Repository.IsUserRoot) return;

            StopRepositoriesEventListenersAsync(new DirectoryPath[1] { evnt.OldRepositoryPath });
            StartRepositoriesEventListenersAsync(new[] { evnt.Repository });
        }

        #endregion
    }
}
